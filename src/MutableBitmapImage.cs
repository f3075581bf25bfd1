/*
 * Keeps an editable pixel buffer in managed memory next to a native bitmap description that
 * supplies width, height and sample layout. Initialize asks the native layer to build that
 * description, with the element type's bit depth and interleaved layout, then sizes the managed
 * array from its byte size. Indexers address samples in row-major interleaved order. The float
 * subclass can also load three single-channel images from a file through a native allocator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.ImageSdk.CInterface;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public abstract class MutableBitmapImage<T>
    {
        /// <summary>
        /// Each subclass maps its element type to the bit depth used to build the native format.
        /// </summary>
        internal abstract BitDepth GetBitdepthFromTemplateType();

        internal CFunctions.CsC_BitmapImageRep mImageRep;
        internal T[] MutableData;

        public int Width { get => mImageRep.Width; }
        public int Height { get => mImageRep.Height; }
        public int BitsPerSample { get => mImageRep.BitsPerSample; }
        public int SamplesPerPixel { get => mImageRep.SamplesPerPixel; }

        internal void Initialize(int width, int height, PixelComponent[] pixelComponents)
        {
            var bitmapFormat = new BitmapFormat(GetBitdepthFromTemplateType(), PixelLayout.Interleaved, pixelComponents);
            mImageRep = new CFunctions.CsC_BitmapImageRep();
            Sdk.ThrowIfError(CFunctions.CsC_CreateBitmapImageRep(width, height, bitmapFormat.mRep, mImageRep));
            // Element count is ByteSize divided by bytes per sample; for example, ByteSize 32 with
            // BitsPerSample 32 gives 32 / (32 / 8) = 8 elements.
            MutableData = new T[mImageRep.ByteSize / (mImageRep.BitsPerSample / 8)];
        }

        /// <summary>
        /// Every channel is tagged PixelComponent.Undefined; numChannel 0 gives an empty component
        /// array.
        /// </summary>
        internal void Initialize(int width, int height, int numChannel)
        {
            var pixelComponents = new List<PixelComponent>();
            for (var channel = 0; channel < numChannel; ++channel)
            {
                pixelComponents.Add(PixelComponent.Undefined);
            }
            Initialize(width, height, pixelComponents.ToArray());
        }

        public T this[int x, int y]
        {
            // Reads or writes channel 0 of pixel (x, y) at (y * Width + x) * SamplesPerPixel. For
            // example, x = 2, y = 1, Width 4 and 3 samples gives (4 + 2) * 3 = 18; an x past Width
            // lands in the next row instead of throwing.
            get => MutableData[(y * mImageRep.Width + x) * mImageRep.SamplesPerPixel];
            set => MutableData[(y * mImageRep.Width + x) * mImageRep.SamplesPerPixel] = value;
        }

        public T this[int x, int y, int channel]
        {
            // Adds channel to the same base index, so channel 1 in the example above is element
            // 19.
            get => MutableData[(y * this.Width + x) * mImageRep.SamplesPerPixel + channel];
            set => MutableData[(y * this.Width + x) * mImageRep.SamplesPerPixel + channel] = value;
        }

        public T[] GetMutableData()
        {
            // Returns the field itself, so writes through the returned array change this image's
            // pixels.
            return MutableData;
        }
    }

    public class MutableBitmapImageFloat : MutableBitmapImage<float>
    {
        public MutableBitmapImageFloat(int width, int height, PixelComponent[] pixelComponents)
        {
            Initialize(width, height, pixelComponents);
        }

        public MutableBitmapImageFloat(int width, int height, int numChannel = 1)
        {
            Initialize(width, height, numChannel);
        }

        internal override BitDepth GetBitdepthFromTemplateType()
        {
            return BitDepth.Float32;
        }

        /// <summary>
        /// The native load fills three reps and stores one buffer per channel in the allocator,
        /// read back by index 0 to 2 in red, green, blue order. Its integer grid type is cast to
        /// GridType.
        /// </summary>
        public static MutableBitmapImageFloat[] LoadMaskingBitmapFromFile(string path, out GridType gridType)
        {
            using (CFunctions.CsC_Allocator allocator = new CFunctions.CsC_Allocator())
            {
                var red = new CFunctions.CsC_BitmapImageRep();
                var green = new CFunctions.CsC_BitmapImageRep();
                var blue = new CFunctions.CsC_BitmapImageRep();
                var reps = new[] { red, green, blue };
                int gridTypeResult;
                Sdk.ThrowIfError(CFunctions.CsC_BitmapLoadFromFile(path, allocator, red, green, blue, out gridTypeResult));
                gridType = (GridType)gridTypeResult;

                var result = new MutableBitmapImageFloat[3];
                for (uint channel = 0; channel < 3; ++channel)
                {
                    result[channel] = new MutableBitmapImageFloat(reps[channel].Width, reps[channel].Height, 1);
                    var buffer = CFunctions.CsC_Allocator.GetBufferWithIndex(allocator, channel);
                    // Each float needs 4 bytes, so the buffer length must equal the element count
                    // times 4; a mismatch throws before anything is copied.
                    if (buffer.Length != result[channel].MutableData.Length * 4) throw new Exception("MutableBitmapImage: Failed to allocate memory");
                    Buffer.BlockCopy(buffer, 0, result[channel].MutableData, 0, buffer.Length);
                }

                // ReleaseAllocator runs explicitly after all three channels are copied, before the
                // using block disposes the allocator.
                CFunctions.CsC_Allocator.ReleaseAllocator(allocator);

                return result;
            }
        }
    }

    public class MutableBitmapImageU8 : MutableBitmapImage<byte>
    {
        public MutableBitmapImageU8(int width, int height, PixelComponent[] pixelComponents)
        {
            Initialize(width, height, pixelComponents);
        }

        public MutableBitmapImageU8(int width, int height, int numChannel = 1)
        {
            Initialize(width, height, numChannel);
        }

        internal override BitDepth GetBitdepthFromTemplateType()
        {
            return BitDepth.U8;
        }
    }
}
