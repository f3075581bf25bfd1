/*
 * Drives decoding and conversion of SampleRaw files end to end: black leveling choices, output
 * canvas and format, crop, rotation and scaling, and equal output from managed memory, native
 * memory and a single thread. It also covers the overexposure mask, histograms, conversion from an
 * edited decoded buffer, gain and offset masks from files, white-balance picking, sharpness
 * scores, round corners and the exposure level from Exif. The sample sensor is 40 x 28 with a
 * 2-pixel margin, so output is 36 x 24 unless cropped or scaled, and each pixel function puts its
 * features at known sensor coordinates.
 */
using System;
using System.IO;
using System.Linq;
using GARTARO.ImageSdk;
using Xunit;

namespace GARTARO.ImageSdk.Tests
{
    public class ConvertTests
    {
        /// <summary>
        /// Equals the black level the sample writes into its sensor IFD; expected values subtract
        /// it.
        /// </summary>
        private const int Black = 64;

        /// <summary>
        /// A null pixel function gives the sample's gradient.
        /// </summary>
        private static RawImage Open(Func<int, int, ushort> pixel = null) => new RawImage(SampleRaw.Create(pixel));

        private static ushort[] Words(byte[] data) => Enumerable.Range(0, data.Length / 2).Select(i => BitConverter.ToUInt16(data, 2 * i)).ToArray();

        [Fact]
        public void DecodeGivesTheSensorValuesWithTheBlackLevelingAsked()
        {
            using (var image = Open())
            {
                SensorBayerOutput subtracted = image.Decode(DecodeConfig.Defaults());
                // The buffer keeps the whole sensor; the active area is the sensor less the
                // 2-pixel margin on each side.
                Assert.Equal((40, 28), (subtracted.FullWidth, subtracted.FullHeight));
                Assert.Equal((2, 2, 36, 24), (subtracted.ActiveArea.X, subtracted.ActiveArea.Y, subtracted.ActiveArea.Width, subtracted.ActiveArea.Height));
                // Word 3 * 40 + 5 is sensor pixel (5, 3), indexed over the full 40-pixel width,
                // not over the active area.
                Assert.Equal(SampleRaw.Gradient(5, 3) - Black, Words(subtracted.Data)[3 * 40 + 5]);
                SensorBayerOutput kept = new DecodeConfig().BlackLeveling(BlackClamp.On, DigitalOffset.Keep).ApplyTo(image);
                Assert.Equal(SampleRaw.Gradient(5, 3), Words(kept.Data)[3 * 40 + 5]);
            }
            using (var dark = Open((x, y) => 10))
            {
                // At 10 the sample is below black (64): subtraction clamps every value to 0, the
                // clamp with the offset kept raises them to 64, and no clamp leaves the raw 10.
                Assert.All(Words(dark.Decode(DecodeConfig.Defaults()).Data), v => Assert.Equal(0, v));
                Assert.All(Words(new DecodeConfig().BlackLeveling(BlackClamp.On, DigitalOffset.Keep).ApplyTo(dark).Data), v => Assert.Equal(Black, v));
                Assert.All(Words(new DecodeConfig().BlackLeveling(BlackClamp.Off, DigitalOffset.Keep).ApplyTo(dark).Data), v => Assert.Equal(10, v));
                // Turning the clamp off while subtracting is rejected.
                Assert.ThrowsAny<Exception>(() => new DecodeConfig().BlackLeveling(BlackClamp.Off, DigitalOffset.Subtract));
            }
        }

        [Fact]
        public void ConvertGivesTheCanvasTheFormatAndPixelsThatFollowTheSample()
        {
            var config = new ConvertConfig().SetOutputFormat(BitmapFormat.Rgb48);
            using (var dim = Open((x, y) => 8000))
            using (var bright = Open((x, y) => 30000))
            {
                var output = (BitmapImage)dim.Convert(config);
                Assert.Equal(dim.GetCanvasDimensions(config), (output.Width, output.Height));
                Assert.Equal((36, 24), (output.Width, output.Height));
                Assert.Equal(BitmapFormat.Rgb48, (int)output.Format);
                // Rgb48 is three 16-bit samples, 6 bytes per pixel: 36 * 24 * 6 = 5184 bytes.
                Assert.Equal(36 * 24 * 6, output.Data.Length);
                ushort dimValue = Words(output.Data)[0];
                ushort brightValue = Words(((BitmapImage)config.ApplyTo(bright)).Data)[0];
                Assert.InRange(dimValue, 1000, 60000);
                // Brighter raw input must give a larger first output word.
                Assert.True(brightValue > dimValue);
                double focal = 0;
                // The ref overload reports the focal length, 80 from the sample's Exif.
                config.ApplyTo(dim, ref focal);
                Assert.Equal(80, focal);
            }
        }

