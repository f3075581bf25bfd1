/*
 * Defines the integer-valued enums used across the SDK: bit depths, bitmap formats, histogram
 * stages and types, tag types, orientation, camera positions, pixel components, and stacking and
 * stitching result codes. Many members have explicit values, so a member's number is set by those
 * values and not by its place in the list, and renumbering changes what a stored or passed value
 * means.
 */
namespace GARTARO.ImageSdk {
    namespace GeneratedC {
    /// <summary>
    /// Nested in GeneratedC, so it is referenced as GeneratedC.BitDepth and stays apart from any
    /// other BitDepth in GARTARO.ImageSdk.
    /// </summary>
    public enum BitDepth
    {
        Unknown = 0,
        U8,
        U12,
        U16,
        U32,
        Float32,
        Float64,
    }
    }

    public enum BitmapFormatTypeCode
    {
        Unknown = 0,
        Rgb24,
        Rgb48,
        Bgr24,
        Argb32,
        Grey8,
        Grey16,
        Argb64,
        /// <summary>
        /// Bayer16 is set to 10 after Argb64 is 7, so 8 and 9 name no member, Float32 becomes 11,
        /// and Customized sits apart at 9999.
        /// </summary>
        Bayer16 = 10,
        Float32,
        Customized = 9999
    }

    public enum DistortionParamType
    {
        none = 0,
        pix4d,
    }

    public enum GainAndOffsetBayerOutputType
    {
        Coarse = 0,
        FullSize,
    }

    /// <summary>
    /// Values run from 0 to 21 in declaration order, so inserting a member shifts the number of
    /// every later stage.
    /// </summary>
    public enum HistogramStage
	{
		noHistogram = 0,
		rawHistogram,
		afterBayerBlackSubtract,
		afterBayerQuickDemosaick,
		afterClarity2012,
		afterCreateBaseProxy,
		afterFixChromaticAberration,
		afterLensLightFalloff,
		afterLocalToneMappingV8,
		afterNoiseReduction,
		afterSharpening,
		afterTetrahedral,
		afterColorManagement,
		beforeFilmCurve,
		beforeSaturation,
		beforeGamma,
		beforeContrast,
		beforeBrightness,
		beforeLevels,
		beforeClamp,
		beforeCurves,
		beforeColorBalance
	}

	public enum HistogramType
	{
		None = 0,
		RGB,
		RGB_L,
		Bayer,
	}

    public enum ImageTagCategory {
        Any = 0,
        Preview,
        FullImage,
        Thumbnail,
    }

    // Specifies the type of each IFD entry (i.e., tag)
    public enum ImageTagType {
        ifdBYTE = 1,
        ifdASCII = 2,
        ifdSHORT = 3,
        ifdLONG = 4,
        ifdRATIONAL = 5,
        ifdSBYTE = 6,
        ifdUNDEFINED = 7,
        ifdSSHORT = 8,
        ifdSLONG = 9,
        ifdSRATIONAL = 10,
        ifdFLOAT = 11,
        ifdDOUBLE = 12,
        ifdIFD = 13,
    }

    public enum Jp2ConfigQuality {
        LossLess = 0,
        High,
        Medium,
        Low
    }

    public enum LinearPathType
    {
        OnlyLinearPath = 0,
        EnableGamma,
    }

    public enum OrientationMode
    {
        /// <summary>
        /// rotateAuto is -2, and 270 degrees is 2 while 180 degrees is 3, so sorting or arithmetic
        /// on these values does not follow the angle.
        /// </summary>
        rotateAuto = -2,	// Image is rotated according to its EXIF             
        rotate0degrees = 0, // Image is displayed using portrait mode
        rotate90degrees = 1,    // Image is turned 90 degrees clockwise from portrait            
        rotate180degrees = 3,   // Image is upside down
        rotate270degrees = 2    // Image is turned 90 degrees counterclockwise from portrait          
    }

    public enum PasPanaCamera
    {
        Unknown = 0,
        Left2 = 1,
        Left1 = 2,
        Nadir = 3,
        Right1 = 4,
        Right2 = 5,
    }

    // Specifies Pixel component index
    public enum PixelComponent
    {
        Red = 1,
        Green,
        Blue,
        Luma,
        Grey,
        Alpha,
        Bayer,
        Nir,
        Monochrome,
        NDVI,
        Undefined = 999
    }

    public enum PixelLayout
    {
        Unknown = 0,
        Interleaved,
        Planar
    }

    public enum PolynomialTransformStage
    {
        None = 0,
        AfterDemosaic,
        EndPipeline
    }

    /// <summary>
    /// Same order and values as StitcherResult, from 0 to 11, so each stacker code has a stitcher
    /// code with the same number.
    /// </summary>
    public enum StackerResult
    {
        kStackerNoResult = 0,
        kStackerSuccess,
        kStackerInvalidParameter,
        kStackerAborted,
        kStackerInvalidCalibration,
        kStackerNotEnoughTiePoints,
        kStackerAccuracyNotReached,
        kStackerProcessingError,
        kStackerNotEnoughFinePoints,
        kStackerNoAccuracy,
        kStackerReducedAccuracy,
        kStackerUsedLastFineRegistration,
    }

    public enum StitcherResult
    {
        kStitcherNoResult = 0,
        kStitcherSuccess,
        kStitcherInvalidParameter,
        kStitcherAborted,
        kStitcherInvalidCalibration,
        kStitcherNotEnoughTiePoints,
        kStitcherAccuracyNotReached,
        kStitcherProcessingError,
        kStitcherNotEnoughFinePoints,
        kStitcherNoAccuracy,
        kStitcherReducedAccuracy,
        kStitcherUsedLastFineRegistration,
    }

    public enum TagType
    {
        Tiff = 0,
        Exif,
        CaptureTag,
    }

    public enum TiffCompressionScheme
    {
        None = 0,
        LZW = 1,
    }

    public enum YawReference
    {
        Undefined = 0,
        TrueNorth,
    }

    /// <summary>
    /// Native status codes; 0 is success.
    /// </summary>
    internal enum Status
    {
        /// <summary>
        /// Ok is the only named member, so casting any nonzero native code gives an unnamed Status
        /// value.
        /// </summary>
        Ok = 0,
    }
}
