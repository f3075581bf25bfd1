/*
 * Checks the pixel containers and mask tools against small hand-built inputs: format codes and
 * their component lists, indexer writes on the float, 16-bit and 8-bit mutable bitmaps, the
 * block-averaging downsample, per-colour gain and offset on a decoded Bayer buffer, the coarse
 * gain-offset output, and gain masks computed from a sample raw and read back from file. The
 * raw-based tests build a 40 x 28 RGGB sample through SampleRaw and decode it with no black
 * subtraction where exact values matter. They index the 16-bit words row-major, so word y * 40 + x
 * is sensor pixel (x, y).
 */
using System;
using System.IO;
using System.Linq;
using GARTARO.ImageSdk;
using GARTARO.ImageSdk.GeneratedC;
using Xunit;

namespace GARTARO.ImageSdk.Tests
{
    public class BitmapAndMaskTests
    {
        /// <summary>
        /// Reads a byte buffer as consecutive 16-bit words in the host byte order; an odd trailing
        /// byte is dropped.
        /// </summary>
        private static ushort[] Words(byte[] data) => Enumerable.Range(0, data.Length / 2).Select(i => BitConverter.ToUInt16(data, 2 * i)).ToArray();

        [Theory]
        [InlineData(BitmapFormat.Rgb24, BitDepth.U8, new[] { PixelComponent.Red, PixelComponent.Green, PixelComponent.Blue })]
        [InlineData(BitmapFormat.Bgr24, BitDepth.U8, new[] { PixelComponent.Blue, PixelComponent.Green, PixelComponent.Red })]
        [InlineData(BitmapFormat.Argb64, BitDepth.U16, new[] { PixelComponent.Alpha, PixelComponent.Red, PixelComponent.Green, PixelComponent.Blue })]
        [InlineData(BitmapFormat.Grey16, BitDepth.U16, new[] { PixelComponent.Grey })]
        [InlineData(BitmapFormat.Bayer16, BitDepth.U16, new[] { PixelComponent.Bayer })]
        [InlineData(BitmapFormat.Float32, BitDepth.Float32, new[] { PixelComponent.Red, PixelComponent.Green, PixelComponent.Blue })]
        public void EachTypeCodeGivesItsComponentsAndBitDepth(int code, BitDepth depth, PixelComponent[] components)
        {
            // Converts the int code into BitmapFormat implicitly; the cast back below must give
            // the same code.
            BitmapFormat format = code;
            Assert.Equal(depth, format.BitDepth);
            Assert.Equal(components, format.PixelComponent);
            Assert.Equal(code, (int)format);
            // Picks 8, 16 or 32 by halving the depth's enum value and compares it with the bits
            // per sample.
            Assert.Equal(new[] { 8, 16, 32 }[(int)depth / 2], format.GetBitsPerSample());
            // The test expects Equals with the plain int code to be false even though the cast
            // gives the same number.
            Assert.False(format.Equals(code));
        }

        [Fact]
        public void MutableBitmapsReadBackWhatTheirIndexersWrote()
        {
            var floats = new MutableBitmapImageFloat(4, 3, 3);
            floats[1, 2, 2] = 0.75f;
            floats[3, 0] = 2f;
            // Samples are interleaved row-major: (x 1, y 2, sample 2) on a 4-wide, 3-sample bitmap
            // sits at (2 * 4 + 1) * 3 + 2 = 29.
            Assert.Equal(0.75f, floats.GetMutableData()[(2 * 4 + 1) * 3 + 2]);
            // The two-index write at (3, 0) reads back as sample 0 of that pixel.
            Assert.Equal((2f, 32, 3), (floats[3, 0, 0], floats.BitsPerSample, floats.SamplesPerPixel));
            var words = new MutableBitmapImageU16(2, 2, new[] { PixelComponent.Grey });
            words[1, 1] = 65535;
            // Pixel (1, 1) of a 2 x 2 single-sample bitmap is word 1 * 2 + 1 = 3; the other words
            // stay zero.
            Assert.Equal(new ushort[] { 0, 0, 0, 65535 }, words.GetMutableData());
            Assert.Equal(16, words.BitsPerSample);
            var bytes = new MutableBitmapImageU8(5, 1);
            bytes[4, 0] = 9;
            // With no sample count given, pixel 4 of the 5 x 1 byte bitmap sits at index 4, one
            // byte per pixel.
            Assert.Equal(9, bytes.GetMutableData()[4]);
        }

