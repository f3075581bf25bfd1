/*
 * Exercises ConvertConfig persistence and value handling. A config with an exposure, a three-point
 * red curve and non-ASCII mask and profile names must come back unchanged through text
 * serialization and through a file. Clones compare equal until one field changes, setters clamp to
 * the published ranges, curves discretize by linear interpolation, and malformed text throws
 * SdkException.
 */
using System;
using System.IO;
using System.Linq;
using GARTARO.ImageSdk;
using Xunit;

namespace GARTARO.ImageSdk.Tests
{
    public class ConvertConfigTests
    {
        /// <summary>
        /// Builds the reference config; the non-ASCII characters check that file names keep their
        /// text through serialization.
        /// </summary>
        private static ConvertConfig Edited()
        {
            var config = new ConvertConfig();
            config.Exposure = 1.25f;
            config.RedCurve = new[] { new Point2D(0, 0.1), new Point2D(0.5, 0.7), new Point2D(1, 1) };
            config.GainMaskFileName = "/masks/gain-ü.mask";
            config.IccProfileFileName = "\u8000.icc";
            return config;
        }

        private static void AssertEdited(ConvertConfig config)
        {
            Assert.Equal(1.25f, config.Exposure);
            // Flattens the points to x, y pairs so the whole curve compares in one assertion.
            Assert.Equal(new[] { 0, 0.1, 0.5, 0.7, 1, 1 }, config.RedCurve.SelectMany(p => new[] { p.x, p.y }));
            Assert.Equal("/masks/gain-ü.mask", config.GainMaskFileName);
            Assert.Equal("\u8000.icc", config.IccProfileFileName);
            // Comparing against a freshly built config checks that no other setting drifted.
            Assert.True(config.Compare(Edited()));
        }

        [Fact]
        public void SettingsSurviveSerializeAndDeserialize()
        {
            AssertEdited(ConvertConfig.Deserialize(Edited().Serialize()));
        }

        [Fact]
        public void SettingsSurviveSaveAndLoad()
        {
            string file = Path.GetTempFileName();
            Edited().SaveToFile(file);
            AssertEdited(ConvertConfig.LoadFromFile(file));
            File.Delete(file);
            // Loading a deleted file throws SdkException rather than an IO exception.
            Assert.Throws<SdkException>(() => ConvertConfig.LoadFromFile(file));
        }

        [Fact]
        public void CloneComparesEqualUntilASettingChanges()
        {
            var config = Edited();
            var clone = config.Clone();
            Assert.True(clone.Compare(config));
            clone.OffsetMaskFileName = "other";
            // Changing one file name is enough for Compare to report a difference.
            Assert.False(clone.Compare(config));
        }

        [Fact]
        public void ValuesAreClampedToTheirRanges()
        {
            var config = new ConvertConfig();
            config.Exposure = 1000;
            // 1000 is above the range, so the getter returns the range's maximum.
            Assert.Equal(ConvertConfig.ExposureRange.MaxValue, config.Exposure);
            config.RedCurve = new[] { new Point2D(-5, 7) };
            // Each coordinate of (-5, 7) is clamped on its own: x to the minimum, y to the
            // maximum.
            Assert.Equal(ConvertConfig.CurveInOutRange.MinValue, config.RedCurve[0].x);
            Assert.Equal(ConvertConfig.CurveInOutRange.MaxValue, config.RedCurve[0].y);
            Assert.True(ConvertConfig.GeometricCorrectionFocalLengthRange.MaxValue > ConvertConfig.GeometricCorrectionFocalLengthRange.MinValue);
        }

        [Fact]
        public void DiscretizedCurveFollowsItsPoints()
        {
            var points = new[] { new Point2D(0, 0), new Point2D(0.5, 0.8), new Point2D(1, 1) };
            var config = new ConvertConfig();
            config.LumaCurve = points;
            Curve curve = config.GetDiscretizedLumaCurve(5);
            // Five samples space x evenly over 0 to 1, in steps of 0.25.
            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1 }, curve.X());
            // y interpolates linearly between the points: 0.25 is halfway from 0 to 0.8, giving
            // 0.4, and 0.75 is halfway from 0.8 to 1, giving 0.9. Rounding to five places absorbs
            // float error.
            Assert.Equal(new[] { 0, 0.4, 0.8, 0.9, 1 }, curve.Y().Select(y => System.Math.Round(y, 5)));
            Assert.Equal(new[] { 0.0, 1.0 }, ConvertConfig.Discretize(points, 1));
        }

        [Fact]
        public void MalformedTextIsRejectedWithAMessage()
        {
            // The text opens with a header and version line; the unparsable value must appear in
            // the message.
            var ex = Assert.Throws<SdkException>(() => ConvertConfig.Deserialize("ConvertConfig 1\nexposure=bright\n"));
            Assert.Contains("bright", ex.Message);
            // Text without that header is rejected too.
            Assert.Throws<SdkException>(() => ConvertConfig.Deserialize("{}"));
            // The arrays of the configs that failed to fill have one owner each: collecting them
            // frees each block once (a double free aborts the test run).
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
