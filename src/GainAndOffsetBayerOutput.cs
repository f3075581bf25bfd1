/*
 * Wraps a native gain-and-offset object, all of whose calls go through one handle. The constructor
 * allocates it for a full sensor size, the setters pass it float masks for gain or offset, and
 * Apply runs it over a sensor Bayer image. Every native status except the one from deallocation
 * goes to Sdk.ThrowIfError. The object is released only in the finalizer, so it lives until
 * garbage collection reaches this wrapper.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class GainAndOffsetBayerOutput
    {
        /// <summary>
        /// Created empty when the field is initialised and filled by the Allocate call; every later
        /// call uses this same handle.
        /// </summary>
        CsC_GainAndOffsetBayerHandle mHandle = new CsC_GainAndOffsetBayerHandle();
        public GainAndOffsetBayerOutput(GainAndOffsetBayerOutputType type,  int fullWidth, int fullHeight)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_Allocate(mHandle, (int)type, fullWidth, fullHeight));
        }

        /// <summary>
        /// Errors from the native deallocation are not thrown, since an exception on the finalizer
        /// thread would end the process.
        /// </summary>
        ~GainAndOffsetBayerOutput()
        {
            CsC_GainAndOffsetBayerOutput_Deallocate(mHandle);
        }

        /// <summary>
        /// The four gain setters differ only in the selector they pass, 0 to 3; each sends the
        /// mask's description and its float data to the native object together.
        /// </summary>
        public void SetGainRed(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetGainBitmap(mHandle, mask.mImageRep, mask.MutableData, 0));
        }

        public void SetGainGreen(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetGainBitmap(mHandle, mask.mImageRep, mask.MutableData, 1));
        }

        public void SetGainBlue(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetGainBitmap(mHandle, mask.mImageRep, mask.MutableData, 2));
        }

        public void SetGainRGB(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetGainBitmap(mHandle, mask.mImageRep, mask.MutableData, 3));
        }

        /// <summary>
        /// The offset setters mirror the gain setters and use the same selectors, 0 to 3, for the
        /// offset masks.
        /// </summary>
        public void SetOffsetRed(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetOffsetBitmap(mHandle, mask.mImageRep, mask.MutableData, 0));
        }

        public void SetOffsetGreen(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetOffsetBitmap(mHandle, mask.mImageRep, mask.MutableData, 1));
        }

        public void SetOffsetBlue(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetOffsetBitmap(mHandle, mask.mImageRep, mask.MutableData, 2));
        }

        public void SetOffsetRGB(MutableBitmapImageFloat mask)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_SetOffsetBitmap(mHandle, mask.mImageRep, mask.MutableData, 3));
        }

        /// <summary>
        /// Uses bilinear coarse interpolation unless another is given, and passes the image's
        /// description together with its byte data, whose lengths BitmapBase has already checked
        /// against each other.
        /// </summary>
        public void Apply(SensorBayerOutput bayerImage, CoarseInterpolation interpolation = GeneratedC.CoarseInterpolation.Bilinear)
        {
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_Apply(mHandle, bayerImage.mImageRep, bayerImage.Data, (int)interpolation));
        }

        /// <summary>
        /// Reads the type back from the native object rather than storing it; this method hides
        /// object.GetType for this class.
        /// </summary>
        public GainAndOffsetBayerOutputType GetType()
        {
            int type;
            Sdk.ThrowIfError(CsC_GainAndOffsetBayerOutput_GetType(mHandle, out type));
            return (GainAndOffsetBayerOutputType)type;
        }
    }
}
