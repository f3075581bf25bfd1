using System;
using System.Text;
using GARTARO.ImageSdk.CInterface;
using static GARTARO.ImageSdk.CInterface.CFunctions;


namespace GARTARO.ImageSdk
{

/// <summary>
/// Wraps the flags structure handed to the native converter. Setters clamp each value to the range
/// the native library reports, and most also set the matching "enabled" byte, so the value and its
/// flag always change together.
/// </summary>
public class ConvertConfig
{
    internal CsC_ConvertingFlags mFlags;
    public static ValueRange<float> ExposureRange = null;
    public static ValueRange<float> ContrastRange = null;
    public static ValueRange<float> BrightnessRange = null;
    public static ValueRange<float> SaturationRange = null;
    public static ValueRange<float> ShadowRecoveryRange = null;
    public static ValueRange<float> HighlightRecoveryRange = null;
    public static ValueRange<float> BlackLevelRange = null;
    public static ValueRange<float> WhiteLevelRange = null;
    public static ValueRange<float> MidtoneLevelRange = null;
    public static ValueRange<double> CurveInOutRange = null;
    public static ValueRange<int> ClarityMethodRange = null;
    public static ValueRange<float> ClarityFactorRange = null;
    public static ValueRange<float> SharpeningAmountRange = null;
    public static ValueRange<float> SharpeningRadiusRange = null;
    public static ValueRange<float> SharpeningThresholdRange = null;
    public static ValueRange<float> HaloSuppressionAmountRange = null;
    public static ValueRange<float> AerialDehazingAmountRange = null;
    public static ValueRange<int> AerialDehazingAdaptivityRange = null;
    public static ValueRange<float> AerialDehazingBlendingFactorRange = null;
    public static ValueRange<float> LuminanceNoiseReductionAmountRange = null;
    public static ValueRange<float> ColorNoiseReductionAmountRange = null;
    public static ValueRange<float> WhiteBalanceGainRange = null;
    public static ValueRange<float> GeometricCorrectionFocalLengthRange = null;
    public static ValueRange<float> GeometricCorrectionPixelPitchRange = null;
    public static ValueRange<float> GeometricCorrectionShiftRange = null;
    public static ValueRange<float> GeometricCorrectionPolinomRange = null;
    public static ValueRange<float> GeometricCorrectionAffinityRange = null;
    public static ValueRange<float> PurpleFringingSuppressionAmountRange = null;

    /// <summary>
    /// Order matters here. The flags structure must exist before any property setter runs, because
    /// each setter writes straight into it. The ranges are already loaded by the static
    /// constructor. The curve defaults are built from CurveInOutRange, so that range must be valid.
    /// </summary>
    public ConvertConfig()
    {
        mFlags = new CsC_ConvertingFlags();
        mFlags.outputFormat = BitmapFormat.CreateBitmapFormatFromCode(BitmapFormat.Rgb24);
        mFlags.outputColorSpace = (int)ColorSpace.sRGB;


        // we are either going to let all the flags default to 0 (in which cases they will inherit their values
        // form the NX file) or explicitly default each of the parameters based on the ValueRanges.  We need to
        // be careful that the defaults we supply fall within the ranges that are advertised by the ValueRanges.

        if (ExposureRange.DefaultValue.HasValue)
            Exposure = ExposureRange.DefaultValue.Value;
        if (ContrastRange.DefaultValue.HasValue)
            Contrast = ContrastRange.DefaultValue.Value;
        if (BrightnessRange.DefaultValue.HasValue)
            Brightness = BrightnessRange.DefaultValue.Value;
        if (SaturationRange.DefaultValue.HasValue)
            Saturation = SaturationRange.DefaultValue.Value;
        if (ShadowRecoveryRange.DefaultValue.HasValue)
            ShadowRecovery = ShadowRecoveryRange.DefaultValue.Value;
        if (HighlightRecoveryRange.DefaultValue.HasValue)
            HighlightRecovery = HighlightRecoveryRange.DefaultValue.Value;
        if (BlackLevelRange.DefaultValue.HasValue)
            BlackLevel = new Color(BlackLevelRange.DefaultValue.Value, BlackLevelRange.DefaultValue.Value, BlackLevelRange.DefaultValue.Value);
        if (WhiteLevelRange.DefaultValue.HasValue)
            WhiteLevel = new Color(WhiteLevelRange.DefaultValue.Value, WhiteLevelRange.DefaultValue.Value, WhiteLevelRange.DefaultValue.Value);
        if (MidtoneLevelRange.DefaultValue.HasValue)
            MidtoneLevel = new Color(MidtoneLevelRange.DefaultValue.Value, MidtoneLevelRange.DefaultValue.Value, MidtoneLevelRange.DefaultValue.Value);
        if (WhiteBalanceGainRange.DefaultValue.HasValue)
            WhiteBalanceGain = new Color(WhiteBalanceGainRange.DefaultValue.Value, WhiteBalanceGainRange.DefaultValue.Value, WhiteBalanceGainRange.DefaultValue.Value);

        // the various curves need default values, else we end up with a null curve.  Which still describes a
        // valid identity map, but if we can describe it easily enough, we might as well clamp to the min/max
        // range values.
        Point2D kMinPoint = new Point2D(CurveInOutRange.MinValue, CurveInOutRange.MinValue);
        Point2D kMaxPoint = new Point2D(CurveInOutRange.MaxValue, CurveInOutRange.MaxValue);
        RedCurve = new Point2D[] { kMinPoint, kMaxPoint };
        GreenCurve = new Point2D[] { kMinPoint, kMaxPoint };
        BlueCurve = new Point2D[] { kMinPoint, kMaxPoint };
        LumaCurve = new Point2D[] { kMinPoint, kMaxPoint };
        RGBCurve = new Point2D[] { kMinPoint, kMaxPoint };


        // Zero-length arrays rather than null, so the file name getters return an empty string and
        // the native side receives an empty path.
        mFlags.iccProfileFileName = new short[0] { };
        mFlags.filmCurveFileName = new short[0] { };
        mFlags.gainMaskFileName = new short[0] { };
        mFlags.offsetMaskFileName = new short[0] { };
    }


    /// <summary>
    /// Runs once, before the first instance or static range is used. Every range is read from the
    /// native library here. The instance constructor reads these ranges, so if the load throws, the
    /// type cannot be used at all.
    /// </summary>
    static ConvertConfig()
    {
        CsC_ConvertingFlagesValueRange range = new CsC_ConvertingFlagesValueRange();
        Sdk.ThrowIfError(CFunctions.CsC_LoadConvertConfigValueRanges(range), null);

        ExposureRange = new ValueRange<float>(range.Exposure);
        ContrastRange = new ValueRange<float>(range.Contrast);
        BrightnessRange = new ValueRange<float>(range.Brightness);
        SaturationRange = new ValueRange<float>(range.Saturation);
        ShadowRecoveryRange = new ValueRange<float>(range.ShadowRecovery);
        HighlightRecoveryRange = new ValueRange<float>(range.HighlightRecovery);
        BlackLevelRange = new ValueRange<float>(range.BlackLevel);
        WhiteLevelRange = new ValueRange<float>(range.WhiteLevel);
        MidtoneLevelRange = new ValueRange<float>(range.MidtoneLevel);
        CurveInOutRange = new ValueRange<double>(range.CurveInOut);
        ClarityMethodRange = new ValueRange<int>(range.ClarityMethod);
        ClarityFactorRange = new ValueRange<float>(range.ClarityFactor);
        SharpeningAmountRange = new ValueRange<float>(range.SharpeningAmountRange);
        SharpeningRadiusRange = new ValueRange<float>(range.SharpeningRadiusRange);
        SharpeningThresholdRange = new ValueRange<float>(range.SharpeningThresholdRange);
        HaloSuppressionAmountRange= new ValueRange<float>(range.haloSuppressionAmountRange);
        AerialDehazingAdaptivityRange = new ValueRange<int>(range.AerialDehazingAdaptivity);
        AerialDehazingBlendingFactorRange = new ValueRange<float>(range.AerialDehazingBlendingFactor);
        AerialDehazingAmountRange = new ValueRange<float>(range.AerialDehazingAmountRange);
        LuminanceNoiseReductionAmountRange = new ValueRange<float>(range.LuminanceNoiseReductionAmount);
        ColorNoiseReductionAmountRange = new ValueRange<float>(range.ColorNoiseReductionAmount);
        WhiteBalanceGainRange = new ValueRange<float>(range.WhiteBalanceGain);
        GeometricCorrectionFocalLengthRange = new ValueRange<float>(range.GeometricCorrectionFocalLengthRange);
        GeometricCorrectionPixelPitchRange = new ValueRange<float>(range.GeometricCorrectionPixelPitchRange);
        GeometricCorrectionShiftRange = new ValueRange<float>(range.GeometricCorrectionShiftRange);
        GeometricCorrectionPolinomRange = new ValueRange<float>(range.GeometricCorrectionPolinomRange);
        GeometricCorrectionAffinityRange = new ValueRange<float>(range.GeometricCorrectionAffinityRange);
        PurpleFringingSuppressionAmountRange = new ValueRange<float>(range.PurpleFringingSuppressionAmountRange);
    }

    /// <summary>
    /// Creates a deep copy of the mFlags structure.  The current configuration can be changed
    /// without affecting the original.
    /// </summary>
    /// <returns></returns>
    public ConvertConfig Clone()
    {
        // The copy is a round trip through the native serializer, so it holds no references shared
        // with this instance. The linear path setting is copied separately afterwards, so the
        // clone matches the source whatever the serialized form carries.
        string json = Serialize();
        ConvertConfig ret = Deserialize(json);
        ret.EnableLinearPath = EnableLinearPath;
        return ret;
    }


