using System;
using System.Linq;
using GARTARO.ImageSdk.CInterface;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    /// <summary>
    /// Mutable bitmap image 16-bits variant
    /// 
    /// </summary>
    public class MutableBitmapImageU16 : MutableBitmapImage<UInt16>
    {
        /// <summary>
        /// Creation from existing pixel components.
        /// </summary>
        /// <param name="width">Width of bitmap.</param>
        /// <param name="height">Height of bitmap.</param>
        /// <param name="pixelComponents">Pixel components</param>
        public MutableBitmapImageU16(Int32 width, Int32 height, PixelComponent[] pixelComponents)
        {
            // Width and height are passed through unchanged; the supplied pixel components become
            // the bitmap's data, so the caller's array sets the channel layout.
            Initialize(width, height, pixelComponents);
        }

        /// <summary>
        /// Creation with new pixel components.
        /// </summary>
        /// <param name="width">Width of bitmap.</param>
        /// <param name="height">Height of bitmap.</param>
        /// <param name="numChannel">Number of channels.</param>
        public MutableBitmapImageU16(Int32 width, Int32 height, Int32 numChannel)
        {
            // Allocates fresh components for numChannel channels at the bit depth reported by
            // GetBitdepthFromTemplateType.
            Initialize(width, height, numChannel);
        }

        /// <summary>
        /// Must agree with the UInt16 type argument, since the base class uses this value to
        /// describe the pixel layout to the native engine.
        /// </summary>
        internal override BitDepth GetBitdepthFromTemplateType()
        {
            return BitDepth.U16;
        }
    }
}
