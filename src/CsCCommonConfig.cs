using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GARTARO.ImageSdk.CInterface;
using static GARTARO.ImageSdk.CInterface.CFunctions;

namespace GARTARO.ImageSdk
{
    /// <summary>
    /// A structure representing a rational number.
    /// </summary>
    public struct Rational
    {
        /// <summary>
        /// Numerator of the rational number.
        /// </summary>
        public Int32 Numerator;        // Numerator
        /// <summary>
        /// Denominator of the rational number.
        /// </summary>
        public UInt32 Denumerator;      // Denumerator

        /// <summary>
        /// Decimal value of the rational number.
        /// </summary>
        public Double DecimalValue
        {
            get
            {
                // Both operands are widened to double before dividing, so there is no integer
                // truncation: 1 / 3 gives about 0.333. A zero denominator gives infinity or NaN
                // instead of throwing.
                return 1.0 * Numerator / (1.0 * Denumerator);
            }
        }

        /// <summary>
        /// String output for the rational value.
        /// </summary>
        /// <returns></returns>
        public override string ToString() => String.Format("{0} / {1}", Numerator, Denumerator);

        /// <summary>
        /// Copies the native numerator and denominator field by field without reducing the
        /// fraction.
        /// </summary>
        internal static Rational FromCsC(CsC_Rational raw)
        {
            return new Rational() { Numerator = raw.Numerator, Denumerator = raw.Denumerator };
        }
    }

    

    /// <summary>
    /// GeoTiff specific information.
    /// </summary>
    public struct GeoTiffField
    {
        /// <summary>
        /// Key for the tagged metadata.
        /// </summary>
        public GeoTiffKey key;
        /// <summary>
        /// Tagged metadata data type.
        /// </summary>
        public GeoTiffValueType valueType;

        /// <summary>
        /// Seems to be a short(2 byte) data without using the valueType, 
        /// so override it manually as ushort.
        /// </summary>
        public ushort value;
        /// <summary>
        /// Containing stirng data.
        /// </summary>
        public string stringValue;
        /// <summary>
        /// Containing double-precision float list, if any.
        /// </summary>
        public List<double> doubleArrayValue;
        /// <summary>
        /// Containing 2-byte unsigned integer list, if any.
        /// </summary>
        public List<UInt16> shortArrayValue;


        /// <summary>
        /// Fills this struct from a native field. Only the array or string member that matches
        /// valueType is set; the others keep their previous contents. The return value is always
        /// true.
        /// </summary>
        internal bool revert(CsC_GeoTiffField field)
        {
            key = (GeoTiffKey)field.key;
            valueType = (GeoTiffValueType)field.valueType;
            value = field.value;

            switch (field.valueType)
            {
                case CsC_GeoTiffValueType.CsC_GeoTiffValueTypeShort:
                    // field.count is an element count, not a byte count, so the buffer holds count
                    // shorts read from field.data.
                    short[] shortValues = new short[field.count];
                    Marshal.Copy(field.data, shortValues, 0, field.count);
                    shortArrayValue = new List<ushort>();
                    for (UInt32 i = 0; i < field.count; i = i + 1)
                    {
                        ushort actualValue = 0;
                        // Marshal.Copy only accepts a signed short array, so negative values are
                        // mapped back to their unsigned bit pattern: -1 becomes 65535.
                        if (shortValues[i] < 0) actualValue = (ushort)(shortValues[i] + 65536);
                        else actualValue = (ushort)shortValues[i];
                        shortArrayValue.Add(actualValue);
                    }
                    break;
                case CsC_GeoTiffValueType.CsC_GeoTiffValueTypeDouble:
                    Double[] doubleValues = new Double[field.count];
                    Marshal.Copy(field.data, doubleValues, 0, field.count);
                    doubleArrayValue = new List<double>();
                    for (UInt32 i = 0; i < field.count; i = i + 1)
                    {
                        doubleArrayValue.Add(doubleValues[i]);
                    }
                    break;
                case CsC_GeoTiffValueType.CsC_GeoTiffValueTypeAscii:
                    // Reads exactly count bytes as ANSI, so no terminating zero is needed. convert
                    // writes UTF-8, which reads back the same only for ASCII text.
                    stringValue = Marshal.PtrToStringAnsi(field.data, field.count);
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Chooses one payload in this order: stringValue, then doubleArrayValue, then
        /// shortArrayValue. Any handles added to garbageHandler stay pinned until the caller frees
        /// them, and result.data is only valid until then.
        /// </summary>
        internal CsC_GeoTiffField convert(out List<GCHandle> garbageHandler)
        {
            garbageHandler = new List<GCHandle>();

            CsC_GeoTiffField result = new CsC_GeoTiffField();
            result.key = (CsC_GeoTiffKey)this.key;
            result.value = this.value;

            if (this.stringValue != null)
            {
                // The UTF-8 bytes are pinned and tracked in garbageHandler like the arrays below, so
                // result.data stays valid until the caller frees the handles.
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(this.stringValue);
                GCHandle handle = GCHandle.Alloc(utf8Bytes, GCHandleType.Pinned);
                garbageHandler.Add(handle);
                // The count is the UTF-8 byte length without a terminating zero, so a
                // multi-byte character counts as more than one.
                result.count = utf8Bytes.Length;
                result.data = handle.AddrOfPinnedObject();
                result.valueType = CsC_GeoTiffValueType.CsC_GeoTiffValueTypeAscii;
            }
            else if (doubleArrayValue != null)
            {
                result.count = doubleArrayValue.Count;
                result.valueType = CsC_GeoTiffValueType.CsC_GeoTiffValueTypeDouble;
                // ToArray makes a copy, and the copy is what gets pinned; later edits to the list
                // do not reach the native side.
                GCHandle handle = GCHandle.Alloc(doubleArrayValue.ToArray(), GCHandleType.Pinned);
                garbageHandler.Add(handle);
                result.data = handle.AddrOfPinnedObject();
            }
            else if (shortArrayValue != null)
            {
                result.count = shortArrayValue.Count;
                result.valueType = CsC_GeoTiffValueType.CsC_GeoTiffValueTypeShort;
                GCHandle handle = GCHandle.Alloc(shortArrayValue.ToArray(),
                    GCHandleType.Pinned);
                garbageHandler.Add(handle);
                result.data = handle.AddrOfPinnedObject();
            }
            else
            {
                // With no payload only the scalar value is meaningful, and data stays IntPtr.Zero.
                result.count = 0;
                result.valueType = CsC_GeoTiffValueType.CsC_GeoTiffValueTypeShort;
            }

            return result;
        }
    }
}
