/*
 * Wraps a native pixel-format record, built in one of two ways. It can come from a predefined
 * numeric code, which must be defined in BitmapFormatTypeCode and is then filled by a native call.
 * It can also come from an explicit bit depth, layout and up to five channel components, tagged
 * Customized. The properties cast the record's raw integers back to enums, and ints convert to and
 * from the type implicitly through the type code. Equality compares only type codes for predefined
 * formats, but compares every field when either side is Customized.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class BitmapFormat
    {
        /// <summary>
        /// Any code passed to the int constructor or the implicit conversion must be defined in
        /// BitmapFormatTypeCode, or CreateBitmapFormatFromCode throws.
        /// </summary>
        public const int Unknown = 0;
        public const int Rgb24 = 1;
        public const int Rgb48 = 2;
        public const int Bgr24 = 3;
        public const int Argb32 = 4;
        public const int Grey8 = 5;
        public const int Grey16 = 6;
        public const int Argb64 = 7;
        public const int Bayer16 = 10;
        public const int Float32 = 11;
        public const int Customized = 9999;

        internal CsC_BitmapFormatRep mRep;

        public BitmapFormatTypeCode BitmapFormatType
        {
            get
            {
                return (BitmapFormatTypeCode)mRep.typeCode;
            }
        }

        public GeneratedC.BitDepth BitDepth { get { return (GeneratedC.BitDepth)mRep.bitDepth; } }

        public PixelLayout PixelLayout { get { return (PixelLayout)mRep.pixelLayout; } }

        /// <summary>
        /// Collects the channels in slot order and skips zero slots, because unused slots hold 0;
        /// e.g. three components passed to the constructor fill slots 0 to 2, leave 3 and 4 at 0,
        /// and yield a three-element array.
        /// </summary>
        public PixelComponent[] PixelComponent { get
            {
                System.Collections.Generic.List<PixelComponent> rtn = new System.Collections.Generic.List<PixelComponent>();
                if (mRep.channel0 != 0) rtn.Add((PixelComponent)mRep.channel0);
                if (mRep.channel1 != 0) rtn.Add((PixelComponent)mRep.channel1);
                if (mRep.channel2 != 0) rtn.Add((PixelComponent)mRep.channel2);
                if (mRep.channel3 != 0) rtn.Add((PixelComponent)mRep.channel3);
                if (mRep.channel4 != 0) rtn.Add((PixelComponent)mRep.channel4);
                return rtn.ToArray();
            }
        }

        /// <summary>
        /// Asks the native library for the sample size of the stored bit depth and passes any error
        /// status it reports to Sdk.ThrowIfError.
        /// </summary>
        public int GetBitsPerSample()
        {
            int bitsPerSample;
            Sdk.ThrowIfError(CsC_GetBitsPerSample(mRep.bitDepth, out bitsPerSample));
            return bitsPerSample;
        }

        internal BitmapFormat(CsC_BitmapFormatRep rep)
        {
            mRep = rep;
        }

        public BitmapFormat()
        {
            // Even the default goes through the enum check and the native fill, using the Unknown
            // code.
            mRep = CreateBitmapFormatFromCode(Unknown);
        }

        /// <summary>
        /// Always tagged Customized with alignment on, so Equals compares it field by field; more
        /// than five components throws ArgumentException.
        /// </summary>
        public BitmapFormat(GeneratedC.BitDepth bitDepth, PixelLayout pixelLayout, params PixelComponent[] pixelComponents)
        {
            mRep = CreateBitmapFormatRep(Customized, bitDepth, pixelLayout, true, pixelComponents);
        }

        public BitmapFormat(int code)
        {
            mRep = CreateBitmapFormatFromCode(code);
        }

        public void SetAlignment(bool align) {
            // Stored as a byte, 0 or 1; it takes part in Equals only when either side is
            // Customized.
            mRep.bAlignment = System.Convert.ToByte(align);
        }

        static private CsC_BitmapFormatRep CreateBitmapFormatRep(int typeCode,  GeneratedC.BitDepth bitDepth, PixelLayout pixelLayout, bool alignment, params PixelComponent[] pixelComponents)
        {
            if (pixelComponents.Length > 5) {
                throw new System.ArgumentException("Bitmap format supports upto maximum 5 channels");
            }

            var rtn = new CsC_BitmapFormatRep();
            rtn.typeCode = typeCode;
            rtn.bitDepth = (int)bitDepth;
            rtn.pixelLayout = (int)pixelLayout;
            rtn.bAlignment = System.Convert.ToByte(alignment);

            // The five-slot array starts as all zeros, so slots past the supplied components stay
            // 0, which the PixelComponent getter and Equals treat as empty.
            int[] pcs = new int[5];
            for (int i = 0; i < pixelComponents.Length; ++i)
            {
                pcs[i] = (int)pixelComponents[i];
            }

            rtn.channel0 = pcs[0];
            rtn.channel1 = pcs[1];
            rtn.channel2 = pcs[2];
            rtn.channel3 = pcs[3];
            rtn.channel4 = pcs[4];

            return rtn;
        }

        /// <summary>
        /// Lets an int code be used wherever a BitmapFormat is expected, e.g. passing
        /// BitmapFormat.Grey8 to BitmapImage; an undefined code throws during the conversion.
        /// </summary>
        public static implicit operator BitmapFormat(int code)
        {
            return new BitmapFormat(code);
        }

        public static bool operator==(BitmapFormat lhs, BitmapFormat rhs)
        {
            if (System.Object.ReferenceEquals(lhs, null))
                return System.Object.ReferenceEquals(rhs, null);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(BitmapFormat lhs, BitmapFormat rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is BitmapFormat))
                return false;
            BitmapFormat rhs = (BitmapFormat)obj;

            // If either side is Customized, the codes are ignored and all eight fields must match;
            // otherwise only the type codes are compared, so two predefined formats with the same
            // code are equal even if their alignment differs.
            if (mRep.typeCode == Customized ||
                rhs.mRep.typeCode == Customized)
            {
                if (mRep.bitDepth != rhs.mRep.bitDepth)
                    return false;

                if (mRep.pixelLayout != rhs.mRep.pixelLayout)
                    return false;

                if (mRep.bAlignment != rhs.mRep.bAlignment)
                    return false;

                if (mRep.channel0 != rhs.mRep.channel0)
                    return false;

                if (mRep.channel1 != rhs.mRep.channel1)
                    return false;

                if (mRep.channel2 != rhs.mRep.channel2)
                    return false;

                if (mRep.channel3 != rhs.mRep.channel3)
                    return false;

                if (mRep.channel4 != rhs.mRep.channel4)
                    return false;
            }
            else
            {
                if (mRep.typeCode != rhs.mRep.typeCode)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only the type code, so every Customized format converts to 9999 whatever its
        /// fields hold.
        /// </summary>
        public static implicit operator int(BitmapFormat d) { return d.mRep.typeCode; }

        internal static CsC_BitmapFormatRep CreateBitmapFormatFromCode(int code)
        {
            // Codes not defined in BitmapFormatTypeCode are rejected before the native side is
            // asked to fill the record.
            if (!System.Enum.IsDefined(typeof(BitmapFormatTypeCode), code))
                throw new System.Exception("Not supported bitmap format");

            CsC_CreateBitmapFormatWithCode(out CsC_BitmapFormatRep rtn, code);
            return rtn;

        }
    }

}