        [Fact]
        public void CropAndOrientationChangeTheCanvasAndTheOutputAlike()
        {
            using (var image = Open())
            {
                // The crop rectangle is 10 x 6, and the canvas and the output keep that size after
                // the 90-degree turn.
                var config = new ConvertConfig().SetCrop(4, 2, 10, 6);
                config.Orientation = OrientationMode.rotate90degrees;
                var output = (BitmapImage)image.Convert(config);
                Assert.Equal((10, 6), image.GetCanvasDimensions(config));
                Assert.Equal((10, 6), (output.Width, output.Height));
                config.ResetCrop();
                config.SetOutputScale(0.5);
                // Without the crop the turned canvas is 24 x 36, and half scale gives 12 x 18.
                Assert.Equal((12, 18), image.GetCanvasDimensions(config));
                Assert.Equal(12, image.Convert(config).Width);
                // Turned clockwise, the sample's darker top-left corner (lower x and y) comes to the top right.
                config.ResetOutputScaling();
                var turned = (BitmapImage)image.Convert(config);
                // The default output has 3 bytes per pixel and the turned width is 24, so 3 * 23 +
                // 1 is the green byte of the last top-row pixel and 1 that of the first.
                Assert.True(turned.Data[3 * 23 + 1] < turned.Data[1]);
            }
        }

        [Fact]
        public void NativeMemoryAndSingleThreadedConversionsEqualTheManagedOne()
        {
            using (var image = Open())
            {
                var config = new ConvertConfig().SetOutputScale(0.7);
                var managed = (BitmapImage)image.Convert(config);
                // One pool thread must give the same bytes; the count is set back to 0 before the
                // next conversion.
                Sdk.SetThreadPoolThreadCount(1);
                Assert.Equal(managed.Data, ((BitmapImage)image.Convert(config)).Data);
                Sdk.SetThreadPoolThreadCount(0);
                // Native memory returns a disposable HugeBitmapImage, which the using block
                // releases.
                using (var native = (HugeBitmapImage)image.Convert(config, useNativeMemory: true))
                {
                    Assert.Equal(managed.Data, native.Data.ToArray());
                    Assert.Equal(managed.Data, native.PromoteToBitmapImage().Data);
                    // Seek from the end returns the new position, two bytes short of the length.
                    Assert.Equal(native.Data.Length - 2, native.Data.Seek(-2, SeekOrigin.End));
                    var tail = new byte[4];
                    // A 4-byte read there returns only the 2 bytes left, and they match the
                    // managed buffer's last two.
                    Assert.Equal(2, native.Data.Read(tail, 0, 4));
                    Assert.Equal(managed.Data.Skip(managed.Data.Length - 2), tail.Take(2));
                    // At the end a read returns 0.
                    Assert.Equal(0, native.Data.Read(tail, 0, 4));
                }
                BitmapImage mask = null;
                double focal = 0;
                // Asking for the warning mask together with native memory throws
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => image.Convert(config, ref mask, ref focal, useNativeMemory: true));
            }
        }

        [Fact]
        public void MaskMarksOverexposedPixels()
        {
            // Sensor columns below 20 are near full scale; the rest are dark.
            using (var image = Open((x, y) => (ushort)(x < 20 ? 60000 : 1000)))
            {
                var config = new ConvertConfig();
                config.ExposureWarningMaskEnabled = true;
                config.ExposureWarningThresholdOver = 0.9f;
                BitmapImage mask = null;
                double focal = 0;
                image.Convert(config, ref mask, ref focal);
                Assert.Equal(BitmapFormat.Grey8, (int)mask.Format);
                // The mask has one byte per pixel: pixel 0 lies in the bright half and is marked
                // 255, while pixel 35, the last of the top row at sensor x 37, is 0.
                Assert.Equal(255, mask.Data[0]);
                Assert.Equal(0, mask.Data[35]);
            }
        }

