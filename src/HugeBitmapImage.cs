/*
 * Holds image types whose pixels come from a sensor or stay outside managed memory.
 * NativeMemoryRef exposes a native buffer of known size as a read-only, seekable stream and copies
 * it into typed arrays; it calls a release delegate once when disposed. HugeBitmapImage pairs such
 * a buffer with a native image description and can copy it into a managed BitmapImage.
 * SensorBayerOutput is a managed bitmap with an active area, and its pixel operations run
 * natively. Rect converts the native rectangle record.
 */
using System;
using static GARTARO.ImageSdk.CInterface.CFunctions;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class Rect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Casts the native width and height to int and copies x and y unchanged.
        /// </summary>
        internal static Rect FromCsC(CInterface.CFunctions.Rect src)
        {
            return new Rect()
            {
                X = src.x,
                Y = src.y,
                Width = (int)src.width,
                Height = (int)src.height,
            };
        }
    }

    public class SensorBayerOutput : BitmapBase
    {
        public Rect ActiveArea { get; }
        internal bool bBlackSubtracted = false;
        internal bool bBlackClampCalibrated = true;

        internal SensorBayerOutput(CsC_BitmapImageRep imgRep, byte[] data, Rect activeRect) : base (imgRep, data) {
            ActiveArea = activeRect;
        }
        
        /// <summary>
        /// The full dimensions of the stored image; the creator supplies ActiveArea separately.
        /// </summary>
        public int FullWidth { get { return mImageRep.Width; } }
        public int FullHeight { get { return mImageRep.Height; } }
        /// <summary>
        /// Passes this image's bytes together with both float masks to one native call; the masks
        /// supply their MutableData and this image supplies its Data.
        /// </summary>
        public void GainAndOffset(MutableBitmapImage<float> gainImage, MutableBitmapImage<float> offsetImage)
        {
            Sdk.ThrowIfError(CsC_BayerGainAndOffset(mImageRep, Data, gainImage.mImageRep, gainImage.MutableData, offsetImage.mImageRep, offsetImage.MutableData));
        }

        /// <summary>
        /// The single-axis form takes three coefficients and an axis number; the overload below
        /// takes a coefficient triple for each of two axes.
        /// </summary>
        public void Transform(float a, float b, float c, int axis)
        {
            Sdk.ThrowIfError(CsC_BayerTransform(mImageRep, Data, a, b, c, axis));
        }

        public void Transform(float ax, float bx, float cx, float ay, float by, float cy)
        {
            Sdk.ThrowIfError(CsC_BayerTransform2(mImageRep, Data, ax, bx, cx, ay, by, cy));
        }
    }

    public class NativeMemoryRef : System.IO.Stream
    {
        internal delegate void ReleaseFunction();
        public long Size { get; }
        public IntPtr Pointer { get; }

        internal ReleaseFunction Cleaner;
        private long position;

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => false;

        public override long Length => Size;

        public override long Position { get => position; set => position = value; }

        public override void Flush()
        {
            throw new NotSupportedException("Cannot flush a image buffer stream");
        }

        /// <summary>
        /// Copies at most Size minus position bytes, starting at the current position, and then
        /// advances it; e.g. Size 100, position 90 and count 32 copy 10 bytes. At position Size it
        /// returns 0, which Stream readers take as the end of the data.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            var p = IntPtr.Add(Pointer, (int)position);
            var len = count > Size - position ? Size - position : count;

            System.Runtime.InteropServices.Marshal.Copy(p, buffer, offset, (int)len);
            position += len;
            return (int)len;
        }

        /// <summary>
        /// Begin and Current clamp to the last byte, Size minus 1, and End ignores positive
        /// offsets; e.g. with Size 100, Begin 150 gives 99, End -10 gives 90, and End 5 leaves the
        /// position unchanged.
        /// </summary>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    position = (offset >= Size) ? Size - 1 : offset;
                    break;
                case System.IO.SeekOrigin.Current:
                    position = ((position + offset) >= Size) ? Size - 1 : (position + offset);
                    break;
                case System.IO.SeekOrigin.End:
                    position = ((Size + offset) > Size) ? position : (Size + offset);
                    break;
                default:
                    break;
            }
            return position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("You cannot set the length of the image buffer stream");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Cannot write into a native image buffer!");
        }

        /// <summary>
        /// Copies the whole buffer into a new managed array, with Size cast to int for the copy.
        /// </summary>
        public byte[] ToArray()
        {
            var rtn = new byte[Size];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, (int)Size);
            return rtn;
        }

        public byte[] ToUByteArray()
        {
            return this.ToArray();
        }

        /// <summary>
        /// Copies the data as signed shorts and reinterprets each one as ushort, keeping the bit
        /// pattern, so -1 becomes 65535; an odd trailing byte is left out by the integer division.
        /// </summary>
        public ushort[] ToUShortArray()
        {
            var rtn = new short[Size / sizeof(short)];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, rtn.Length);
            return Array.ConvertAll(rtn, l => (ushort)l);
        }

        /// <summary>
        /// Uses the same pattern for 32-bit values; Size 10 yields two elements and drops the last
        /// 2 bytes.
        /// </summary>
        public UInt32[] ToULongArray()
        {
            var rtn = new int[Size / sizeof(int)];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, rtn.Length);
            return Array.ConvertAll(rtn, l => (UInt32)l);
        }

        /// <summary>
        /// Copies the bytes and then casts each one to sbyte, so 200 becomes -56.
        /// </summary>
        public sbyte[] ToSByteArray()
        {
            var rtn = new byte[Size];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, (int)Size);
            return Array.ConvertAll(rtn, l => (sbyte)l);
        }

        public short[] ToSShortArray()
        {
            var rtn = new short[Size / sizeof(short)];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, rtn.Length);
            return rtn;
        }

        public Int32[] ToSLongArray()
        {
            var rtn = new int[Size / sizeof(int)];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, rtn.Length);
            return rtn;
        }

        /// <summary>
        /// As in the other typed copies, trailing bytes that do not fill a whole element are
        /// skipped.
        /// </summary>
        public float[] ToFloatArray()
        {
            var rtn = new float[Size / sizeof(float)];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, rtn.Length);
            return rtn;
        }

        public double[] ToDoubleArray()
        {
            var rtn = new double[Size / sizeof(double)];
            System.Runtime.InteropServices.Marshal.Copy(Pointer, rtn, 0, rtn.Length);
            return rtn;
        }

        /// <summary>
        /// Hides Stream.Dispose. Called on a NativeMemoryRef reference, it runs the release
        /// delegate but leaves finalization registered; the later finalizer finds Cleaner null and
        /// releases nothing more.
        /// </summary>
        public new void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Cleaner is cleared after its first call, so the release delegate runs at most once
        /// across Dispose and the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        { 
            base.Dispose(disposing);
            if (Cleaner != null)
            {
                Cleaner();
                Cleaner = null;
            }
        }

        ~NativeMemoryRef()
        {
            Dispose(false);
        }

        /// <summary>
        /// Reading starts at offset 0, and releasing the native memory is left to the delegate,
        /// which may be null.
        /// </summary>
        internal NativeMemoryRef(long size, IntPtr ptr, ReleaseFunction cleaner)
        {
            position = 0;
            Size = size;
            Pointer = ptr;
            Cleaner = cleaner;
        }
    }

    /// <summary>
    /// An image whose pixels stay in native memory, held by a NativeMemoryRef together with a
    /// description that comes from native code.
    /// </summary>
    public class HugeBitmapImage : IBitmapImage
    {
        private bool disposedValue = false;
        private CsC_BitmapImageRep mImageRep;
        public NativeMemoryRef Data { get; }
        /// <summary>
        /// The provider only forwards the pointer, and disposing it frees nothing; the memory lives
        /// until this image's Data is disposed.
        /// </summary>
        public IIntPtrProvidable GetIntPtr() => new UnmanagedIntPtrProvider(this.Data.Pointer);
        /// <summary>
        /// Reports the buffer's size, or 0 when there is no buffer.
        /// </summary>
        public long ByteSize { get => Data?.Size ?? 0; } 

        internal HugeBitmapImage(NativeMemoryRef data, CsC_BitmapImageRep imageRep) {
            Data = data;
            this.mImageRep = imageRep;
        }
        public BitmapFormat Format
        {
            get
            {
                return new BitmapFormat(mImageRep.Format);
            }
        }
        public int Width
        {
            get
            {
                return mImageRep.Width;
            }
        }

        public virtual int BitsPerSample { get { return mImageRep.BitsPerSample;  } }

        public virtual int SamplesPerPixel { get { return mImageRep.SamplesPerPixel;} }

        public int Height
        {
            get
            {
                return mImageRep.Height;
            }
        }

        /// <summary>
        /// Always a packed row computed from width, samples and bytes per sample, never a native
        /// stride; e.g. width 1000 Rgb48 gives 1000*3*2 = 6000.
        /// </summary>
        public int Stride
        {
            get
            {
                return this.Width * mImageRep.SamplesPerPixel * (mImageRep.BitsPerSample / 8);
            }
        }

        public Rect SourceCrop
        {
            get
            {
                return Rect.FromCsC(mImageRep.SourceCrop);
            }
        }
        public ColorSpace ColorSpace
        {
            get { return (ColorSpace)mImageRep.ColorSpace; }
        }
     

        /// <summary>
        /// The native buffer is disposed only on an explicit Dispose, and disposedValue makes any
        /// repeated call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.Data?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Copies all native bytes into a managed array and pairs them with the same description,
        /// so BitmapBase checks the description's ByteSize against the buffer size; this image
        /// keeps ownership of the native buffer.
        /// </summary>
        public BitmapImage PromoteToBitmapImage()
        {
            return new BitmapImage(mImageRep, this.Data.ToArray());
        }
    }
}