        [Fact]
        public void DownsampleKeepsTheAspectAndAverages()
        {
            var bitmap = new BitmapImage(8, 4, BitmapFormat.Grey8);
            // The left half (x < 4) is 10; the right half is 30 + 2 * row, so rows 0 to 3 hold 30,
            // 32, 34 and 36.
            for (int i = 0; i < bitmap.Data.Length; i++) bitmap.Data[i] = (byte)(i % 8 < 4 ? 10 : 30 + 2 * (i / 8));
            BitmapImage small = new HelperFunctions().SimpleDownSample(bitmap, 2);
            Assert.Equal((2, 1, BitmapFormat.Grey8), (small.Width, small.Height, (int)small.Format));
            // The 2 x 1 result averages 4 x 4 blocks: the left block is all 10, the right one
            // gives (30 + 32 + 34 + 36) / 4 = 33.
            Assert.Equal(new byte[] { 10, 33 }, small.Data);
            // 16384 x 8193 Grey16 is past int range in bits, not in bytes.
            Assert.Equal(16384L * 8193 * 2, new BitmapImage(16384, 8193, BitmapFormat.Grey16).Data.LongLength);
        }

        [Fact]
        public void GainOffsetAndTransformChangeTheBayerValuesAsSet()
        {
            using (var image = new RawImage(SampleRaw.Create((x, y) => 1000)))
            {
                // Black clamp off and the digital offset kept leave every decoded value at the raw
                // 1000, so the products below are exact.
                SensorBayerOutput bayer = image.Decode(new DecodeConfig().BlackLeveling(BlackClamp.Off, DigitalOffset.Keep));
                var gain = new MutableBitmapImageFloat(2, 2, 3);
                var offset = new MutableBitmapImageFloat(2, 2, 3);
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 2; x++)
                    {
                        // Gain planes are 2 x 2 grids with one sample per colour: red 2, green 1,
                        // blue 0.5. Only green gets an offset, of 7.
                        gain[x, y, 0] = 2; gain[x, y, 1] = 1; gain[x, y, 2] = 0.5f;
                        offset[x, y, 1] = 7;
                    }
                bayer.GainAndOffset(gain, offset);
                // Word 0 is the red site (0, 0), giving 1000 * 2; word 1 is the green site (1, 0),
                // giving 1000 + 7.
                Assert.Equal(new ushort[] { 2000, 1007 }, Words(bayer.Data).Take(2));
                // Word 41 is (1, 1), a blue site: 1000 * 0.5.
                Assert.Equal(500, Words(bayer.Data)[40 + 1]);
                byte[] before = (byte[])bayer.Data.Clone();
                // Both calls pass identity arguments, so the buffer must come back byte for byte.
                bayer.Transform(0, 0, 1, 0);
                bayer.Transform(0, 0, 1, 0, 0, 1);
                Assert.Equal(before, bayer.Data);
                bayer.Transform(0, 1, 1, 0);
                // After this transform (0, 0) keeps its 2000, while the green site (39, 0) is
                // expected to hold twice 1007.
                Assert.Equal(2000, Words(bayer.Data)[0]);
                Assert.Equal(2 * 1007, Words(bayer.Data)[39]);
                bayer.Transform(0, 0, 1, 1, 0, 0);
                Assert.Equal(0, Words(bayer.Data)[0]);
                // Index 27 * 40 + 39 is the last sensor pixel (39, 27), a blue site that held 500.
                Assert.Equal(500 * 2, Words(bayer.Data)[27 * 40 + 39]);
            }
        }

