using System.IO;

namespace GARTARO.ImageSdk
{
   /// <summary>
   /// Handles masking loaded from a file path.
   /// </summary>
   public class Masking
   {

      internal CInterface.CFunctions.IceMaskingHandle mIceMaskingHandle = null;

      void CheckBoundary(uint value)
      {
         // The native side writes this marker into the struct; any other value means the managed
         // and native layouts disagree.
         if (value != 0xfacec0de)
         {
            throw new AbiBoundaryInconsistencyException("The bridging to C layer yielded inconsistent data structs.");
         }
      }

      /// <summary>
      /// Construct a masking object from file path.
      /// </summary>
      /// <param name="path">File path on disk</param>
      public Masking(string path)
      {
         // Checked up front so a missing file gives a clear IOException before the native call.
         if (!File.Exists(path))
         {
            throw new IOException("Mask file does not exist! (" + path + ")");
         }
         var mask = new CInterface.CFunctions.IceMaskingHandle();

         Sdk.ThrowIfError(CInterface.CFunctions.CsC_MaskingCreateFromFile(path, mask));
         // Checked before storing the handle, so a layout mismatch leaves the object without one.
         CheckBoundary(mask.boundaryCheck);
         mIceMaskingHandle = mask;
      }

      /// <summary>
      /// The handle is released only on collection.
      /// </summary>
      ~Masking()
      {
         CInterface.CFunctions.CsC_MaskingDealloc(this.mIceMaskingHandle);
      }
   }
}
