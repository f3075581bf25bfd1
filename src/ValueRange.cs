/*
 * Describes a bounded numeric setting: a minimum, a maximum and an optional default. These are set
 * either directly or from a native float or integer range record, with each field converted to T.
 * Values can be clamped into the range and compared to the default within a small tolerance.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;
using System.Collections.Generic;
using System;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class ValueRange<T> where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public T? DefaultValue { get; }

        internal ValueRange(T minValue, T maxValue, T? defaultValue)
        {
            MaxValue = maxValue;
            MinValue = minValue;
            DefaultValue = defaultValue;
        }
        /// <summary>
        /// Both native forms always set a default, so DefaultValue is never null for a range read
        /// from a native record.
        /// </summary>
        internal ValueRange(CsC_ValueRange valueRange)
        {
            MinValue = (T)Convert.ChangeType(valueRange.MinValue, typeof(T));
            MaxValue = (T)Convert.ChangeType(valueRange.MaxValue, typeof(T));
            DefaultValue = (T)Convert.ChangeType(valueRange.DefaultValue, typeof(T));
        }

        internal ValueRange(CsC_ValueRangeInt valueRange)
        {
            MinValue = (T)Convert.ChangeType(valueRange.MinValue, typeof(T));
            MaxValue = (T)Convert.ChangeType(valueRange.MaxValue, typeof(T));
            DefaultValue = (T)Convert.ChangeType(valueRange.DefaultValue, typeof(T));
        }

        private static double Tolerance = 1e-5;

        static T Max(T x, T y) {
            if (Comparer<T>.Default.Compare(x, y) > 0) { return x; }
            return y;
        }

        static T Min(T x, T y) {
            if (Comparer<T>.Default.Compare(x, y) < 0) { return x; }
            return y;
        }
        /// <summary>
        /// Clamps from below and then from above; e.g. the range 0..10 maps -3 to 0 and 12 to 10.
        /// If MinValue exceeds MaxValue, the result is always MaxValue.
        /// </summary>
        internal T TrimmedValue(T input) {
            return Min(Max(input, MinValue), MaxValue);
        }

        internal bool IsDefault(T input) {
            if (this.DefaultValue.HasValue)
            {
                // Compares as doubles within 1e-5, so for an integer T only an exact match counts,
                // since distinct values differ by at least 1.
                return Math.Abs(Convert.ToDouble(input) - Convert.ToDouble(this.DefaultValue)) < Tolerance;
            } else
            {
                return false;
            }
            
        }
    }
}