    /// <summary>
    /// Gets the crop rectangle.
    /// </summary>
    /// <value>
    /// The crop rectangle.
    /// </value>
    public Rect Crop
    {
        get { return new Rect() {X = mFlags.x, Y = mFlags.y, Width = mFlags.width, Height = mFlags.height}; }
    }

    /// <summary>
    /// Gets the output scale factor. A nullable.
    /// </summary>
    /// <value>
    /// The output scale factor.
    /// </value>
    public double? OutputScaleFactor
    {
        // Zero means no scale factor is set; SetOutputWidth, SetOutputHeight and
        // ResetOutputScaling all store 0. With a of 0 the tolerance is also 0, so only an exact
        // zero reads as null.
        get { return ApproxEquals(mFlags.scaleFactor, 0f) ? (double?) null : mFlags.scaleFactor; }
    }

    /// <summary>
    /// Gets the width of the output. A nullable.
    /// </summary>
    /// <value>
    /// The width of the output.
    /// </value>
    public int? OutputWidth
    {
        // A stored 0 means no width is set, for example after SetOutputScale or SetOutputHeight.
        get { return mFlags.destWidth == 0 ? (int?) null : mFlags.destWidth; }
    }

    /// <summary>
    /// Gets the height of the output. A nullable.
    /// </summary>
    /// <value>
    /// The height of the output.
    /// </value>
    public int? OutputHeight
    {
        get { return mFlags.destHeight == 0 ? (int?) null : mFlags.destHeight; }
    }