        [Fact]
        public void HistogramRequestedBeforeConversionIsThereUntilRemoved()
        {
            using (var image = Open())
            {
                // The first request for a stage returns true; a second request for the same stage
                // returns false, even with another bin count.
                Assert.True(image.RequestHistogram(HistogramStage.beforeGamma, 64));
                Assert.False(image.RequestHistogram(HistogramStage.beforeGamma, 32));
                // Nothing is there before a conversion fills it.
                Assert.False(image.GetHistogramStage(out Histogram none, HistogramStage.beforeGamma));
                image.Convert(new ConvertConfig());
                Assert.True(image.GetHistogramStage(out Histogram hist, HistogramStage.beforeGamma));
                Assert.Equal((64, 4, HistogramType.RGB_L), (hist.BinSize, hist.NumChannel, hist.Type));
                // The first 64 values are the first channel and sum to the 36 * 24 = 864 output
                // pixels.
                Assert.Equal(36 * 24, hist.Data.Take(64).Sum());
                Assert.True(image.GetHistogramStage(out Histogram cumulative, HistogramStage.beforeGamma, true));
                // In the cumulative form the last bin of that channel holds the full count.
                Assert.Equal(36 * 24, cumulative.Data[63]);
                Assert.True(image.RemoveHistogram(HistogramStage.beforeGamma));
                // After removal the stage is gone again.
                Assert.False(image.GetHistogramStage(out hist, HistogramStage.beforeGamma));
            }
        }

        [Fact]
        public void ConvertFromBufferShowsEditsToTheBuffer()
        {
            using (var image = Open((x, y) => 20000))
            {
                SensorBayerOutput buffer = image.Decode(DecodeConfig.Defaults());
                var config = new ConvertConfig().SetOutputFormat(BitmapFormat.Grey8);
                double focal = 0;
                // Item1 of the returned tuple is the preview bitmap, the same value
                // ApplyToRawBuffer exposes as preview.
                var before = (BitmapImage)image.ConvertFromBuffer(buffer, config, ref focal).Item1;
                // Clears 40 * 2 * 8 bytes, the first 8 full sensor rows of 16-bit words.
                Array.Clear(buffer.Data, 0, 40 * 2 * 8);
                var after = (BitmapImage)config.ApplyToRawBuffer(image, buffer, ref focal).preview;
                // The conversion reads the edited buffer, so the top-left output pixel is now 0.
                Assert.Equal(0, after.Data[0]);
                // Output row 10 (index 36 * 10 in Grey8) lies at sensor row 12, below the cleared
                // rows, and is unchanged.
                Assert.Equal(before.Data[36 * 10], after.Data[36 * 10]);
                Assert.True(before.Data[0] > 0);
            }
        }

        /// <summary>
        /// Peaks at 20000 at sensor (20, 14) and falls 20 per squared pixel of distance: the corner
        /// (0, 0) gets 20000 - 20 * (400 + 196) = 8080.
        /// </summary>
        private static readonly Func<int, int, ushort> Vignetted = (x, y) => (ushort)(20000 - 20 * ((x - 20) * (x - 20) + (y - 14) * (y - 14)));

        [Fact]
        public void MaskFilesNamedInTheConfigApplyAsAttachedMasks()
        {
            string maskPath = Path.GetTempFileName();
            using (var image = Open(Vignetted))
            {
                new GainMaskGenerator().ComputeGainMask(image, maskPath);
                var config = new ConvertConfig().SetOutputFormat(BitmapFormat.Rgb48);
                byte[] plain = ((BitmapImage)image.Convert(config)).Data;
                // Naming the mask file in the config is enough to change the output.
                config.GainMaskFileName = maskPath;
                byte[] named = ((BitmapImage)image.Convert(config)).Data;
                Assert.NotEqual(plain, named);
                // An empty name with the mask attached to the image gives the same bytes as the
                // named file.
                config.GainMaskFileName = "";
                image.SetGainMask(new Masking(maskPath));
                Assert.Equal(named, ((BitmapImage)image.Convert(config)).Data);
                // A missing offset mask file makes the conversion throw.
                config.OffsetMaskFileName = maskPath + ".missing";
                Assert.ThrowsAny<SdkException>(() => image.Convert(config));
            }
            File.Delete(maskPath);
        }

