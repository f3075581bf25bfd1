/*
 * Holds what every bitmap wrapper shares: a native image description and the managed byte array of
 * its pixels, which must be as long as the description's byte size. Dispose(bool) does nothing
 * here, so derived types override it, and the public Dispose calls it and then suppresses
 * finalization.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class BitmapBase : System.IDisposable
    {
        internal CsC_BitmapImageRep mImageRep;
        public byte[] Data;
        public long ByteSize { get { return mImageRep.ByteSize; } }
        public int Stride { get { return mImageRep.Stride; } }
        public bool RowAlignment { get { return System.Convert.ToBoolean(mImageRep.Format.bAlignment); } }
        protected BitmapBase() { }

        internal BitmapBase(CsC_BitmapImageRep imgRep, byte[] data)
        {
            mImageRep = imgRep;
            Data = data;
            // The fields are assigned before this check, and it throws when the lengths differ;
            // e.g. a description with ByteSize 10000 needs exactly 10000 bytes.
            if (imgRep.ByteSize != data.Length)
            {
                throw new System.Exception("Internal consistency error! SDK BitmapImageRep received incorrect image data");
            }
        }

        protected virtual void Dispose(bool disposing) { }

        ~BitmapBase() { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
