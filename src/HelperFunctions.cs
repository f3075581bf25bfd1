/*
 * Downsamples any IBitmapImage through the native library. It copies the image's description into
 * a native record and gets its pixels as a pointer. It then wraps the allocator's output buffer in
 * a new managed BitmapImage.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;

namespace GARTARO.ImageSdk
{
    public class HelperFunctions
    {
        public BitmapImage SimpleDownSample(IBitmapImage bitmap, int maxDimension)
        {
            var output = new CsC_BitmapImageRep();
            var input = new CsC_BitmapImageRep();
            input.Format = bitmap.Format.mRep;
            input.Width = bitmap.Width;
            input.Height = bitmap.Height;
            input.ByteSize = (uint)bitmap.ByteSize;
            input.BitsPerSample = (ushort)bitmap.BitsPerSample;
            input.SamplesPerPixel = (ushort)bitmap.SamplesPerPixel;
            using (var alloc = new CsC_Allocator()) {
                using (var mem = bitmap.GetIntPtr()) {
                    Sdk.ThrowIfError(CsC_DownsampleBitmap(input, mem.Ptr, maxDimension, output, alloc));
                    // Built inside both using blocks, so the input pointer stays valid through the
                    // native call and the output buffer is taken before the allocator is disposed.
                    return new BitmapImage(output, CsC_Allocator.GetAndReleaseBufferFor(alloc));
                }
            }

        }
    }
}
