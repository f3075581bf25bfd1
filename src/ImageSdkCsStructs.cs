/*
 * Declares option enums for dual exposure output, digital offset, black clamp, TIFF tiling, white
 * balance, color space, canvas clipping and geometric correction, along with a struct that holds
 * stitching metrics.
 */
namespace GARTARO.ImageSdk
{
    public enum DualExposureOutput
    {
        none = 0,
        firstFrame,
        secondFrame,
        noiseReduction,
        HDR,
    }

    public enum DigitalOffset
    {
        Subtract = 0,
        Keep,
        /// <summary>
        /// Default shares the value 0 with Subtract, so both names stand for one value and
        /// Enum.ToString may return either of them.
        /// </summary>
        Default = 0,
    }

    public enum BlackClamp
    {
        On = 0,
        Off = 1,
        /// <summary>
        /// Default is the same value as On.
        /// </summary>
        Default = 0,
    }

    /// <summary>
    /// Holds counts of interest points and of accepted and rejected tie points, plus RMS values in
    /// x, y and length. All fields are public, and a default instance is all zeros.
    /// </summary>
    public struct StitchingMetrics
    {
        public int interrestPoints;
        public int acceptedTiePoints;
        public int rejectedTiePoints;
        public double xRms;
        public double yRms;
        public double lenRms;
    }

    public enum TiffTileSize
    {
        noTiling = 0,
        tileSize256,
        tileSize512,
		tileSize1024,
        tileSize2048,
    }

    public enum WhiteBalanceMode
    {
        wbManual = 0,
        wbAsShot = 1,
        wbFlash = 2,
        wbDayLight = 3,
        wbFlourescent = 4,
        wbTungsten = 5,
        wbAuto = 6
    }

    public enum ColorSpace
    {
        /// <summary>
        /// Numbering starts at 1, so a default ColorSpace of 0 is not a named member; CanvasClip
        /// and GeometricCorrectionMethod also start at 1.
        /// </summary>
        sRGB = 1,
        adobeRGB
    }

    public enum CanvasClip
    {
        CanvasClipNone = 1,
        CanvasClipWarpLoose,
        CanvasClipMaintainDimensions
    }

    public enum GeometricCorrectionMethod
    {
        Precise = 1,
        Approximated = 2,
        Simplified = 3
    }

    namespace GeneratedC {
    public enum CoarseInterpolation
    {
        Unknown = 0,
        Bilinear = 1,
    }
    }
}
