/*
 * Writes bitmaps to TIFF, JPEG, JPEG 2000, PGM and IIQ files through RawImage and reads them back
 * with ImageMagick or the SDK to check pixels and metadata. Pattern builds the test bitmaps,
 * Pixels decodes a written file to interleaved RGB bytes, and Temp gives each write a fresh file
 * name in the temporary folder. The database facts change entries through MetaDataBase and
 * MetaObject, write an IIQ with them and reopen it to see which changes took effect, and the
 * iteration fact walks the database's nested lists checking for duplicates and counts.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GARTARO.ImageSdk;
using ImageMagick;
using Xunit;

namespace GARTARO.ImageSdk.Tests
{
    public class WriterTests
    {
        /// <summary>
        /// Widths under 100 get a repeating ramp where byte i is i*7 mod 256, so byte 37 holds 259
        /// mod 256 = 3; wider bitmaps keep the random bytes, and seed 7 makes that noise the same
        /// on every run.
        /// </summary>
        private static BitmapImage Pattern(int format = BitmapFormat.Rgb24, int width = 24, int height = 16)
        {
            var bitmap = new BitmapImage(width, height, format);
            new Random(7).NextBytes(bitmap.Data);
            for (int i = 0; i < bitmap.Data.Length && width < 100; i++) bitmap.Data[i] = (byte)(i * 7 % 256);
            return bitmap;
        }

        /// <summary>
        /// ImageMagick decodes the file and returns interleaved RGB, three channels per pixel even
        /// for a grey image, so the result can be compared directly against Rgb24 data.
        /// </summary>
        private static byte[] Pixels(string file)
        {
            using (var image = new MagickImage(file))
                return image.GetPixels().ToByteArray(PixelMapping.RGB);
        }

        /// <summary>
        /// A GUID name keeps files from separate writes from colliding.
        /// </summary>
        private static string Temp(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        [Fact]
        public void TiffHoldsThePixelsAndTheImagesTags()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                // Noise enough for LZW codes of every width and table resets.
                BitmapImage bitmap = Pattern(BitmapFormat.Rgb24, 300, 200);
                // The default config and LZW with 256 tiles are both written, and each must
                // round-trip the pixels exactly.
                foreach (var config in new[] { new TiffConfig(), new TiffConfig { compression = TiffCompressionScheme.LZW, tileSize = TiffTileSize.tileSize256 } })
                {
                    string file = Temp(".tif");
                    image.WriteAsTiff(file, bitmap, config);
                    Assert.Equal(bitmap.Data, Pixels(file));
                    using (var tiff = new MagickImage(file))
                    {
                        // Make, FNumber and the XMP GPS event id come from the raw image's own
                        // metadata; the config sets none of them.
                        Assert.Equal("StandIn", tiff.GetAttribute("tiff:make"));
                        Assert.Equal("5.600000", tiff.GetAttribute("exif:FNumber"));
                        Assert.Contains("GPSEventID", Encoding.UTF8.GetString(tiff.GetXmpProfile().ToByteArray()));
                    }
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void TiffWritesWhatTheConfigAsks()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                var config = new TiffConfig();
                // Metadata is switched off, 16-bit output is requested, the bitmap is rotated by
                // 90 degrees, and an ICC profile and one GeoTIFF key are supplied.
                config.commonConfig.includeExif = false;
                config.commonConfig.includeXmp = false;
                config.commonConfig.outputBitDepth = GeneratedC.BitDepth.U16;
                config.commonConfig.rotateBitmapImage = OrientationMode.rotate90degrees;
                config.commonConfig.iccProfileData = new byte[] { 1, 2, 3, 4, 5, 6 };
                config.commonConfig.geoTiffFieldList = new[] { new GeoTiffField { key = GeoTiffKey.GTModelType, value = 2 } };
                string file = Temp(".tif");
                image.WriteAsTiff(file, Pattern(), config);
                using (var tiff = new MagickImage(file))
                {
                    // The rotation turns the 24 by 16 pattern into 16 wide by 24 high, and depth
                    // 16 follows from the U16 output.
                    Assert.Equal((16u, 24u, 16u), (tiff.Width, tiff.Height, tiff.Depth));
                    Assert.Null(tiff.GetAttribute("exif:FNumber"));
                    Assert.Null(tiff.GetXmpProfile());
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, tiff.GetProfile("icc").ToByteArray());
                }
                // Expected GeoKeyDirectory shorts in the byte order BitConverter uses: header 1,
                // 1, 0 with one key, then key 1024 (GTModelType) stored inline with location 0,
                // count 1 and the value 2 set above.
                byte[] geoKeys = new ushort[] { 1, 1, 0, 1, 1024, 0, 1, 2 }.SelectMany(BitConverter.GetBytes).ToArray();
                byte[] bytes = File.ReadAllBytes(file);
                // A byte search finds the directory wherever the writer placed it in the file.
                Assert.Contains(Enumerable.Range(0, bytes.Length - geoKeys.Length), i => bytes.Skip(i).Take(geoKeys.Length).SequenceEqual(geoKeys));
                File.Delete(file);
            }
        }

        [Fact]
        public void JpegIsCloseToThePixelsWithItsExifAndXmp()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                var config = new JpegConfig { quality = 100 };
                config.commonConfig.overWriteOutputFocalLength = 35;
                string file = Temp(".jpg");
                // The bitmap is Grey8, while Pixels returns RGB, so grey byte i is compared with
                // pixels[3*i].
                BitmapImage bitmap = Pattern(BitmapFormat.Grey8);
                image.WriteAsJpeg(file, bitmap, config);
                byte[] pixels = Pixels(file);
                // Even at quality 100 JPEG is lossy, so each pixel may differ by up to 40 while
                // the mean difference must stay below 4.
                Assert.All(Enumerable.Range(0, bitmap.Data.Length), i => Assert.InRange(pixels[3 * i] - bitmap.Data[i], -40, 40));
                Assert.True(Enumerable.Range(0, bitmap.Data.Length).Average(i => Math.Abs(pixels[3 * i] - bitmap.Data[i])) < 4);
                using (var jpeg = new MagickImage(file))
                {
                    // The focal length override of 35 appears in EXIF as the rational 35000/1000.
                    Assert.Equal(new ImageMagick.Rational(35000, 1000), jpeg.GetExifProfile().GetValue(ExifTag.FocalLength).Value);
                    Assert.Contains("GPSEventID", Encoding.UTF8.GetString(jpeg.GetXmpProfile().ToByteArray()));
                }
                File.Delete(file);
            }
        }

        [Fact]
        public void Jpeg2000LosslessHoldsThePixelsAndItsXmp()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                string file = Temp(".jp2");
                BitmapImage bitmap = Pattern();
                // Lossless JPEG 2000 must round-trip the pixels exactly.
                image.WriteAsJp2(file, bitmap, new Jp2Config { quality = Jp2ConfigQuality.LossLess });
                Assert.Equal(bitmap.Data, Pixels(file));
                // The XMP packet is embedded as text, so a plain byte search finds the GPS event
                // id carried over from the raw image.
                Assert.Contains("<aerialgps:GPSEventID>4711", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
                var lossy = new Jp2Config { quality = Jp2ConfigQuality.Low };
                lossy.commonConfig.iccProfileData = new byte[] { 1, 2, 3, 4, 5, 6 };
                // The lossy write overwrites the same file and must still carry the ICC bytes
                // exactly.
                image.WriteAsJp2(file, bitmap, lossy);
                using (var jp2 = new MagickImage(file))
                {
                    Assert.Equal(24u, jp2.Width);
                    Assert.Equal(lossy.commonConfig.iccProfileData, jp2.GetProfile("icc").ToByteArray());
                }
                // The overload with a database releases the pinned config parts once it returns.
                WeakReference icc = WriteJp2WithDatabase(image, file);
                // Collecting, waiting for finalizers and collecting again lets anything freed by a
                // finalizer be reclaimed before IsAlive is read.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                // The ICC array must be gone, since after the helper returns only the SDK could
                // still hold it.
                Assert.False(icc.IsAlive);
                Assert.Equal(bitmap.Data, Pixels(file));
                File.Delete(file);
            }
        }

        /// <summary>
        /// NoInlining keeps config inside the helper's own frame, so once it returns no local on
        /// the caller's stack still points at the ICC array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference WriteJp2WithDatabase(RawImage image, string file)
        {
            var config = new Jp2Config { quality = Jp2ConfigQuality.LossLess };
            config.commonConfig.iccProfileData = new byte[] { 1, 2, 3, 4, 5, 6 };
            // The database is disposed before the weak reference is taken, and the write goes
            // through the overload that takes it.
            using (var db = new MetaDataBase(image))
                image.WriteAsJp2(file, Pattern(), db, config);
            return new WeakReference(config.commonConfig.iccProfileData);
        }

        [Fact]
        public void PlanarBitmapsAreWrittenAndDownsampledAsTheirInterleavedTwins()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                // Planar 16-bit RGB converted from the same raw image as the interleaved Rgb48
                // bitmap, so both hold the same samples in different layouts.
                var planarFormat = new BitmapFormat(GeneratedC.BitDepth.U16, PixelLayout.Planar, PixelComponent.Red, PixelComponent.Green, PixelComponent.Blue);
                var planar = (BitmapImage)image.Convert(new ConvertConfig().SetOutputFormat(planarFormat));
                var interleaved = (BitmapImage)image.Convert(new ConvertConfig().SetOutputFormat(BitmapFormat.Rgb48));
                // Writes a bitmap to a temporary TIFF, decodes it and deletes the file, so the two
                // layouts are compared by what actually gets written.
                Func<BitmapImage, byte[]> written = bitmap =>
                {
                    string file = Temp(".tif");
                    image.WriteAsTiff(file, bitmap, new TiffConfig());
                    byte[] pixels = Pixels(file);
                    File.Delete(file);
                    return pixels;
                };
                Assert.Equal(written(interleaved), written(planar));
                var helper = new HelperFunctions();
                // SimpleDownSample with the argument 12 must also treat both layouts alike.
                Assert.Equal(written(helper.SimpleDownSample(interleaved, 12)), written(helper.SimpleDownSample(planar, 12)));
            }
        }

        [Fact]
        public void PgmWritesAHeaderAndBigEndianSamplesOfOneChannel()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                string file = Temp(".pgm");
                // Two 16-bit grey samples are stored low byte first, 0x1234 and 0xABCD, and must
                // appear byte-swapped after the P5 header, whose maximum 65535 marks 16-bit
                // samples.
                var bitmap = new BitmapImage(2, 1, BitmapFormat.Grey16);
                bitmap.Data = new byte[] { 0x34, 0x12, 0xCD, 0xAB };
                image.WriteAsPgm(file, bitmap);
                Assert.Equal(Encoding.ASCII.GetBytes("P5\n2 1\n65535\n").Concat(new byte[] { 0x12, 0x34, 0xAB, 0xCD }), File.ReadAllBytes(file));
                // The default Pattern is Rgb24, three channels, so PGM rejects it with code 4.
                var ex = Assert.Throws<SdkException>(() => image.WriteAsPgm(file, Pattern()));
                Assert.Equal(4, ex.Code);
                File.Delete(file);
            }
        }

        [Fact]
        public void IiqWithAConvertConfigReopensWithTheSameImageAndConfig()
        {
            // A non-default exposure and a gain mask name made of the characters <, & and > check
            // that the config comes back equal after the IIQ is reopened.
            var config = new ConvertConfig();
            config.Exposure = 0.5f;
            config.GainMaskFileName = "<&>";
            string file = Temp(".iiq");
            using (var image = new RawImage(SampleRaw.Create()))
            {
                bool missing = false;
                // A freshly opened raw image has no convert config, and the ref flag reports that
                // as true.
                image.GetConvertConfig(ref missing);
                Assert.True(missing);
                image.WriteAsIiq(file, config);
                using (var reopened = new RawImage(file))
                {
                    bool error = true;
                    // After reopening, the flag is cleared and the config compares equal;
                    // decoding, preview, serial number and GPS event id must also match the source
                    // image.
                    Assert.True(reopened.GetConvertConfig(ref error).Compare(config));
                    Assert.False(error);
                    Assert.Equal(image.Decode(DecodeConfig.Defaults()).Data, reopened.Decode(DecodeConfig.Defaults()).Data);
                    Assert.Equal(image.GetPreview().Data, reopened.GetPreview().Data);
                    Assert.Equal("SN-0042", reopened.GetTag(TagId.SerialNumber).StringValue);
                    Assert.Equal(4711, reopened.GetGpsEventId());
                }
            }
            File.Delete(file);
        }

        [Fact]
        public void DatabaseValuesComeBackTypedAndDisabledEntriesAreNotWritten()
        {
            string file = Temp(".iiq");
            using (var image = new RawImage(SampleRaw.Create()))
            using (var db = new MetaDataBase(image))
            {
                bool error = false;
                // Keys take the form list:tag; tiff:271 (Make) and exif:33437 (FNumber) return the
                // values the raw image holds.
                Assert.Equal("StandIn", db.GetObject("tiff:271").GetString(ref error));
                Assert.Equal(new URational(56, 10), db.GetObject("exif:33437").GetURational(ref error));
                MetaObject iso = db.GetObject("exif:34855");
                // The ISO entry has type 3 and count 1, and reading it as ULong sets the error
                // flag; once SetULong returns 0, GetULong reads 400 without error.
                Assert.Equal((3u, 1u), (iso.GetType(), iso.GetCount()));
                iso.GetULong(ref error);
                Assert.True(error);
                Assert.True(iso.SetULong(400) == 0);
                Assert.Equal(400u, iso.GetULong(ref error));
                Assert.False(error);
                // A created entry made unwritable refuses SetString until it is made writable
                // again, and null is refused even then.
                MetaObject made = db.CreateObject("capture:1042");
                Assert.True(made.SetString("Lens 80mm"));
                Assert.True(made.IsModifiable());
                Assert.True(made.SetWritable(false));
                Assert.False(made.SetString("other"));
                Assert.True(made.SetWritable(true));
                Assert.False(made.SetString(null));
                Assert.True(db.CreateObject("exif:37378").SetDoubles(new[] { 0.1, 2.5 }));
                Assert.Equal(new[] { 0.1, 2.5 }, db.GetObject("exif:37378").GetDoubles(ref error));
                // tiff:256 (ImageWidth) is read only, and SetULong on it returns nonzero.
                Assert.True(db.GetObject("tiff:256").IsReadOnly());
                Assert.False(db.GetObject("tiff:256").SetULong(5) == 0);
                // Disabling FNumber leaves the reopened file without that tag.
                Assert.True(db.GetObject("exif:33437").SetDisabled(true));
                // The namespace has to exist before an entry under its prefix, and both land in
                // the written XMP packet.
                Assert.True(db.CreateXmpNamespace("shop", "http://example.org/shop/"));
                Assert.True(db.CreateObject("xmp:shop:owner").SetString("Ann"));
                // An unknown key still returns an object, but it reports invalid and Exist is
                // false.
                Assert.False(db.GetObject("exif:99").IsValid());
                Assert.False(db.Exist("exif:99"));
                Assert.True(db.Exist("xmp:aerialgps:GPSEventID"));
                // Writing the IIQ with the database makes the changes above show up when the file
                // is reopened.
                image.WriteAsIiq(file, db);
            }
            using (var reopened = new RawImage(file))
            {
                Assert.False(reopened.TagExists(TagId.FNumber));
                Assert.Equal(400u, reopened.GetTag(TagId.IsoSpeedRatings).UIntValue);
                Assert.Equal(0.1, reopened.GetTag(TagId.ApertureValue).DoubleValue);
                Assert.Equal("Lens 80mm", reopened.GetTag(TagId.LensName).StringValue);
                Assert.Contains("<shop:owner>Ann</shop:owner>", reopened.GetXmpPacket());
                Assert.Contains("xmlns:shop=\"http://example.org/shop/\"", reopened.GetXmpPacket());
            }
            // A structural tag set in the database does not take the place of the file's own.
            using (var image = new RawImage(SampleRaw.Create(withGpsAndXmp: false)))
            using (var db = new MetaDataBase(image))
            {
                // SetULong returning 0 shows the database takes the entry, yet the reopened file
                // has no GPS data.
                Assert.True(db.CreateObject("tiff:34853").SetULong(123456) == 0);
                image.WriteAsIiq(file, db);
            }
            using (var reopened = new RawImage(file))
                Assert.Null(reopened.GetGpsData());
            File.Delete(file);
        }

        [Fact]
        public void IteratingTheDatabaseVisitsEachListAndEntryOnce()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            using (var db = new MetaDataBase(image))
            {
                var seen = new System.Collections.Generic.List<string>();
                MetaListIterator lists = db.GetIterator();
                // Iterators run Begin, IsLast, Next; each top-level list gives its own entries and
                // then nested lists with entries of their own, recorded as list:space:name.
                for (lists.Begin(); !lists.IsLast(); lists.Next())
                {
                    string list = lists.GetName();
                    MetaDataIterator entries = lists.GetMetaDataIterator();
                    for (entries.Begin(); !entries.IsLast(); entries.Next())
                    {
                        Assert.True(entries.GetObject().IsValid());
                        seen.Add(list + ":" + entries.GetName());
                    }
                    MetaListIterator spaces = lists.GetListIterator();
                    for (spaces.Begin(); !spaces.IsLast(); spaces.Next())
                    {
                        MetaDataIterator inner = spaces.GetMetaDataIterator();
                        for (inner.Begin(); !inner.IsLast(); inner.Next())
                            seen.Add(list + ":" + spaces.GetName() + ":" + inner.GetName());
                    }
                }
                // No name may appear twice; outside XMP there are 8 + 5 + 9 + 3 = 25 entries, and
                // inside XMP 8.
                Assert.Equal(seen.Distinct().Count(), seen.Count);
                Assert.Contains("tiff:271", seen);
                Assert.Contains("capture:553", seen);
                Assert.Contains("xmp:exif:GPSLatitude", seen);
                Assert.Equal(8 + 5 + 9 + 3, seen.Count(s => !s.StartsWith("xmp")));
                Assert.Equal(8, seen.Count(s => s.StartsWith("xmp")));
            }
        }
    }
}
