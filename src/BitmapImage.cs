/*
 * Provides the managed-memory image type, whose pixels live in a byte array. An image is built
 * either from native results or empty, from a width, a height and one of six predefined formats.
 * Its properties read straight from the native image description. GetIntPtr pins the byte array so
 * native calls can read it through a pointer until the returned provider is disposed. Two pointer
 * providers are defined: one owns a pinned GC handle and frees it on dispose, and the other only
 * hands back an existing unmanaged pointer and owns nothing.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class BitmapImage : BitmapBase, IBitmapImage
    {
        internal BitmapImage(CsC_BitmapImageRep imgRep, byte[] data) : base(imgRep, data) { }

        public BitmapImage() : base() { }

        /// <summary>
        /// Only Rgb24, Rgb48, Grey8, Grey16, Argb32 and Argb64 are accepted, and any other format
        /// throws; rows are packed with no padding.
        /// </summary>
        public BitmapImage(int width, int height, BitmapFormat format, int alignedBits = 1)
        {
            mImageRep = new CsC_BitmapImageRep();
            mImageRep.Width = width;
            mImageRep.Height = height;
            mImageRep.Format = format.mRep;
            switch (format.mRep.typeCode)
            {
                case BitmapFormat.Rgb24:
                    mImageRep.BitsPerSample = 8;
                    mImageRep.SamplesPerPixel = 3;
                    break;
                case BitmapFormat.Rgb48:
                    mImageRep.BitsPerSample = 16;
                    mImageRep.SamplesPerPixel = 3;
                    break;
                case BitmapFormat.Grey8:
                    mImageRep.BitsPerSample = 8;
                    mImageRep.SamplesPerPixel = 1;
                    break;
                case BitmapFormat.Grey16:
                    mImageRep.BitsPerSample = 16;
                    mImageRep.SamplesPerPixel = 1;
                    break;
                case BitmapFormat.Argb32:
                    mImageRep.BitsPerSample = 8;
                    mImageRep.SamplesPerPixel = 4;
                    break;
                case BitmapFormat.Argb64:
                    mImageRep.BitsPerSample = 16;
                    mImageRep.SamplesPerPixel = 4;
                    break;
                default:
                    throw new System.ArgumentException("Bitmap format not supported");
            }

            // Computed in long so large images do not overflow int; e.g. 4000x3000 Rgb48 gives
            // 4000*3000*16/8*3 = 72,000,000 bytes.
            mImageRep.ByteSize = (long)width * height * mImageRep.BitsPerSample / 8 * mImageRep.SamplesPerPixel;
            // Computed in int; e.g. width 4000 Rgb48 gives 4000*16/8*3 = 24,000 bytes per row,
            // which times 3000 rows matches ByteSize.
            mImageRep.Stride = width * mImageRep.BitsPerSample / 8 * mImageRep.SamplesPerPixel;
            // Every image built by this constructor is tagged sRGB, whatever its format.
            mImageRep.ColorSpace = (uint)ColorSpace.sRGB;
            Data = new byte[mImageRep.ByteSize];
        }

        /// <summary>
        /// Writes every sample to the console row by row, reading the bytes as 16-bit values; an
        /// image with any other BitsPerSample prints nothing.
        /// </summary>
        public void DebugPrint()
        {
            if (mImageRep.BitsPerSample == 16)
            {
                ushort[] tmpData = new ushort[mImageRep.ByteSize / 2];
                // Copies the bytes into a ushort array so samples can be indexed directly, using
                // the machine's own byte order.
                System.Buffer.BlockCopy(Data, 0, tmpData, 0, tmpData.Length * 2);
                int rowPitch = Stride / 2;
                for (uint y = 0; y < Height; y++)
                {
                    for (uint x = 0; x < Width; x++)
                    {
                        for (uint c = 0; c < mImageRep.SamplesPerPixel;c++)
                        {
                            // The index counts samples, not bytes: the row start y*Stride/2 plus
                            // the pixel offset; e.g. Grey16 at width 10 puts pixel (3,2) at 2*10+3
                            // = 23.
                            uint index = (y) * (uint)rowPitch + x * mImageRep.SamplesPerPixel + c;
                            System.Console.Write(tmpData[index] + ", ");
                        }
                    }
                    System.Console.Write('\n');
                }
            }
        }

        public BitmapFormat Format { get { return new BitmapFormat(mImageRep.Format); } }
        public virtual int Width { get { return mImageRep.Width; } }
        public virtual int Height { get { return mImageRep.Height; } }
        public virtual int BitsPerSample { get { return mImageRep.BitsPerSample; } }
        public virtual int SamplesPerPixel { get { return mImageRep.SamplesPerPixel; } }
        public virtual Rect SourceCrop { get { return Rect.FromCsC(mImageRep.SourceCrop); } }
        public virtual ColorSpace ColorSpace
        {
            get { return (ColorSpace)mImageRep.ColorSpace; }
        }

        /// <summary>
        /// Hides BitmapBase.Stride: it uses the native stride when that is positive, and otherwise
        /// computes a packed row; e.g. width 640 Argb32 with stride 0 gives 640*4*1 = 2560.
        /// </summary>
        public int Stride
        {
            get
            {
                if (mImageRep.Stride > 0)
                {
                    return mImageRep.Stride;
                }

                return this.Width * mImageRep.SamplesPerPixel * (mImageRep.BitsPerSample / 8);
            }
        }

        /// <summary>
        /// Each call pins Data with a new handle, and the array stays fixed in memory until the
        /// returned provider is disposed, so callers wrap it in using.
        /// </summary>
        public IIntPtrProvidable GetIntPtr() => new ManagedIntPtrProvider(System.Runtime.InteropServices.GCHandle.Alloc(Data, System.Runtime.InteropServices.GCHandleType.Pinned));
    }

    /// <summary>
    /// Owns one pinned GCHandle; disposedValue guards Dispose, so the handle is freed only once
    /// even if Dispose is called again.
    /// </summary>
    internal class ManagedIntPtrProvider : IIntPtrProvidable
    {
        System.Runtime.InteropServices.GCHandle mHandle;

        internal ManagedIntPtrProvider(System.Runtime.InteropServices.GCHandle handle)
        {
            this.mHandle = handle;
        }



        bool disposedValue = false;

        public System.IntPtr Ptr
        {
            get
            {
                // A handle whose target is null is rejected; otherwise the address of the pinned
                // array's first element is returned.
                if (mHandle.IsAllocated && mHandle.Target == null)
                {
                    throw new System.InvalidOperationException("Target has disappeared from GCHandle");
                }

                return mHandle.AddrOfPinnedObject();
            }
            
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                this.mHandle.Free();

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Wraps a pointer owned elsewhere and frees nothing on Dispose, so the memory's lifetime
    /// belongs to its owner, such as a HugeBitmapImage's NativeMemoryRef.
    /// </summary>
    internal class UnmanagedIntPtrProvider : IIntPtrProvidable
    {
        System.IntPtr mPtr;

        internal UnmanagedIntPtrProvider(System.IntPtr pointer)
        {
            mPtr = pointer;
        }

        public System.IntPtr Ptr => mPtr;

        public void Dispose()
        {

        }
    }
}