        [Fact]
        public void MaskedConvertEqualsTheMaskedBlackSubtractedBufferConvertedFromBuffer()
        {
            string maskPath = Path.GetTempFileName();
            using (var image = Open(Vignetted))
            {
                new GainMaskGenerator().ComputeGainMask(image, maskPath);
                image.SetGainMask(new Masking(maskPath));
                var config = new ConvertConfig().SetOutputFormat(BitmapFormat.Rgb48);
                double focal = 0;
                // Decode with defaults applies black subtraction and the attached gain mask, so
                // converting that buffer must match Convert byte for byte.
                var fromBuffer = (BitmapImage)image.ConvertFromBuffer(image.Decode(DecodeConfig.Defaults()), config, ref focal).Item1;
                Assert.Equal(fromBuffer.Data, ((BitmapImage)image.Convert(config)).Data);
            }
            File.Delete(maskPath);
        }

        [Fact]
        public void WhiteBalancePickOnAColouredAreaGivesUnequalGains()
        {
            // Red sites (both coordinates even) are 30000; all other sites are 10000.
            using (var image = Open((x, y) => (ushort)(((y & 1) + (x & 1)) == 0 ? 30000 : 10000)))
            {
                Color gains = image.PickWhiteBalanceGain(new ConvertConfig(), new Point2D(10, 10), 3);
                // The red gain brings red down to green after black subtraction, (10000 - 64) /
                // (30000 - 64); green is the reference at 1.
                Assert.Equal((10000f - Black) / (30000f - Black), gains.Red, 4);
                Assert.Equal(1f, gains.Green);
                Assert.Equal(1f, gains.Blue, 3);
                var ex = Assert.Throws<SdkException>(() => image.PickWhiteBalanceGain(new ConvertConfig(), new Point2D(-100, -100), 3));
                Assert.Equal(4, ex.Code);
            }
        }

        [Fact]
        public void SharpnessScoresFromZeroForAFlatRegionTowardsHundredAndMapsTilesBlackToRed()
        {
            // Left of x 20 is a checkerboard of 2 x 2 blocks alternating 40000 and 2000; the right
            // side is a flat 20000.
            using (var image = Open((x, y) => (ushort)(x < 20 ? ((x / 2 + y / 2) % 2 == 0 ? 40000 : 2000) : 20000)))
            {
                var parameters = new SharpnessMetricParams { outputSharpnessHeatMap = true };
                var sharp = image.ComputeSharpnessOnRegion(new Rect { X = 0, Y = 0, Width = 16, Height = 16 }, parameters);
                var flat = image.ComputeSharpnessOnRegion(new Rect { X = 20, Y = 0, Width = 16, Height = 16 }, parameters);
                // The checkerboard region scores between 80 and 100, and the flat one exactly 0
                // for both the global and the median score.
                Assert.InRange(sharp.globalSharpness, 80, 100);
                Assert.InRange(sharp.medianSharpness, 80, 100);
                Assert.Equal((0f, 0f), (flat.globalSharpness, flat.medianSharpness));
                var both = image.ComputeSharpnessOnRegion(new Rect { X = 0, Y = 0, Width = 32, Height = 8 }, parameters).sharpnessHeatMap;
                // A 32 x 8 region gives a 4 x 1 heat map, one RGB pixel per 8 x 8 tile.
                Assert.Equal((4, 1, BitmapFormat.Rgb24), (both.Width, both.Height, (int)both.Format));
                Assert.Equal(new byte[] { 0, 0, 0 }, both.Data.Take(3));
                // Bytes 9 to 11 are the fourth tile, over the flat side, which is pure red; the
                // first tile, over the checkerboard, is black.
                Assert.Equal(new byte[] { 255, 0, 0 }, both.Data.Skip(9));
            }
        }

        [Fact]
        public void RoundCornersBlackenTheCornersAndExposureLevelFollowsExif()
        {
            using (var image = Open((x, y) => 30000))
            {
                // A 6-pixel radius blackens the corners, while the centre pixel (18, 12) at byte 3
                // * (36 * 12 + 18) keeps its value.
                image.SetRoundCornerRadius(6);
                var output = (BitmapImage)image.Convert(new ConvertConfig());
                Assert.Equal(0, output.Data[0]);
                Assert.NotEqual(0, output.Data[3 * (36 * 12 + 18)]);
                Assert.Throws<SdkException>(() => image.SetRoundCornerRadius(-1));
                // f/5.6 at 1/250 s and ISO 100: log2(5.6^2 * 250).
                Assert.Equal(Math.Log2(5.6 * 5.6 * 250), image.GetExposureLevelAsInFirmware(true), 6);
                // Without the log the result is the reciprocal of the same product.
                Assert.Equal(1 / (5.6 * 5.6 * 250), image.GetExposureLevelAsInFirmware(false), 9);
            }
        }
    }
}
