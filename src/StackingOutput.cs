using System;
using System.Linq;

namespace GARTARO.ImageSdk
{
	/// <summary>
	///Provides the structure of the output from local stacking. Returns none, one, two or three HugeBitmapImage-objects, depending on the parameters
	///determining the layers. None of the strictly the return types documented here if exceptions are thrown. 
	///</summary>
	public class StackingOutput : IDisposable
    {

		/// <summary>
		/// This flag guards against disposing the bitmaps twice when Dispose is called more than
		/// once.
		/// </summary>
		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				// The class declares no finalizer, so bitmaps are released only through an
				// explicit Dispose.
				if (disposing)
				{
					// Each bitmap may be null when that layer was not produced. The has* flags are
					// not consulted, so any non-null bitmap is disposed whatever its flag says.
					RgbiBitmap?.Dispose();
					IrgBitmap?.Dispose();
					NdviBitmap?.Dispose();
				}
				// The bitmap fields are not set to null, so after Dispose they still reference
				// disposed objects.
				disposedValue = true;
			}
		}

		/// <summary>
		/// Deallocates memory. Is threfore necessary to call in order to avoid memory leakage.
		/// </summary>
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			// This stops a finalizer declared by a derived class from running after explicit
			// disposal.
			GC.SuppressFinalize(this);
		}
		


		/// <summary>
		///Flag identifying the existance of an rgbi output.
		///</summary>
		public bool hasRgbiBitmap = false;

	    /// <summary>
	    ///Flag identifying the existance of an irg output.
	    ///</summary>
	    public bool hasIrgBitmap = false;

	    /// <summary>
	    ///Flag identifying the existance of an ndvi output.
	    ///</summary>
	    public bool hasNdviBitmap = false;
        

        
	    /// <summary>
	    ///Sets the order of the color layers in the RGBI output.
	    ///</summary>
	    public PixelComponent[] rgbiComponent = {PixelComponent.Red,
                                                 PixelComponent.Green,
                                                 PixelComponent.Blue,
                                                 PixelComponent.Nir};

	    /// <summary>
	    ///Sets the order of the color layers in the IRG output.
	    ///</summary>
	    public PixelComponent[] irgComponent = {PixelComponent.Nir,
	                                            PixelComponent.Red,
	                                            PixelComponent.Green};

	    /// <summary>
	    ///Root object of the rgbi result.
	    ///</summary>
	    public HugeBitmapImage RgbiBitmap = null;

	    /// <summary>
	    ///Root object of the irg result.
	    ///</summary>
	    public HugeBitmapImage IrgBitmap = null;

	    /// <summary>
	    ///Root object of the ndvi result.
	    ///</summary>
	    public HugeBitmapImage NdviBitmap = null;
 

		/// <summary>
		///The number of interrestpoints found during the intermediary step of applying SIFT feature detection. This is stored to file.
		///</summary>
        public int interrestPoints = 0;

		/// <summary>
		///The number of successfully matched tiepoints between two images. This is stored to file.
		///</summary>
        public int acceptedTiePoints = 0;

		/// <summary>
		///The number of tiepoints left unmatched by outlier detection. This is stored to file and equal to interrestPoints-acceptedTiePoints.
		///</summary>
        public int rejectedTiePoints = 0;

		/// <summary>
		///The RMS of the x-component. This is stored to file.
		///</summary>
        public double xRms = 0;

		/// <summary>
		///The RMS of the y-component. This is stored to file.
		///</summary>
        public double yRms = 0;

		/// <summary>
		///The RMS of the vector-length of the x- and y-component. This is stored to file.
		///</summary>
        public double lenRms = 0;
        
    }
}
