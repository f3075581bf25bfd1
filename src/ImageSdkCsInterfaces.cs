/*
 * Declares a disposable holder of a native pointer, and a disposable bitmap that reports its size,
 * format, layout, crop and color space and returns such a holder from GetIntPtr.
 */
using System;

namespace GARTARO.ImageSdk
{
    public interface IIntPtrProvidable : IDisposable
    {
        IntPtr Ptr { get; }
    }

    public interface IBitmapImage : IDisposable
    {
        IIntPtrProvidable GetIntPtr();
        long ByteSize { get; }
        BitmapFormat Format { get; }
        int Width { get; }
        int Height { get; }
        int BitsPerSample { get; }
        int SamplesPerPixel { get; }
        int Stride { get; }
        Rect SourceCrop { get; }
        GARTARO.ImageSdk.ColorSpace ColorSpace { get; }
    }
}
