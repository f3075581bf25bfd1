using System;
using System.Linq;
using GARTARO.ImageSdk.CInterface;
using static GARTARO.ImageSdk.CInterface.CFunctions;

namespace GARTARO.ImageSdk
{
    /// <summary>
    /// RGB color space class using float as value carrier
    /// </summary>
    public class Color
    {
        /// <summary>
        /// Red value of the color
        /// </summary>
        public float Red;
        /// <summary>
        /// Green value of the color
        /// </summary>
        public float Green;
        /// <summary>
        /// Blue value of the color
        /// </summary>
        public float Blue;

        /// <summary>
        /// Constructor to set the color value
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        public Color(float r, float g, float b)
        {
            Red = r;
            Green = g;
            Blue = b;
        }
    }

    /// <summary>
    /// Sharpness Metric compute flag.
    /// </summary>
    public class SharpnessMetricParams
    {
        /// <summary>
        /// Holds the native flag struct directly, so the properties read and write the same memory
        /// that is sent to the engine.
        /// </summary>
        internal CsC_SharpnessParam mFlags;
        /// <summary>
        /// Output detailed hot point as a heatmap.
        /// </summary>
        public Boolean outputSharpnessHeatMap
        {
            get
            {
                // Only the byte value 1 reads as true; any other nonzero value reads as false.
                return this.mFlags.outputSharpnessHeatMap == kTrue;
            }
            set
            {
                this.mFlags.outputSharpnessHeatMap = value ? kTrue : kFalse;
            }
        }

        /// <summary>
        /// Constructor of Sharpeness Metric params, no compute params.
        /// </summary>
        public SharpnessMetricParams() {
            this.mFlags = new CsC_SharpnessParam();
        }
    }

    /// <summary>
    /// Output from Sharpness metric compute.
    /// </summary>
    public class SharpnessMetricOutput
    {
        /// <summary>
        /// Both sharpness values are read straight from the native output, so they are zero until a
        /// compute call fills it.
        /// </summary>
        internal CsC_SharpnessMetricOutput mFlags;

        /// <summary>
        /// Get median sharpness value for the image.
        /// </summary>
        public float medianSharpness { get => mFlags.medianSharpness; }
        /// <summary>
        /// Get global sharpness value for the image.
        /// </summary>
        public float globalSharpness { get => mFlags.globalSharpness; }

        /// <summary>
        /// A class holding Sharpness metric heatmap, only if the compute params defines it.
        /// </summary>
        public BitmapImage sharpnessHeatMap = null;

        /// <summary>
        /// Constructor of empty output result, all the value will be populated after calling the compute function
        /// </summary>
        public SharpnessMetricOutput() {
            // The heat map stays null unless the compute call creates one.
            this.mFlags = new CsC_SharpnessMetricOutput();
        }
    }

}
