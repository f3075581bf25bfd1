/*
 * Checks the two-image stitcher on raw images built from one synthetic texture, each part showing
 * a shifted column range of it, while Columns cuts overlapping crops with a known offset out of a
 * converted image. The facts cover a successful stitch and its metrics, a height mismatch,
 * brightness gains for parts of unequal exposure and the fine calibration bytes. GetLastResult is
 * read after a stitch to see the status of that call, so the stitch has to come first.
 */
using System;
using System.Linq;
using GARTARO.ImageSdk;
using Xunit;

namespace GARTARO.ImageSdk.Tests
{
    public class StitchingTests
    {
        // A scene of fine texture; each raw file shows 40 of its columns from column first.
        private static RawImage Part(int first, double brightness = 1) =>
            new RawImage(SampleRaw.Create((x, y) => (ushort)(brightness * (8000 + ((x + first) * 7919 + y * 104729) % 9973 * 2))));

        /// <summary>
        /// Copies a band width columns wide, starting at column first, out of a
        /// three-bytes-per-pixel bitmap row by row; for example first 12 and width 24 take columns
        /// 12 to 35. A negative height means the source height, a smaller one keeps only the top
        /// rows, and offsets treat each source row as packed at source.Width*3 bytes.
        /// </summary>
        private static BitmapImage Columns(BitmapImage source, int first, int width, int height = -1)
        {
            height = height < 0 ? source.Height : height;
            var part = new BitmapImage(width, height, BitmapFormat.Rgb24);
            for (int y = 0; y < height; y++)
                Array.Copy(source.Data, (y * source.Width + first) * 3, part.Data, y * width * 3, width * 3);
            return part;
        }

        [Fact]
        public void OverlappingCropsStitchBackToTheirUnion()
        {
            using (var image = Part(0))
            using (var stitching = new Stitching())
            {
                var whole = (BitmapImage)image.Convert(new ConvertConfig());
                var metrics = new StitchingMetrics();
                double focal = 0;
                // The crops cover columns 0 to 23 and 12 to 35 of the same 36-wide bitmap,
                // overlapping by 12 columns, so their union is the whole image.
                using (HugeBitmapImage result = stitching.DoStitching(image, Columns(whole, 0, 24), image, Columns(whole, 12, 24), ref metrics, ref focal))
                {
                    Assert.Equal((36, 24, BitmapFormat.Rgb24), (result.Width, result.Height, (int)result.Format));
                    // The stitched result must equal the unsplit conversion byte for byte.
                    Assert.Equal(whole.Data, result.PromoteToBitmapImage().Data);
                }
                Assert.Equal(StitcherResult.kStitcherSuccess, stitching.GetLastResult());
                // The overlap is 12 by 24 pixels, so 12*24 = 288 interest points are expected, all
                // accepted, none rejected, with zero RMS.
                Assert.Equal((12 * 24, 12 * 24, 0, 0.0), (metrics.interrestPoints, metrics.acceptedTiePoints, metrics.rejectedTiePoints, metrics.lenRms));
                Assert.Equal(80, focal);
            }
        }

        [Fact]
        public void BitmapsOfUnequalHeightFail()
        {
            using (var image = Part(0))
            using (var stitching = new Stitching())
            {
                var whole = (BitmapImage)image.Convert(new ConvertConfig());
                var metrics = new StitchingMetrics();
                double focal = 0;
                // The second crop keeps only 20 rows against 24 in the first, so the call throws
                // and the stitcher records an invalid-parameter result.
                var ex = Assert.Throws<SdkException>(() => stitching.DoStitching(image, Columns(whole, 0, 24), image, Columns(whole, 12, 24, 20), ref metrics, ref focal));
                Assert.Equal(4, ex.Code);
                Assert.Equal(StitcherResult.kStitcherInvalidParameter, stitching.GetLastResult());
            }
        }

        [Fact]
        public void GainsMoveABrighterAndADarkerImageTowardTheirMean()
        {
            using (var left = Part(0, 1.3))
            using (var right = Part(20))
            using (var stitching = new Stitching())
            {
                // The 1.3 brightness factor makes the left part's overlap luma higher than the
                // right's.
                Assert.True(stitching.CalculateAverageLumaForOverlap(left) > stitching.CalculateAverageLumaForOverlap(right));
                double leftGain = 0, rightGain = 0;
                // The gains must pull the two toward each other: the brighter left side gets a
                // gain below one, the darker right side one above.
                Assert.True(stitching.CalculateGainForPas280Overlap(left, right, ref leftGain, ref rightGain));
                Assert.InRange(leftGain, 0.8, 0.99);
                Assert.InRange(rightGain, 1.01, 1.2);

                var config = new ConvertConfig();
                BitmapImage l = (BitmapImage)left.Convert(config), r = (BitmapImage)right.Convert(config);
                var metrics = new StitchingMetrics();
                double focal = 0;
                // With the brightness left unequal the plain overload throws with
                // not-enough-tie-points; the overloads taking a ConvertConfig for each side then
                // succeed.
                Assert.Throws<SdkException>(() => stitching.DoStitching(left, l, right, r, ref metrics, ref focal));
                Assert.Equal(StitcherResult.kStitcherNotEnoughTiePoints, stitching.GetLastResult());
                // The right part starts 20 columns later, so with 36-wide sides the union is 20 +
                // 36 = 56 columns wide.
                using (var compensated = stitching.DoStitching(left, l, config, right, r, config, ref metrics, ref focal))
                    Assert.Equal(56, compensated.Width);
                using (var pasPana = stitching.DoPasPanaStitching(left, l, config, right, r, config, true, ref metrics, ref focal))
                    Assert.Equal(56, pasPana.Width);
                // Only the latest call shows, so the earlier failure no longer does.
                Assert.Equal(StitcherResult.kStitcherSuccess, stitching.GetLastResult());
            }
        }

        [Fact]
        public void FineCalibrationSetComesBackEqual()
        {
            using (var stitching = new Stitching())
            {
                // A new stitcher has no fine calibration; bytes that are set come back unchanged,
                // zero and 255 included, and null is rejected with an SdkException.
                Assert.Empty(stitching.GetFineCalibration());
                stitching.SetFineCalibration(new byte[] { 9, 8, 7, 0, 255 });
                Assert.Equal(new byte[] { 9, 8, 7, 0, 255 }, stitching.GetFineCalibration());
                Assert.Equal(4, Assert.Throws<SdkException>(() => stitching.SetFineCalibration(null)).Code);
            }
        }
    }
}