    /// <summary>
    /// Gets the configuration version number, which can evolve over time with new capabilties. A nullable.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public int? Version
    {
        get { return mFlags.version; }
    }

    
    /// <summary>
    /// Gets or sets the exposure.
    /// </summary>
    /// <value>
    /// The exposure.
    /// </value>
    public float Exposure
    {
        get { return mFlags.exposure; }
        set
        {
            // The enabled flag is worked out from the value as passed in, before it is trimmed to
            // the range. Only a value equal to the range default turns the step off.
            mFlags.exposureEnabled = Convert.ToByte(!ExposureRange.IsDefault(value));
            mFlags.exposure = ExposureRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the contrast.
    /// </summary>
    /// <value>
    /// The contrast.
    /// </value>
    public float Contrast
    {
        get { return mFlags.contrast; }
        set
        {
            mFlags.contrastEnabled = Convert.ToByte(!ContrastRange.IsDefault(value));
            mFlags.contrast = ContrastRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the brightness.
    /// </summary>
    /// <value>
    /// The brightness.
    /// </value>
    public float Brightness
    {
        get { return mFlags.brightness; }
        set
        {
            mFlags.brightnessEnabled = Convert.ToByte(!BrightnessRange.IsDefault(value));
            mFlags.brightness = BrightnessRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the saturation.
    /// </summary>
    /// <value>
    /// The saturation.
    /// </value>
    public float Saturation
    {
        get { return mFlags.saturation; }
        set
        {
            mFlags.saturationEnabled = Convert.ToByte(!SaturationRange.IsDefault(value));
            mFlags.saturation = SaturationRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the highlight recovery.
    /// </summary>
    /// <value>
    /// The highlight recovery.
    /// </value>
    public float HighlightRecovery
    {
        get { return mFlags.highlightRecovery; }
        set
        {
            mFlags.highlightRecoveryEnabled = Convert.ToByte(!HighlightRecoveryRange.IsDefault(value));
            mFlags.highlightRecovery = HighlightRecoveryRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the shadow recovery.
    /// </summary>
    /// <value>
    /// The shadow recovery.
    /// </value>
    public float ShadowRecovery
    {
        get { return mFlags.shadowRecovery; }
        set
        {
            mFlags.shadowRecoveryEnabled = Convert.ToByte(!ShadowRecoveryRange.IsDefault(value));
            mFlags.shadowRecovery = ShadowRecoveryRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the black level.
    /// </summary>
    /// <value>
    /// The black level.
    /// </value>
    public Color BlackLevel
    {
        get { return new Color(mFlags.blackLevelRed, mFlags.blackLevelGreen, mFlags.blackLevelBlue); }
        set
        {
            mFlags.blackLevelRed = BlackLevelRange.TrimmedValue(value.Red);
            mFlags.blackLevelGreen = BlackLevelRange.TrimmedValue(value.Green);
            mFlags.blackLevelBlue = BlackLevelRange.TrimmedValue(value.Blue);
            // The step is disabled only when all three channels equal the range default. One
            // non-default channel enables it for all three.
            mFlags.blackLevelEnabled = Convert.ToByte(!(BlackLevelRange.IsDefault(value.Red) &&
                                                        BlackLevelRange.IsDefault(value.Green) &&
                                                        BlackLevelRange.IsDefault(value.Blue)));
        }
    }

    /// <summary>
    /// Gets or sets the black level target.
    /// </summary>
    /// <value>
    /// The black level target.
    /// </value>
    public Color BlackLevelTarget
    {
        get { return new Color(mFlags.blackLevelTargetRed, mFlags.blackLevelTargetGreen, mFlags.blackLevelTargetBlue); }
        set
        {
            mFlags.blackLevelTargetRed = BlackLevelRange.TrimmedValue(value.Red);
            mFlags.blackLevelTargetGreen = BlackLevelRange.TrimmedValue(value.Green);
            mFlags.blackLevelTargetBlue = BlackLevelRange.TrimmedValue(value.Blue);
            // The target reuses BlackLevelRange for both clamping and the default test; it has no
            // range of its own.
            mFlags.blackLevelTargetEnabled = Convert.ToByte(!(BlackLevelRange.IsDefault(value.Red) &&
                                                        BlackLevelRange.IsDefault(value.Green) &&
                                                        BlackLevelRange.IsDefault(value.Blue)));
        }
    }


    /// <summary>
    /// Gets or sets the midtone level.
    /// </summary>
    /// <value>
    /// The midtone level.
    /// </value>
    public Color MidtoneLevel
    {
        get { return new Color(mFlags.midtoneLevelRed, mFlags.midtoneLevelGreen, mFlags.midtoneLevelBlue); }
        set
        {
            mFlags.midtoneLevelRed = MidtoneLevelRange.TrimmedValue(value.Red);
            mFlags.midtoneLevelGreen = MidtoneLevelRange.TrimmedValue(value.Green);
            mFlags.midtoneLevelBlue = MidtoneLevelRange.TrimmedValue(value.Blue);
            mFlags.midtoneLevelEnabled = Convert.ToByte(!(MidtoneLevelRange.IsDefault(value.Red) &&
                                                        MidtoneLevelRange.IsDefault(value.Green) &&
                                                        MidtoneLevelRange.IsDefault(value.Blue)));
        }
    }

    /// <summary>
    /// Gets or sets the white level.
    /// </summary>
    /// <value>
    /// The white level.
    /// </value>
    public Color WhiteLevel
    {
        get { return new Color(mFlags.whiteLevelRed, mFlags.whiteLevelGreen, mFlags.whiteLevelBlue); }
        set
        {
            mFlags.whiteLevelRed = WhiteLevelRange.TrimmedValue(value.Red);
            mFlags.whiteLevelGreen = WhiteLevelRange.TrimmedValue(value.Green);
            mFlags.whiteLevelBlue = WhiteLevelRange.TrimmedValue(value.Blue);
            mFlags.whiteLevelEnabled = Convert.ToByte(!(WhiteLevelRange.IsDefault(value.Red) &&
                                                        WhiteLevelRange.IsDefault(value.Green) &&
                                                        WhiteLevelRange.IsDefault(value.Blue)));
        }
    }


    /// <summary>
    /// Gets or sets the white level target.
    /// </summary>
    /// <value>
    /// The white level target.
    /// </value>
    public Color WhiteLevelTarget
    {
        get { return new Color(mFlags.whiteLevelTargetRed, mFlags.whiteLevelTargetGreen, mFlags.whiteLevelTargetBlue); }
        set
        {
            // Like the black level target, this uses the white level range.
            mFlags.whiteLevelTargetRed = WhiteLevelRange.TrimmedValue(value.Red);
            mFlags.whiteLevelTargetGreen = WhiteLevelRange.TrimmedValue(value.Green);
            mFlags.whiteLevelTargetBlue = WhiteLevelRange.TrimmedValue(value.Blue);
            mFlags.whiteLevelTargetEnabled = Convert.ToByte(!(WhiteLevelRange.IsDefault(value.Red) &&
                                                        WhiteLevelRange.IsDefault(value.Green) &&
                                                        WhiteLevelRange.IsDefault(value.Blue)));
        }
    }

    
    /// <summary>
    /// Gets or sets the red curve.
    /// </summary>
    /// <value>
    /// The red curve.
    /// </value>
    public Point2D[] RedCurve
    {
        get
        {
            if (mFlags.redCurve == null)
                return null;
            // The native array stores flat x,y pairs. Three points occupy six doubles: x0, y0, x1,
            // y1, x2, y2. If the length is odd, the last value is dropped by the integer division.
            int npts = mFlags.redCurve.Length / 2;
            Point2D[] ret = new Point2D[npts];
            for (int i = 0; i < npts; i++)
            {
                ret[i] = new Point2D(mFlags.redCurve[2 * i], mFlags.redCurve[2 * i + 1]);
            }
            return ret;
        }
        set
        {
            // A null array throws here. Each x and y is clamped to CurveInOutRange on its own.
            // Point order and monotonic shape are not checked.
            int nvals = 2 * value.GetLength(0);
            mFlags.redCurve = new double[nvals];
            for (int i = 0; i < value.GetLength(0); i++)
            {
                mFlags.redCurve[2*i] = CurveInOutRange.TrimmedValue(value[i].x);
                mFlags.redCurve[2 * i + 1] = CurveInOutRange.TrimmedValue(value[i].y);
            }
        }

    }

    /// <summary>
    /// Gets the discretized red curve.
    /// </summary>
    /// <param name="numDiscretizedPoints">The number discretized points.</param>
    /// <returns>Curve object</returns>
    public Curve GetDiscretizedRedCurve(int numDiscretizedPoints)
    {
        try
        {
            // Discretizes the curve as currently stored. After the constructor has run, that is
            // the two-point identity curve unless the caller has replaced it.
            return DiscretizeCurve(RedCurve, numDiscretizedPoints);
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Gets the discretized green curve.
    /// </summary>
    /// <param name="numDiscretizedPoints">number of points to use in the discretization.</param>
    /// <returns>Curve</returns>
    public Curve GetDiscretizedGreenCurve(int numDiscretizedPoints)
    {
        try
        {
            return DiscretizeCurve(GreenCurve, numDiscretizedPoints);
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Gets the discretized blue curve.
    /// </summary>
    /// <param name="numDiscretizedPoints"></param>
    /// <returns>Curve</returns>
    public Curve GetDiscretizedBlueCurve(int numDiscretizedPoints)
    {
        try
        {
            return DiscretizeCurve(BlueCurve, numDiscretizedPoints);
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Gets the discretized luma curve.
    /// </summary>
    /// <param name="numDiscretizedPoints"></param>
    /// <returns>Curve</returns>
    public Curve GetDiscretizedLumaCurve(int numDiscretizedPoints)
    {
        try
        {
            return DiscretizeCurve(LumaCurve, numDiscretizedPoints);
        }
        catch (Exception e)
        {
            throw e;
        }

    }

    /// <summary>
    /// Gets the discretized RGB curve.
    /// </summary>
    /// <param name="numDiscretizedPoints"></param>
    /// <returns>Curve</returns>
    public Curve GetDiscretizedRgbCurve(int numDiscretizedPoints)
    {
        try
        {
            return DiscretizeCurve(RGBCurve, numDiscretizedPoints);
        }
        catch (Exception e)
        {
            throw e;
        }

    }

    /// <summary>
    /// Gets or sets the green curve.
    /// </summary>
    /// <value>
    /// The green curve.
    /// </value>
    public Point2D[] GreenCurve
    {
        get
        {
            if (mFlags.greenCurve == null)
                return null;
            int npts = mFlags.greenCurve.Length/2;
            Point2D[] ret = new Point2D[npts];
            for (int i = 0; i < npts; i++)
            {
                ret[i] = new Point2D(mFlags.greenCurve[2 * i], mFlags.greenCurve[2 * i + 1]);
            }
            return ret;
        }
        set
        {
            int nvals = 2 * value.GetLength(0);
            mFlags.greenCurve = new double[nvals];
            for (int i = 0; i < value.GetLength(0); i++)
            {
                mFlags.greenCurve[2 * i] = CurveInOutRange.TrimmedValue(value[i].x);
                mFlags.greenCurve[2 * i + 1] = CurveInOutRange.TrimmedValue(value[i].y);
            }
        }
    }

    /// <summary>
    /// Gets or sets the gain.
    /// </summary>
    /// <value>
    /// The gain.
    /// </value>
    public float Gain
    {
        get { return mFlags.gain; }
        // Routed through SetGain so the gain enabled flag is kept in step with the value.
        set { SetGain(value); }
    }

    /// <summary>
    /// Gets or sets the blue curve.
    /// </summary>
    /// <value>
    /// The blue curve.
    /// </value>
    public Point2D[] BlueCurve
    {
        get
        {
            if (mFlags.blueCurve == null)
                return null;
            int npts = mFlags.blueCurve.Length / 2;
            Point2D[] ret = new Point2D[npts];
            for (int i = 0; i < npts; i++)
            {
                ret[i] = new Point2D(mFlags.blueCurve[2 * i], mFlags.blueCurve[2 * i + 1]);
            }
            return ret;
        }
        set
        {
            int nvals = 2 * value.GetLength(0);
            mFlags.blueCurve = new double[nvals];
            for (int i = 0; i < value.GetLength(0); i++)
            {
                mFlags.blueCurve[2 * i] = CurveInOutRange.TrimmedValue(value[i].x);
                mFlags.blueCurve[2 * i + 1] = CurveInOutRange.TrimmedValue(value[i].y);
            }
        }
    }
    
    /// <summary>
    /// Gets or sets the luma curve.
    /// </summary>
    /// <value>
    /// The luma curve.
    /// </value>
    public Point2D[] LumaCurve
    {
        get
        {
            if (mFlags.lumaCurve == null)
                return null;
            int npts = mFlags.lumaCurve.Length / 2;
            Point2D[] ret = new Point2D[npts];
            for (int i = 0; i < npts; i++)
            {
                ret[i] = new Point2D(mFlags.lumaCurve[2 * i], mFlags.lumaCurve[2 * i + 1]);
            }
            return ret;
        }
        set
        {
            int nvals = 2 * value.GetLength(0);
            mFlags.lumaCurve = new double[nvals];
            for (int i = 0; i < value.GetLength(0); i++)
            {
                mFlags.lumaCurve[2 * i] = CurveInOutRange.TrimmedValue(value[i].x);
                mFlags.lumaCurve[2 * i + 1] = CurveInOutRange.TrimmedValue(value[i].y);
            }
        }
    }

    /// <summary>
    /// Gets or sets the RGB curve.
    /// </summary>
    /// <value>
    /// The RGB curve.
    /// </value>
    public Point2D[] RGBCurve
    {
        get
        {
            if (mFlags.rgbCurve == null)
                return null;
            int npts = mFlags.rgbCurve.Length / 2;
            Point2D[] ret = new Point2D[npts];
            for (int i = 0; i < npts; i++)
            {
                ret[i] = new Point2D(mFlags.rgbCurve[2 * i], mFlags.rgbCurve[2 * i + 1]);
            }
            return ret;
        }
        set
        {
            int nvals = 2 * value.GetLength(0);
            mFlags.rgbCurve = new double[nvals];
            for (int i = 0; i < value.GetLength(0); i++)
            {
                mFlags.rgbCurve[2 * i] = CurveInOutRange.TrimmedValue(value[i].x);
                mFlags.rgbCurve[2 * i + 1] = CurveInOutRange.TrimmedValue(value[i].y);
            }
        }
    }


    /// <summary>
    /// Gets or sets the white balance gain.
    /// </summary>
    /// <value>
    /// The white balance gain.
    /// </value>
    public Color WhiteBalanceGain
    {
        get
        {
            return new Color(mFlags.whiteBalanceGainRed, mFlags.whiteBalanceGainGreen, mFlags.whiteBalanceGainBlue);
        }
        set
        {
            mFlags.whiteBalanceGainRed = WhiteBalanceGainRange.TrimmedValue(value.Red);
            mFlags.whiteBalanceGainGreen = WhiteBalanceGainRange.TrimmedValue(value.Green);
            mFlags.whiteBalanceGainBlue= WhiteBalanceGainRange.TrimmedValue(value.Blue);
            mFlags.whiteBalanceGainEnabled = Convert.ToByte(!(WhiteBalanceGainRange.IsDefault(value.Red) &&
                                                              WhiteBalanceGainRange.IsDefault(value.Green) &&
                                                              WhiteBalanceGainRange.IsDefault(value.Blue)));
        }
    }

    public WhiteBalanceMode WhiteBalanceMode
    {
        get { return (WhiteBalanceMode)mFlags.whiteBalanceMode;}
        set { mFlags.whiteBalanceMode = (int)value; }
    }

    public int WhiteBalanceTemperature
    {
        get { return mFlags.whiteBalanceTemperature; }
        set { mFlags.whiteBalanceTemperature = value; }
    }

    public float WhiteBalanceTint
    {
        get { return mFlags.whiteBalanceTint; }
        set { mFlags.whiteBalanceTint = value; }
    }

    public Clarity Clarity
    {
        get
        {
            return new Clarity(mFlags.clarityMethod, mFlags.clarityFactor);
        }
        set
        {
            // Both the method and the factor are clamped. Only the factor decides whether clarity
            // is enabled, so a non-default method with a default factor stays disabled.
            mFlags.clarityMethod = ClarityMethodRange.TrimmedValue(value.Method);
            mFlags.clarityFactor = ClarityFactorRange.TrimmedValue(value.Factor);
            mFlags.clarityEnabled = Convert.ToByte(!ClarityFactorRange.IsDefault(value.Factor));
        }
    }

    public float LuminanceNoiseReductionAmount
    {
        get { return mFlags.luminanceNoiseReductionAmount; }
        set
        {
            mFlags.luminanceNoiseReductionAmount = LuminanceNoiseReductionAmountRange.TrimmedValue(value);
            // All three noise setters recompute one shared enabled flag from the stored,
            // already-trimmed values. Noise reduction stays off only when single-pixel mode is off
            // and both amounts equal their defaults.
            mFlags.noiseReductionEnabled = Convert.ToByte(!(NoiseReductionSinglePixel == false
                                                            && LuminanceNoiseReductionAmountRange.IsDefault(
                                                                   LuminanceNoiseReductionAmount)
                                                            && ColorNoiseReductionAmountRange.IsDefault(
                                                                   ColorNoiseReductionAmount)));
        }
    }

    /// <summary>
    /// Gets or sets whether noise reduction is to be applied per single pixel or in larger neighborhoods
    /// </summary>-
    /// <value>
    /// Noise Reduction Single Pixel Enabled. controls for speed on high speed renders
    /// </value>
    public bool NoiseReductionSinglePixel
    {
        get { return Convert.ToBoolean(mFlags.noiseReductionSinglePixelEnabled); }
        set
        {
            // The byte is written first, so the recomputation below reads the new setting through
            // the getter.
            mFlags.noiseReductionSinglePixelEnabled = Convert.ToByte(value);
            mFlags.noiseReductionEnabled = Convert.ToByte(!(NoiseReductionSinglePixel == false
                                                            && LuminanceNoiseReductionAmountRange.IsDefault(
                                                                   LuminanceNoiseReductionAmount)
                                                            && ColorNoiseReductionAmountRange.IsDefault(
                                                                   ColorNoiseReductionAmount)));
        }
    }

    public float ColorNoiseReductionAmount
    {
        get { return mFlags.colorNoiseReductionAmount; }
        set { mFlags.colorNoiseReductionAmount = ColorNoiseReductionAmountRange.TrimmedValue(value);
            mFlags.noiseReductionEnabled = Convert.ToByte(!(NoiseReductionSinglePixel == false
                                                            && LuminanceNoiseReductionAmountRange.IsDefault(
                                                                   LuminanceNoiseReductionAmount)
                                                            && ColorNoiseReductionAmountRange.IsDefault(
                                                                   ColorNoiseReductionAmount)));
        }
    }

    /// <summary>
    /// Gets or sets whether noise reduction is done with the NR CL kernel more or less efficient regarding compute resources used.  
    /// </summary>-
    /// <value>
    /// Note: Hardware factors can win and you should keep this as FALSE.
    /// </value>
    public bool NoiseReductionPerformanceOptimized
    {
        get { return Convert.ToBoolean(mFlags.noiseReductionPerformanceOptimized);}
        set { mFlags.noiseReductionPerformanceOptimized = Convert.ToByte(value); }
    }

    public float SharpeningAmount
    {
        get { return mFlags.sharpeningAmount; }
        set
        {
            mFlags.sharpeningAmount = SharpeningAmountRange.TrimmedValue(value);
            // The enabled flag depends on the raw value, not the trimmed one. Only an exact 0
            // turns sharpening off.
            mFlags.sharpeningEnabled = Convert.ToByte(!(value == 0));
        }
    }

    public float SharpeningRadius
    {
        get { return mFlags.sharpeningRadius; }
        set { mFlags.sharpeningRadius = SharpeningRadiusRange.TrimmedValue(value); }
    }

    public float SharpeningThreshold
    {
        get { return mFlags.sharpeningThreshold; }
        set { mFlags.sharpeningThreshold = SharpeningThresholdRange.TrimmedValue(value); }
    }

    public float HaloSuppressionAmount
    {
        get { return mFlags.haloSuppressionAmount; }
        set { mFlags.haloSuppressionAmount = HaloSuppressionAmountRange.TrimmedValue(value); }
    }

    /// <summary>
    /// Sets the aerial dehazing parameters to be used for the image conversion.
    /// </summary>
    /// <param name="amount">
    /// Amount of aerial dehazing to use. Zero corresponds to none, > 0 increases the aerial dehazing amount.
    /// </param>
    /// <param name="adaptivityLevel">
    /// The higher this value the less saturated the image becomes as haze is removed.
    /// </param>
    /// <param name="blendingFactor">
    /// A value between 0.0 and 1.0 to choose the transistion between no aerial dehazing and the defined amount.
    /// </param>
    /// <returns>
    /// The current configuration.
    /// </returns>
    /// <remarks>
    /// This method isn't required, you can alternatively set the AerialDehazingAmount, AerialDehazingAdaptivity
    /// and AerialDehazingBlendingFactor properties manually.
    /// </remarks>
    public ConvertConfig SetAerialDehazing(float amount, int adaptivityLevel = 2, float blendingFactor = 1.0f)
    {
        AerialDehazingAmount = amount;

        AerialDehazingAdaptivity = adaptivityLevel;

         AerialDehazingBlendingFactor = blendingFactor;

        return this;
    }

    /// <summary>
    /// Gets or sets the aerial dehazing adaptivity value.
    /// </summary>
    /// <value>
    /// The higher this value the less saturated the image becomes as haze is removed.
    /// </value>
    public int AerialDehazingAdaptivity
    {
        get { return mFlags.aerialDehazingAdaptivity; }
        set
        {
            // The value is clamped to the range; no enabled flag is tied to adaptivity.
            mFlags.aerialDehazingAdaptivity = AerialDehazingAdaptivityRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the aerial dehazing blending factor.
    /// </summary>
    /// <value>
    /// A value between 0 and 1 used to determine the transition from image with no aerail dehazing and the defined amount.
    /// </value>
    public float AerialDehazingBlendingFactor
    {
        get { return mFlags.aerialDehazingBlendingFactor; }
        set
        {
            mFlags.aerialDehazingBlendingFactor = AerialDehazingBlendingFactorRange.TrimmedValue(value);
        }
    }

    /// <summary>
    /// Gets or sets the aerial dehazing amount.
    /// </summary>
    /// <value>
    /// The amount of aerial dehazing to use. Zero corresponds to none, > 0 increases it.
    /// </value>
    public float AerialDehazingAmount
    {
        get { return mFlags.aerialDehazingAmount; }
        set
        {
            // A value at the range default disables dehazing. In that case the previously stored
            // amount is left as it was.
            float newValue = AerialDehazingAmountRange.TrimmedValue(value);
            if (!AerialDehazingAmountRange.IsDefault(newValue))
            {
                mFlags.aerialDehazingEnabled = kTrue;
                mFlags.aerialDehazingAmount = newValue;
            }
            else
            {
                mFlags.aerialDehazingEnabled = kFalse;
            }
        }
    }

    /// <summary>
    /// Gets or sets whether geometric correction is enabled.
    /// By default geometric correction is disabled.
    /// </summary>
    public bool GeometricCorrectionEnabled
    {
        get { return Convert.ToBoolean(mFlags.geometricCorrectionEnabled); }
        set { mFlags.geometricCorrectionEnabled = Convert.ToByte(value); }
    }

    /// <summary>
    /// Gets or sets the geometric correction method.
    /// By default the fast method is used.
    /// </summary>
    public GeometricCorrectionMethod GeometricCorrectionMethod
    {
        get
        {
            return mFlags.geometricCorrectionMethod;
        }
        set
        {
            mFlags.geometricCorrectionMethod = value;
        }
    }

    /// <summary>
    /// Gets or sets whether color anti aliasing is enabled.
    /// By default color anti aliasing is disabled.
    /// </summary>
    public bool ColorAntiAliasingEnabled
    {
        get { return Convert.ToBoolean(mFlags.colorAntiAliasingEnabled); }
        set { mFlags.colorAntiAliasingEnabled = Convert.ToByte(value); }
    }

    /// <summary>
    /// Gets or sets whether geometric correction compensation is enabled.
    /// By default geometric correction compensation is disabled.
    /// </summary>
    public bool GeometricCorrectionCompensationEnabled
    {
        get { return Convert.ToBoolean(mFlags.geometricCorrectionCompensationEnabled); }
        set { mFlags.geometricCorrectionCompensationEnabled = Convert.ToByte(value); }
    }

    /// <summary>
    /// Gets or sets the geometric correction compensation pressure.
    /// The default value is 1.
    /// </summary>
    public float GeometricCompensationPressure
    {
        get { return mFlags.geometricCompensationPressure; }
        set { mFlags.geometricCompensationPressure = value; }
    }

    /// <summary>
    /// Gets or sets the geometric correction.
    /// If the image was not taken with an interchangeable lens camera the default value is null.
    /// </summary>
    public GeometricCorrection GeometricCorrection
    {
        get { return new GeometricCorrection(mFlags.geometricCorrection); }
        // A null argument throws here, because CValue is called on it.
        set { mFlags.geometricCorrection = value.CValue(); }
    }

    /// <summary>
    /// Gets or sets whether vignette correction is enabled.
    /// By default vignette correction is disabled.
    /// </summary>
    public bool LightFalloffCorrectionEnabled
    {
        get { return Convert.ToBoolean(mFlags.lightFalloffCorrectionEnabled); }
        set { mFlags.lightFalloffCorrectionEnabled = Convert.ToByte(value); }
    }

    /// <summary>
    /// Gets or sets the type of the final output
    /// </summary>
    public DualExposureOutput DualExposureOutput {
        get {
            return (DualExposureOutput)mFlags.dualExposureOutput;
        }
        set {
            mFlags.dualExposureOutput = (int)value;
        }
    }

    /// <summary>
    /// Gets or sets whether a linear colorspace should be used.
    /// By default it is disabled.
    /// </summary>
    public bool EnableLinearPath
    {
        get { return Convert.ToBoolean(mFlags.enableLinearPath); }
        set { mFlags.enableLinearPath = Convert.ToByte(value); }
    }

    /// <summary>
    /// Gets or sets the type of linearization that should be used.
    /// By default regular linear path is used.
    /// </summary>
    public LinearPathType LinearPathType
    {
        get { return mFlags.linearPathType; }
        set { mFlags.linearPathType = value; }
    }
    
    /// <summary>
    /// Gets or sets whether the pipeline is skipped after debayering and before color corrections.
    /// By default it is disabled.
    /// </summary>
    public bool SkipAfterDebayering
    {
        get { return Convert.ToBoolean(mFlags.skipAfterDebayering); }
        set { mFlags.skipAfterDebayering = Convert.ToByte(value); }
    }

    /// <summary>
    /// Gets or sets whether auto-exposure should be enabled.
    /// </summary>
    public bool EnableAutoExposure
    {
        get { return Convert.ToBoolean(mFlags.autoExposureEnabled); }
        set { mFlags.autoExposureEnabled = Convert.ToByte(value); }
    }

    /// <summary>
    /// Gets or sets the polynomial transformation parameters.
    /// An array of exactly 6 values is required.
    /// </summary>
    /// <exception cref="ArgumentException">Input array has insufficient amount of values</exception>
    public float[] PolynomialTransform
    {
        get { return new[] { mFlags.polynomial_ax, mFlags.polynomial_bx, mFlags.polynomial_cx, mFlags.polynomial_ay, mFlags.polynomial_by, mFlags.polynomial_cy }; }
        set
        {
            // Exactly six values are required, in the order ax, bx, cx, ay, by, cy. Any other
            // length throws, and the stored coefficients are left unchanged.
            if (value.Length == 6)
            {
                mFlags.polynomial_ax = value[0];
                mFlags.polynomial_bx = value[1];
                mFlags.polynomial_cx = value[2];
                mFlags.polynomial_ay = value[3];
                mFlags.polynomial_by = value[4];
                mFlags.polynomial_cy = value[5];
            }
            else
			{
				throw new ArgumentException("Polynomial transform requires 6 parameters");
			}
        }
    }

	/// <summary>
	/// This parameter will affect how the polynom will be interpreted.
	/// 
	/// false = keep the image up to scale with a output image centered and corners in the environment of the input image.
	/// true = keep the image up to the same pixel/angular resolution, from the new image the border may cut off.
	/// </summary> 
	public bool PolynomialTransformNormalized
	{
		get { return Convert.ToBoolean(mFlags.polynomialTransformNormalized); }
		set { mFlags.polynomialTransformNormalized = Convert.ToByte(value); }
	}

	public PolynomialTransformStage PolynomialTransformStage
	{
		get { return mFlags.polynomialTransformStage; }
		set { mFlags.polynomialTransformStage = value; }
	}

    public OrientationMode Orientation
    {
        get { return mFlags.orientationMode;}
        set { mFlags.orientationMode = value; }
    }

    public bool ChromaticAberrationCorrectionEnabled
    {
        get { return Convert.ToBoolean(mFlags.chromaticAberrationCorrectionEnabled); }
        set { mFlags.chromaticAberrationCorrectionEnabled = Convert.ToByte(value);}
    }

    public float PurpleFringingSuppressionAmount
    {
        get { return mFlags.purpleFringingSuppressionAmount; }
        set {
            mFlags.purpleFringingSuppressionEnabled = Convert.ToByte(!PurpleFringingSuppressionAmountRange.IsDefault(value));
            mFlags.purpleFringingSuppressionAmount = PurpleFringingSuppressionAmountRange.TrimmedValue(value);
        }
    }

    public bool PurpleFringingSuppressionEnabled
    {
        get { return Convert.ToBoolean(mFlags.purpleFringingSuppressionEnabled); }
        set { mFlags.purpleFringingSuppressionEnabled = Convert.ToByte(value); }
    }

    public bool ExposureWarningMaskEnabled
    {
        get { return Convert.ToBoolean(mFlags.exposureWarningMaskEnabled); }
        set { mFlags.exposureWarningMaskEnabled = Convert.ToByte(value); }
    }

    public float ExposureWarningThresholdOver
    {
        get { return mFlags.exposureWarningThresholdOver; }
        // Setting either threshold also switches the exposure warning mask on. Clearing
        // ExposureWarningMaskEnabled afterwards is the only way to keep the threshold without the
        // mask.
        set { mFlags.exposureWarningMaskEnabled = kTrue; mFlags.exposureWarningThresholdOver = value; }
    }

    public float ExposureWarningThresholdUnder
    {
        get { return mFlags.exposureWarningThresholdUnder; }
        set { mFlags.exposureWarningMaskEnabled = kTrue; mFlags.exposureWarningThresholdUnder = value; }
    }

    public bool ClipWarningMaskEnabled
    {
        get { return Convert.ToBoolean(mFlags.clipWarningMaskEnabled); }
        set { mFlags.clipWarningMaskEnabled = Convert.ToByte(value); }
    }

    public int ClipWarningCount
    {
        get { return mFlags.clipWarningCount; }
        // Setting the count also switches the clip warning mask on.
        set { mFlags.clipWarningMaskEnabled = kTrue; mFlags.clipWarningCount = value; }
    }

    /// <summary>
    /// Tell the converter how you want your output image formatted (RGB, RGBA, uint16, etc)
    /// </summary>
    /// <param name="format"></param>
    /// <returns>The convert config after the output format change (in case you're into nested calls).</returns>
    public ConvertConfig SetOutputFormat(BitmapFormat format)
    {
        mFlags.outputFormat = format.mRep;
        return this;
    }

    /// <summary>
    /// The currently set output format.
    /// </summary>
    /// <returns></returns>
    public BitmapFormat OutputFormat()
    {
        return new BitmapFormat(mFlags.outputFormat);
    }


    /// <summary>
    /// Tell the converter how you'd like the colorspace encoded.  For example: eP1_BT709_ZeroPointFourGamma 
    /// </summary>
    /// <param name="colorspace"></param>
    /// <returns>The convert config after the color space change (in case you're into nested calls).</returns>
    public ConvertConfig SetOutputColorSpace(ColorSpace colorspace)
    {
        mFlags.outputColorSpace = (int) colorspace;
        return this;
    }

    /// <summary>
    /// The current output colorspace.
    /// </summary>
    /// <returns></returns>
    public ColorSpace OutputColorSpace()
    {
        return (ColorSpace)mFlags.outputColorSpace;
    }

    /// <summary>
    /// Gets or sets the canvas clip.
    /// </summary>
    /// <value>
    /// The canvas clip.
    /// </value>
    public CanvasClip CanvasClip
    {
        get
        {
            // Any native value not listed here reads back as CanvasClipMaintainDimensions.
            switch (mFlags.canvasClip)
            {
                case CFunctions.CanvasClip.CanvasClipWarpLoose:
                    return ImageSdk.CanvasClip.CanvasClipWarpLoose;
                case CFunctions.CanvasClip.CanvasClipNone:
                    return ImageSdk.CanvasClip.CanvasClipNone;
                case CFunctions.CanvasClip.CanvasClipMaintainDimensions:
                default:
                    return ImageSdk.CanvasClip.CanvasClipMaintainDimensions;
            }
        }

        set
        {
            // Values outside the three known modes are ignored, and the previous setting is kept.
            switch (value)
            {
                case ImageSdk.CanvasClip.CanvasClipNone:
                    mFlags.canvasClip = CFunctions.CanvasClip.CanvasClipNone;
                    break;
                case ImageSdk.CanvasClip.CanvasClipWarpLoose:
                    mFlags.canvasClip = CFunctions.CanvasClip.CanvasClipWarpLoose;
                    break;
                case ImageSdk.CanvasClip.CanvasClipMaintainDimensions:
                    mFlags.canvasClip = CFunctions.CanvasClip.CanvasClipMaintainDimensions;
                    break;
                default:
                    break;

            }
        }


    }

    /// <summary>
    /// Sets the canvas clip for the converted image.
    /// </summary>
    /// <param name="canvasClip"> The canvas clip mode</param>
    /// <returns></returns>
    public ConvertConfig SetCanvasClip(CanvasClip canvasClip)
    {
        // This is a direct numeric cast, unlike the mapped property setter. It relies on the two
        // enums sharing numeric values, and it stores unknown values as they are.
        mFlags.canvasClip = (CFunctions.CanvasClip) canvasClip;
        return this;
    }

    /// <summary>
    /// Toggles on the cropping flag and sets the cropping parameters.
    /// </summary>
    /// <param name="x"> The left side of the crop box</param>
    /// <param name="y"> The top of the crop box</param>
    /// <param name="width"> The width of the crop box</param>
    /// <param name="height"> The height of the crop box</param>
    /// <returns></returns>
    public ConvertConfig SetCrop(int x, int y, int width, int height)
    {
        // The crop flag is set whatever the size. Width and height are not checked here.
        mFlags.crop = kTrue;
        mFlags.x = x;
        mFlags.y = y;
        mFlags.width = width;
        mFlags.height = height;

        return this;
    }

    /// <summary>
    /// Toggles on the cropping flag and sets the cropping parameters.
    /// </summary>
    /// <param name="cropRect"> A rect specifying the crop area. Width and Height must be > 0. If either value is <= 0, then crop is disabled.</param>
    /// <returns></returns>
    public ConvertConfig SetCrop(Rect cropRect)
    {
        return SetCrop(cropRect.X, cropRect.Y, cropRect.Width, cropRect.Height);
    }

    /// <summary>
    /// Toggles off the cropping flag and clears all cropping parameters.
    /// </summary>
    /// <returns></returns>
    public ConvertConfig ResetCrop()
    {
        // All crop fields go back to 0, so the Crop property then reads as an empty rectangle at
        // the origin.
        mFlags.crop = kFalse;
        mFlags.x = 0;
        mFlags.y = 0;
        mFlags.width = 0;
        mFlags.height = 0;

        return this;
    }

    /// <summary>
    /// Toggles off the scaling flag and clears all scaling parameters.
    /// </summary>
    /// <returns></returns>
    public ConvertConfig ResetOutputScaling()
    {
        mFlags.scale = kFalse;
        mFlags.scaleFactor = 0.0;
        mFlags.destHeight = 0;
        mFlags.destWidth = 0;

        return this;
    }

    /// <summary>
    /// Toggles on the scaling flag and sets the scale factor.
    /// </summary>
    /// <param name="scaleFactor"></param>
    /// <returns></returns>
    public ConvertConfig SetOutputScale(double scaleFactor)
    {
        // Only zero and negative values are rejected. Factors of 1.0 or more are accepted and
        // stored.
        if (scaleFactor <= 0)
        {
            throw new InvalidParameterException(string.Format("Invalid {0} parameter. Must be 0.0 < {1} < 1.0. (Was {2})",
                "scaleFactor", "scaleFactor", scaleFactor));
        }

        mFlags.scale = kTrue;
        // Scale factor, width and height are mutually exclusive. Setting one clears the other two.
        mFlags.scaleFactor = (float)scaleFactor;
        mFlags.destWidth = 0;
        mFlags.destHeight = 0;

        return this;
    }


    /// <summary>
    /// Toggles on the scaling flag and sets the output width.
    /// </summary>
    /// <param name="destinationWidth"></param>
    /// <returns></returns>
    public ConvertConfig SetOutputWidth(int destinationWidth)
    {

        // The width is stored unchecked; 0 reads back as a null OutputWidth.
        mFlags.scale = kTrue;
        mFlags.scaleFactor = 0.0;
        mFlags.destWidth = destinationWidth;
        mFlags.destHeight = 0;


        return this;
    }

    /// <summary>
    /// Toggles on the scaling flag and sets the output height.
    /// </summary>
    /// <param name="destinationHeight"></param>
    /// <returns></returns>
    public ConvertConfig SetOutputHeight(int destinationHeight)
    {
        mFlags.scale = kTrue;
        mFlags.scaleFactor = 0.0;
        mFlags.destWidth = 0;
        mFlags.destHeight = destinationHeight;

        return this;
    }

    /// <summary>
    /// Set contrast as a multiplier on current value. Minimum value is 0.
    /// </summary>
    /// <param name="contrast"></param>
    /// <returns></returns>
    public ConvertConfig SetContrast(float contrast)
    {
        Contrast = contrast;
        return this;
    }

    /// <summary>
    /// Set Brightness as a multiplier on the current brightness value.  Minimum value is 0.
    /// </summary>
    /// <param name="brightness"></param>
    /// <returns></returns>
    public ConvertConfig SetBrightness(float brightness)
    {
        Brightness = brightness;
        return this;
    }

    /// <summary>
    /// Set saturation as a multiplier on current value. Minimum value is 0.
    /// </summary>
    /// <param name="saturation"></param>
    /// <returns></returns>
    public ConvertConfig SetSaturation(float saturation)
    {
        Saturation = saturation;
        return this;
    }

    /// <summary>
    /// Set the exposure multiplier, wherein a value of 1.0 is unaffected.
    /// </summary>
    /// <param name="exposure"></param>
    /// <returns></returns>
    public ConvertConfig SetExposure(float exposure)
    {
        Exposure = exposure;
        return this;
    }

	public ConvertConfig SetPolynomialTransformation(float ax,
													  float bx, 
													  float cx,
													  float ay,
													  float by,
													  float cy)
	{
		// The stage, coefficients and normalization are all set together, so a previous call
		// cannot leave a mismatched stage or mode behind.
		PolynomialTransformStage = PolynomialTransformStage.AfterDemosaic;
		PolynomialTransform = new[] { ax, bx, cx, ay, by, cy };
		PolynomialTransformNormalized = false;
		return this;
	}

	public ConvertConfig SetPolynomialTransformationNormalized(float ax,
													 float bx,
													 float cx,
													 float ay,
													 float by,
													 float cy)
	{
		PolynomialTransformStage = PolynomialTransformStage.AfterDemosaic;
		PolynomialTransform = new[] { ax, bx, cx, ay, by, cy };
		PolynomialTransformNormalized = true;
		return this;
	}

	public ConvertConfig SetPolynomialTransformationNormalized_EndPipeline(float ax,
													 float bx,
													 float cx,
													 float ay,
													 float by,
													 float cy)
	{
		PolynomialTransformStage = PolynomialTransformStage.EndPipeline;
		PolynomialTransform = new[] { ax, bx, cx, ay, by, cy };
		PolynomialTransformNormalized = true;
		return this;
	}

    /// <summary>
    /// Set the gain multiplier, wherein a value of 1.0 is unaffected.
    /// </summary>
    /// <param name="gain"></param>
    /// <returns></returns>
    public ConvertConfig SetGain(float gain)
    {
        // This is an exact comparison, so only 1.0f disables gain. A value such as 1.0000001f
        // keeps it enabled. The gain is not clamped to any range.
        mFlags.gainEnabled = Convert.ToByte(!(gain == 1.0f));
        mFlags.gain = gain;
        return this;
    }

    /// <summary>
    /// Set the black level.  These values range from 0.0 to 1.0 and correspond to the percentage that is feed into
    /// the top of the pipeline where 0.0 is unchanged by the black level process and 1.0 turns the image to black.
    /// </summary>
    /// <param name="r">red channel black level</param>
    /// <param name="g">green channel black level</param>
    /// <param name="b">blue channel black level</param>
    /// <returns></returns>
    public ConvertConfig SetBlackLevel(float r, float g, float b)
    {
        // enable flag exists inside the setter for the BlackLevel property
        BlackLevel = new Color(r, g, b);
        return this;
    }

    /// <summary>
    /// the target black level. (used for the black level control)
    /// </summary>
    /// <param name="r">red channel black level target</param>
    /// <param name="g">green channel black level target</param>
    /// <param name="b">blue channel black level target</param>
    /// <returns></returns>
    public ConvertConfig SetBlackLevelTarget(float r, float g, float b)
    {
        // enable flag exists inside the setter for the BlackLevelTarget property
        BlackLevelTarget = new Color(r, g, b);
        return this;
    }

    /// <summary>
    /// Sets the value for the midtone level.  This is used to adjust the contrast and brightness of the
    /// mid tones.
    /// </summary>
    /// <param name="r"></param>
    /// <param name="g"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public ConvertConfig SetMidtoneLevel(float r, float g, float b)
    {
        // enable flag exists inside the setter for the MidtoneLevel property
        MidtoneLevel = new Color(r, g, b);
        return this;
    }


    /// <summary>
    /// Sets the white level.  These values range from 0.0 to 1.0 and correspond to the percentage that is feed into
    /// the top of the pipeline where 0.0 sets the image to black and 1.0 is unchanged by the white level process.
    /// </summary>
    /// <param name="r"></param>
    /// <param name="g"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public ConvertConfig SetWhiteLevel(float r, float g, float b)
    {
        // enable flag exists inside the setter for the WhiteLevel property
        WhiteLevel = new Color(r, g, b);
        return this;
    }

    /// <summary>
    /// the target white level (used for the white level control).
    /// </summary>
    /// <param name="r"></param>
    /// <param name="g"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public ConvertConfig SetWhiteLevelTarget(float r, float g, float b)
    {
        // enable flag exists inside the setter for the WhiteLevelTarget property
        WhiteLevelTarget = new Color(r, g, b);
        return this;
    }


    /// <summary>
    /// Sets the sharpening parameters for the image conversion.
    /// </summary>
    /// <param name="amount"> The relative amount of sharpening to perform.  Zero does not turn sharpening off, but
    /// it will have no visible effect.</param>
    /// <param name="radius"> The radius, in pixels, for which the image will be sharpened</param>
    /// <param name="threshold"> The minimum contrast required before the image will be sharpened in order to enhance edge definition, but not blow out textures.</param>
    /// <returns></returns>
    public ConvertConfig SetSharpening(float amount, float radius, float threshold, float haloAmount = 0)
    {
        SharpeningAmount = amount;
        SharpeningRadius = radius;
        SharpeningThreshold = threshold;
        HaloSuppressionAmount = haloAmount;
        return this;
    }

    /// <summary>
    /// Sets the luminance noise reduction amount.
    /// </summary>
    /// <param name="luminanceNoiseReductionAmount"> The larger this value, the more noise reduction is applied to the luminance channel. (0.0 = off)</param>
    /// <returns></returns>
    public ConvertConfig SetLuminanceNoiseReductionAmount(float luminanceNoiseReductionAmount)
    {
        LuminanceNoiseReductionAmount = luminanceNoiseReductionAmount;
        return this;
    }

    /// <summary>
    /// Gets or sets whether noise reduction is to be applied per single pixel or in larger neighborhoods
    /// </summary>-
    /// <param name="noiseReductionSinglePixelEnabled">controls for speed on high speed renders</param>
    /// <returns></returns>
    public ConvertConfig SetNoiseReductionSinglePixelEnabled(bool noiseReductionSinglePixelEnabled)
    {
        NoiseReductionSinglePixel = noiseReductionSinglePixelEnabled;
        return this;
    }

    /// <summary>
    /// Gets or sets whether noise reduction is done with the NR CL kernel more or less efficient regarding compute resources used.  
    /// </summary>-
    /// <param name="noiseReductionPerformanceOptimized">Note: Hardware factors can win and you should keep this as FALSE.</param>
    /// <returns></returns>
    public ConvertConfig SetNoiseReductionPerformanceOptimized(bool noiseReductionPerformanceOptimized)
    {
        NoiseReductionPerformanceOptimized = noiseReductionPerformanceOptimized;
        return this;
    }

    /// <summary>
    /// Sets the color noise reduction amount.
    /// </summary>
    /// <param name="colorNoiseReductionAmount"> The larger this value, the more noise reduction is applied to the color channels. (0.0 = off)</param>
    /// <returns></returns>
    public ConvertConfig SetColorNoiseReductionAmount(float colorNoiseReductionAmount)
    {
        ColorNoiseReductionAmount = colorNoiseReductionAmount;
        return this;
    }

    /// <summary>
    /// Sets the clarity options for the conversion process.
    /// </summary>
    /// <param name="clarityMethod"> 0 = local laplacian clarity where less noisy images work best, 1 = unsharp masked which works better for low light images, (sizes are in [0.0, 2.0]</param>
    /// <param name="clarityFactor"></param>
    /// <returns></returns>
    public ConvertConfig SetClarity(int clarityMethod, float clarityFactor)
    {
        Clarity = new Clarity(clarityMethod, clarityFactor);
        return this;
    }

    /// <summary>
    /// Sets the level of shadow recovery.  A value of 0.0 turns shadow recovery off.
    /// </summary>
    /// <param name="shadowRecovery"></param>
    /// <returns></returns>
    public ConvertConfig SetShadowRecovery(float shadowRecovery)
    {
        ShadowRecovery = shadowRecovery;
        return this;
    }

    /// <summary>
    /// Sets the level of highlight recovery.  A value of 0.0 turns highlight recovery off.
    /// </summary>
    /// <param name="highlightRecovery"></param>
    /// <returns></returns>
    public ConvertConfig SetHighlightRecovery(float highlightRecovery)
    {
        HighlightRecovery = highlightRecovery;
        return this;
    }

    /// <summary>
    /// Sets the white balance gain.
    /// </summary>
    /// <param name="redGain"></param>
    /// <param name="greenGain"></param>
    /// <param name="blueGain"></param>
    /// <returns></returns>
    public ConvertConfig SetWhiteBalanceGain(float redGain, float greenGain, float blueGain)
    {
        WhiteBalanceGain = new Color(redGain, greenGain, blueGain);
        return this;
    }

    public ConvertConfig SetWhiteBalanceMode(WhiteBalanceMode mode)
    {
        WhiteBalanceMode = mode;
        return this;
    }

    /// <summary>
    /// Set white balance temperature and tint
    /// </summary>
    /// <remarks>
    /// The temperature and tint are clamped to their valid ranges and stored.
    /// </remarks>
    /// <param name="temperature">temperature of white balance</param>
    /// <param name="tint">tint of white balance from -1.0 to 1.0</param>
    /// <param name="blend">Not used.</param>
    /// <returns></returns>
    public ConvertConfig SetWhiteBalanceTemperatureTint(int temperature, float tint, float blend = 0.0f)
    {
        // Temperature and tint are clamped first, then the tint is scaled and negated. For
        // example, a temperature of 1000 becomes 2500, and a tint of 0.5 becomes -0.05. The blend
        // argument is never read.
        const int kMinTemperature = 2500;
        const int kMaxTemperature = 10000;
        const float kMinTint = -1;
        const float kMaxTint = 1;
        temperature = Math.Min(kMaxTemperature, Math.Max(kMinTemperature, temperature));
        tint = Math.Min(kMaxTint, Math.Max(kMinTint, tint));

        // the temperature and tint from the commander has 1 decimal of resolution on tint
        // and 0 resolution on temperature.
        tint /= 10;

        // The temperature and tint in the commander has larger magnitude and is reversed sign from the
        // tint that is used internally in the tone mapper.
        tint = -1.0f * tint; // AKA a multiply by -1.0 operation.

        WhiteBalanceTemperature = temperature;
        WhiteBalanceTint = tint;

        return this;
    }

    /// <summary>
    /// Sets whether geometric correction is enabled.
    /// By default geometric correction is disabled.
    /// </summary>
    public ConvertConfig SetGeometricCorrectionEnabled(bool enabled)
    {
        GeometricCorrectionEnabled = enabled;
        return this;
    }

    /// <summary>
    /// Sets the geometric correction method.
    /// By default the fast method is used.
    /// </summary>
    public ConvertConfig SetGeometricCorrectionMethod(GeometricCorrectionMethod method)
    {
        GeometricCorrectionMethod = method;
        return this;
    }

    /// <summary>
    /// Sets whether color anti aliasing is enabled.
    /// By default color anti aliasing is disabled.
    /// </summary>
    public ConvertConfig SetColorAntiAliasingEnabled(bool enabled)
    {
        ColorAntiAliasingEnabled = enabled;
        return this;
    }

    /// <summary>
    /// Sets the geometric correction.
    /// If the image was not taken with an interchangeable lens camera the default value is null.
    /// </summary>
    public ConvertConfig SetGeometricCorrection(GeometricCorrection geometricCorrection)
    {
        GeometricCorrection = geometricCorrection;
        return this;
    }

    /// <summary>
    /// Sets whether geometric correction compensation is enabled.
    /// By default geometric correction compensation is disabled.
    /// </summary>
    public ConvertConfig SetGeometricCorrectionCompensationEnabled(bool enabled)
    {
        GeometricCorrectionCompensationEnabled = enabled;
        return this;
    }

    /// <summary>
    /// Sets the geometric correction compensation pressure.
    /// </summary>
    public ConvertConfig SetGeometricCorrectionCompensationPressure(float pressure)
    {
        GeometricCompensationPressure = pressure;
        return this;
    }

    /// <summary>
    /// Sets whether a linear colorspace should be used.
    /// By default it is disabled.
    /// </summary>
    public ConvertConfig SetEnableLinearPath(bool enabled)
    {
        EnableLinearPath = enabled;
        return this;
    }

    /// <summary>
    /// Sets whether the pipeline is skipped after debayering and before color corrections.
    /// By default it is disabled.
    /// </summary>
    public ConvertConfig SetSkipAfterDebayering(bool enabled)
    {
        SkipAfterDebayering = enabled;
        return this;
    }

    /// <summary>
    /// Sets whether auto-exposure should be enabled.
    /// </summary>
    public ConvertConfig SetEnableAutoExposure(bool enabled)
    {
        EnableAutoExposure = enabled;
        return this;
    }

    /// <summary>
    /// Sets the type of linearization that should be used.
    /// By default regular linear path is used.
    /// </summary>
    public ConvertConfig SetLinearPathType(LinearPathType type)
    {
        LinearPathType = type;
        return this;
    }

    /// <summary>
    /// Sets the orientation that should be applied.
    /// </summary>
    public ConvertConfig SetOrientation(OrientationMode orientation)
    {
        Orientation = orientation;
        return this;
    }

    /// <summary>
    /// Sets whether to perform chromic aberration correction
    /// </summary>
    public ConvertConfig SetChromaticAberrationCorrectionEnabled(bool enabled)
    {
        ChromaticAberrationCorrectionEnabled = enabled;
        return this;
    }

    public ConvertConfig SetPurpleFridgingReductionAmount(float amount)
    {
        PurpleFringingSuppressionAmount = amount;
        return this;
    }

    public ConvertConfig SetDualExposureOutput(DualExposureOutput mode) {
        DualExposureOutput = mode;
        return this;
    }

    public ConvertConfig SetExposureMaskThreshold(float overExposureThreshold, float underExposureThreshold) {
        ExposureWarningThresholdOver = overExposureThreshold;
        ExposureWarningThresholdUnder = underExposureThreshold;
        return this;
    }

    public ConvertConfig SetMaskThresholdClipWarningCount(int count)
    {
        ClipWarningCount = count;
        return this;
    }

    /// <summary>
    /// Sets the red signal transformation.  This should be a monatonically increasing curve.
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public ConvertConfig SetRedCurve(Point2D[] points)
    {
        RedCurve = points;
        return this;
    }

    /// <summary>
    /// Sets the green signal transformation.  This should be a monatonically increasing curve.
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public ConvertConfig SetGreenCurve(Point2D[] points)
    {
        GreenCurve = points;
        return this;
    }

    /// <summary>
    /// Sets the blue signal transformation.  This should be a monatonically increasing curve.
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public ConvertConfig SetBlueCurve(Point2D[] points)
    {
        BlueCurve = points;
        return this;
    }

    /// <summary>
    /// Sets the luma signal transformation.  This should be a monatonically increasing curve.
    /// This is also known as the L* curve.
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public ConvertConfig SetLumaCurve(Point2D[] points)
    {
        LumaCurve = points;
        return this;
    }

    /// <summary>
    /// Sets the RGB curve.  This is a convenient way to set the R, G and B curves at the same time with one
    /// call.  You should NOT use this function and the separate ones.  But it's a convenience.
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public ConvertConfig SetRgbCurve(Point2D[] points)
    {
        RGBCurve = points;
        return this;
    }

    public string GainMaskFileName
    {
        get
        {
            string filePath = "";
            if (mFlags != null)
            {
                if (mFlags.gainMaskFileName != null)
                {
                    for (int i = 0; i < mFlags.gainMaskFileName.Length; i++)
                    {

                        // Each short is read back as one UTF-16 code unit. A null array gives an
                        // empty string.
                        char pathChar = (char)mFlags.gainMaskFileName[i];
                        filePath += pathChar.ToString();
                    }
                }
            }

            return filePath;
        }

        set
        {
            
            // A null value throws here. Each UTF-16 code unit is stored as a short, one per
            // character, with no terminator added.
            short[] filePath = new short[value.Length];
            for (int i=0; i < value.Length; i++)
            {
                filePath[i] = (short)value[i];
            }
            mFlags.gainMaskFileName = filePath; 
        }
        
    
    }

    /// <summary>
    /// Kept for existing callers; it only forwards to the property.
    /// </summary>
    [Obsolete("Use the GainMaskFileName Property setter instead")]
    public void SetGainMaskFileName(string name)
    {
        GainMaskFileName = name;
    }


    [Obsolete("Use the OffsetMaskFileName Property setter instead")]
    public void SetOffsetMaskFileName(string name)
    {
        OffsetMaskFileName = name;
    }

    [Obsolete("Use the OffsetMaskFileName Property getter instead")]
    public string GetOffsetMaskFileName()
    {
        return OffsetMaskFileName;
    }

    [Obsolete("Use the GainMaskFileName Property getter instead")]
    public string GetGainMaskFileName()
    {
        return GainMaskFileName;
    }

    public string OffsetMaskFileName
    {
        get
        {
            string filePath = "";
            if (mFlags != null)
            {
                if (mFlags.offsetMaskFileName != null)
                {
                    for (int i = 0; i < mFlags.offsetMaskFileName.Length; i++)
                    {

                        char pathChar = (char)mFlags.offsetMaskFileName[i];
                        filePath += pathChar.ToString();
                    }
                }
            }

            return filePath;
        }
        set
        {
            short[] filePath = new short[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                filePath[i] = (short) value[i];
            }
            mFlags.offsetMaskFileName = filePath;
            
        }
    }

    public string FilmCurveFileName
    {
        get
        {
            string filePath = "";
            if (mFlags != null)
            {
                if (mFlags.filmCurveFileName != null)
                {
                    for (int i = 0; i < mFlags.filmCurveFileName.Length; i++)
                    {

                        char pathChar = (char)mFlags.filmCurveFileName[i];
                        filePath += pathChar.ToString();
                    }
                }
            }

            return filePath;
        }
        set
        {
            short[] filePath = new short[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                filePath[i] = (short)value[i];
            }
            mFlags.filmCurveFileName = filePath;
        }
    }

    public string IccProfileFileName
    {
        get
        {
            string filePath = "";
            if (mFlags != null)
            {
                if (mFlags.iccProfileFileName != null)
                {
                    for (int i = 0; i < mFlags.iccProfileFileName.Length; i++)
                    {

                        char pathChar = (char)mFlags.iccProfileFileName[i];
                        filePath += pathChar.ToString();
                    }
                }
            }
            
            return filePath;
        }
        set
        {
            short[] filePath = new short[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                filePath[i] = (short)value[i];
            }
            mFlags.iccProfileFileName = filePath;
        }
    }


    /// <summary>
    /// Specifies the path and file name of a film curve file (.FilmCurve) to additionally apply during the conversion process.
    /// </summary>
    /// <param name="filename">full path of the film curve file</param>
    /// <returns></returns>
    public ConvertConfig SetFilmCurve(string filename)
    {
        FilmCurveFileName = filename;
        return this;
    }

    /// <summary>
    /// Gets the currently set path and file name of a film curve file (.FilmCurve) for additional application during conversion.
    /// </summary>
    /// <returns></returns>
    public string GetFilmCurve()
    {
        return FilmCurveFileName;
    }

    /// <summary>
    /// Specifies the path and file name of a ICC profile file (*.icc) to additionally apply during the conversion process.
    /// </summary>
    /// <param name="filename">full path of the ICC file</param>
    /// <returns></returns>
    public ConvertConfig SetIccProfile(string filename)
    {
        IccProfileFileName = filename;
        return this;
    }

    /// <summary>
    /// Gets the currently set path and file name of a ICC profile file (*.icc) for additional application during conversion.
    /// </summary>
    /// <returns></returns>
    public string GetIccProfile()
    {
        return IccProfileFileName;
    }



    /// <summary>
    /// Loads a configuration file with the specified path.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static ConvertConfig LoadFromFile(string filePath)
    {
        // The instance is built with all the defaults first. The native loader then overwrites the
        // flags, so any field the file does not set keeps its default.
        ConvertConfig ret = new ConvertConfig();
        Sdk.ThrowIfError(CFunctions.CsC_LoadConvertConfigFromFile(filePath, ret.mFlags), null);
        return ret;
    }

    /// <summary>
    /// Saves the current image converter configuration settings to a file.
    /// </summary>
    /// <param name="filePath"></param>
    public void SaveToFile(string filePath)
    {
        Sdk.ThrowIfError(CFunctions.CsC_SaveConvertConfigToFile(filePath, mFlags), null);

    }

    /// <summary>
    /// Serializes the current image converter configuration settings into a string that can be later deserialized.
    /// </summary>
    public string Serialize()
    {
        // The output must fit the fixed-size builder. Any failure status reported by the native
        // call throws before the text is read.
        StringBuilder builder = new StringBuilder(65534);
        int status= CFunctions.CsC_SerializeConvertConfig(builder, builder.Capacity+1, mFlags);

        Sdk.ThrowIfError(status, null);
        
        return builder.ToString();
    }

    /// <summary>
    /// Creates an instance of the ConvertConfig object from a serialized string.
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public static ConvertConfig Deserialize(string json)
    {
        // As with loading from a file, the defaults are applied before the native call fills the
        // flags.
        ConvertConfig ret = new ConvertConfig();
        Sdk.ThrowIfError(CFunctions.CsC_DeserializeConvertConfig(json, ret.mFlags), null);

        return ret;
    }

    /// <summary>
    /// Converts a raw buffer into a to a bitmap image.
    /// This is done synchronously and the caller is blocked during the conversion process.
    /// This is how the ConvertConfig instance is used to specify the raw to bitmap parameters.
    /// </summary>
    /// <param name="image">Raw buffer to convert.</param>
    /// <param name="allocFunction">Allocator for image buffer</param>
    /// <returns>A Bitmap object</returns>
    public IBitmapImage ApplyTo(RawImage image, Func<UInt32, byte[]> allocFunction = null)
    {
	    // The output focal length is required by Convert but not needed by this overload, so it
	    // goes into a discarded local.
	    double _ = 0.0;
        return image.Convert(this, ref _, allocFunction, false);
    }

    /// <summary>
    /// Converts a raw buffer into a to a bitmap image and reports the output focal length.
    /// This is done synchronously and the caller is blocked during the conversion process.
    /// </summary>
    /// <param name="image">Raw buffer to convert.</param>
    /// <param name="outputFocalLength">Receives the output focal length.</param>
    /// <param name="allocFunction">Allocator for image buffer</param>
    /// <returns>A Bitmap object</returns>
    public IBitmapImage ApplyTo(RawImage image, ref double outputFocalLength, Func<UInt32, byte[]> allocFunction = null)
    {
        return image.Convert(this, ref outputFocalLength, allocFunction, false);
    }

    public IBitmapImage ApplyTo(RawImage image, ref BitmapImage maskImage, ref double outputFocalLength, Func<UInt32, byte[]> allocFunction = null)
    {
        // maskImage and outputFocalLength are passed by reference and receive the outputs of the
        // conversion.
        return image.Convert(this, ref maskImage, ref outputFocalLength, allocFunction, false);
    }

    public (IBitmapImage preview, IBitmapImage mask) ApplyToRawBuffer(RawImage image, SensorBayerOutput sensorBayerOutput, ref double outputFocalLength, bool computeMask = false, Func<UInt32, byte[]> allocFunction = null)
    {
        return image.ConvertFromBuffer(sensorBayerOutput, this, ref outputFocalLength, computeMask, allocFunction, false, false);
    }

  /// <summary>
  /// A safety checker for double comparison.
  /// </summary>
  /// <param name="a"></param>
  /// <param name="b"></param>
  /// <param name="tolerance"></param>
  /// <returns></returns>
    protected static bool ApproxEquals(double a, double b, double tolerance = 1e-05)
    {
        // The tolerance is relative to a, not to b. With a of 100 the allowed difference is 0.001,
        // so 100.0005 counts as equal. With a of 0 only an exact 0 matches.
        double delta = Math.Abs(a * tolerance);

        return Math.Abs(a - b) <= delta;
    }


    public static double[] Discretize(Point2D[] points, ushort bits)
    {
        // Number of table entries is 2 to the power of bits; 8 bits give 256 entries. C# masks the
        // shift count of an int to five bits, so a bits value of 32 gives 1 entry.
        int entries = 1 << bits;
        double[] allInOutPairs = new double[points.Length * 2];
        for (int i = 0; i < points.Length; i++)
        {
            allInOutPairs[i * 2] = points[i].x;
            allInOutPairs[i * 2 + 1] = points[i].y;
        }

        // The native call fills interleaved x,y floats, two per entry.
        float[] curve = new float[2 * entries];
        int ret = CFunctions.CsC_DiscretizeCurve2(allInOutPairs, points.Length,curve, entries);
        Sdk.ThrowIfError(ret, null);
        double[] vals = new double[entries];

        // Only the output (y) values are returned. The index stands in for the input position.
        for (int i = 0; i < entries; i++)
            vals[i] = curve[2 * i + 1];

        return vals;
    }

    /// <summary>
    /// Unlike Discretize, this takes the point count directly and keeps both x and y for every
    /// point. A null points array throws before the native call.
    /// </summary>
    internal static Curve DiscretizeCurve(Point2D[] points, int numPoints)
    {
        Curve ret = new Curve(numPoints);
        double[] allInOutPairs = new double[points.Length * 2];
        for (int i = 0; i < points.Length; i++)
        {
            allInOutPairs[i * 2] = points[i].x;
            allInOutPairs[i * 2 + 1] = points[i].y;
        }

        float[] curve = new float[numPoints * 2];
        int retcode= CFunctions.CsC_DiscretizeCurve2(allInOutPairs, points.Length, curve, numPoints);
        Sdk.ThrowIfError(retcode, null);
        for (int i = 0; i < numPoints; i++)
        {
            ret._x[i] = curve[2 * i];
            ret._y[i] = curve[2 * i + 1];
        }

        return ret;
    }


    

    /// <summary>
    /// Compares the current configuration setting with the provided one.  
    /// If they aren't identical ret == false.  Otherwise ret = true.
    /// </summary>
    /// <param name="config"></param>
    /// <returns></returns>
    public bool Compare(ConvertConfig config)
    {
        bool ret = false;
        // A null config throws here. The result comes only from the native comparison of the two
        // flag structures.
        Sdk.ThrowIfError(CFunctions.CsC_CompareConvertConfig(mFlags, config.mFlags, ref ret), null);
        return ret;
    }
}


}