        [Fact]
        public void GainAndOffsetBayerOutputAppliesItsPlanes()
        {
            using (var image = new RawImage(SampleRaw.Create((x, y) => 1000)))
            {
                SensorBayerOutput bayer = image.Decode(new DecodeConfig().BlackLeveling(BlackClamp.Off, DigitalOffset.Keep));
                // A coarse output sized for the 40 x 28 sensor; its planes are small grids spread
                // over that area.
                var output = new GainAndOffsetBayerOutput(GainAndOffsetBayerOutputType.Coarse, 40, 28);
                Assert.Equal(GainAndOffsetBayerOutputType.Coarse, output.GetType());
                // One-sample planes: a 2 x 1 gain of 1 on the left and 3 on the right, set for all
                // three colours, and a 1 x 1 offset of 5 set only for blue.
                var gain = new MutableBitmapImageFloat(2, 1);
                gain[0, 0] = 1; gain[1, 0] = 3;
                var offset = new MutableBitmapImageFloat(1, 1);
                offset[0, 0] = 5;
                output.SetGainRGB(gain);
                output.SetOffsetBlue(offset);
                output.Apply(bayer);
                ushort[] values = Words(bayer.Data);
                // (0, 0) is red in the left cell with gain 1; (38, 0) is red in the right cell,
                // giving 3 * 1000.
                Assert.Equal((1000, 3000), (values[0], values[38]));
                // (39, 1) is blue in the right cell: 3 * 1000 + 5.
                Assert.Equal(3005, values[40 + 39]);
                // The same 2 x 1 plane on a full-size output is expected to throw.
                Assert.Throws<SdkException>(() => new GainAndOffsetBayerOutput(GainAndOffsetBayerOutputType.FullSize, 40, 28).SetGainRed(gain));
            }
        }

        [Fact]
        public void GainMaskFromAnUnevenSampleEvensTheDecodedResult()
        {
            // The raw value rises 500 per column from 4000, and green sites, where exactly one of
            // x and y is odd, get 3000 more.
            Func<int, int, ushort> uneven = (x, y) => (ushort)(4000 + 500 * x + (((y & 1) + (x & 1)) == 1 ? 3000 : 0));
            string maskPath = Path.GetTempFileName();
            using (var image = new RawImage(SampleRaw.Create(uneven)))
            {
                var generator = new GainMaskGenerator();
                generator.SetMaskingType(MaskingType.Separate_RGB);
                generator.SetEnableDustFix(true);
                Assert.Equal((MaskingType.Separate_RGB, true, 1f), (generator.GetMaskingType(), generator.GetEnableDustFix(), generator.GetScaleFactor()));
                // Writes the mask to the temp file without attaching it, so the first decode below
                // is unmasked.
                generator.ComputeGainMask(image, maskPath);
                ushort[] before = Words(image.Decode(DecodeConfig.Defaults()).Data);
                image.SetGainMask(new Masking(maskPath));
                ushort[] after = Words(image.Decode(DecodeConfig.Defaults()).Data);
                // Range over the 20 red sites of row 10 (even columns 0 to 38). Unmasked it is 500
                // * 38 = 19000, and the mask must bring it below a quarter of that.
                Func<ushort[], int> spread = v => Enumerable.Range(0, 20).Select(i => (int)v[10 * 40 + 2 * i]).Max() - Enumerable.Range(0, 20).Select(i => (int)v[10 * 40 + 2 * i]).Min();
                Assert.True(spread(after) * 4 < spread(before));
            }
            // Reads the mask file back after the image is disposed, returning its planes and the
            // grid placement through the out parameter.
            MutableBitmapImageFloat[] planes = MutableBitmapImageFloat.LoadMaskingBitmapFromFile(maskPath, out GridType gridType);
            Assert.Equal(GridType.Center, gridType);
            // Each plane is a 10 x 7 grid over the sensor.
            Assert.Equal((10, 7), (planes[0].Width, planes[0].Height));
            // The left column needs more gain than the right, since the sample gets brighter with
            // x.
            Assert.True(planes[0][0, 0] > planes[0][9, 0]);
            Assert.True(planes[1][0, 0] < planes[0][0, 0]);
            File.Delete(maskPath);
            // Once the file is deleted, constructing a Masking from it throws IOException.
            Assert.Throws<IOException>(() => new Masking(maskPath));
        }
    }
}
