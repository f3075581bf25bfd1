/*
 * Checks RawImage against SampleRaw files. It opens the same data from a path, a byte array and a
 * pinned pointer and expects the same geometry, and it checks failures on missing and non-TIFF
 * input. It also covers tag values and types, the preview, GPS, IMU, event id and XMP together
 * with the GpsExtensions methods, release of a disposed image, and the raw histogram's bins.
 * ActiveWidth and ActiveHeight are the sensor less the margin on both sides, 36 x 24.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GARTARO.ImageSdk;
using GARTARO.ImageSdk.GpsExtensions;
using Xunit;

namespace GARTARO.ImageSdk.Tests
{
    public class RawImageTests
    {
        private const int ActiveWidth = SampleRaw.Width - 2 * SampleRaw.Margin, ActiveHeight = SampleRaw.Height - 2 * SampleRaw.Margin;

        [Fact]
        public void OpensFromPathBytesAndPointerWithItsGeometry()
        {
            // The committed sample, which the example reads, is the helper's default sample.
            string path = Path.Combine(AppContext.BaseDirectory, "data", "sample.iiq");
            byte[] raw = SampleRaw.Create();
            // The file under data must equal the default sample byte for byte, so the three
            // sources below hold the same data.
            Assert.Equal(File.ReadAllBytes(path), raw);
            // Pinning keeps the array from moving while the pointer-based image uses it; the
            // handle is freed only after the using block has disposed all three images.
            var pin = GCHandle.Alloc(raw, GCHandleType.Pinned);
            using (var fromPath = new RawImage(path))
            using (var fromBytes = new RawImage(raw))
            using (var fromPointer = new RawImage(pin.AddrOfPinnedObject(), raw.Length))
            {
                foreach (var image in new[] { fromPath, fromBytes, fromPointer })
                {
                    Assert.Equal((ActiveWidth, ActiveHeight), (image.Width, image.Height));
                    // The sensor size is unsigned and includes the margin.
                    Assert.Equal((40u, 28u), (image.RawSensorWidth, image.RawSensorHeight));
                }
            }
            pin.Free();
        }

        [Fact]
        public void OpeningAMissingOrForeignFileFails()
        {
            Assert.Throws<IOException>(() => new RawImage("/no/such/file.iiq"));
            // Nine arbitrary bytes are not a TIFF header, and the message says so.
            var ex = Assert.Throws<SdkException>(() => new RawImage(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }));
            Assert.Contains("TIFF", ex.Message);
        }

        [Fact]
        public void ReadsTiffExifAndCaptureTags()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                Assert.Equal("StandIn", image.GetTag(TagId.Make).StringValue);
                Assert.Equal("StandIn", image.GetTag(TagId.Make).ToString());
                ImageTag fNumber = image.GetTag(TagId.FNumber);
                Assert.Equal(5.6, fNumber.DoubleValue, 6);
                // FNumber is stored as the rational 56 / 10; DoubleValue gives 5.6.
                Assert.Equal((56u, 10u), fNumber.URationalValue);
                Assert.Equal(100u, image.GetTag(TagId.IsoSpeedRatings).UIntValue);
                Assert.Equal("SN-0042", image.GetTag(TagId.SerialNumber).StringValue);
                // This capture tag is a signed short of -2, read back as an int and formatted as
                // text.
                Assert.Equal(-2, image.GetTag(TagId.OrientationMode).IntValue);
                Assert.Equal("-2", image.GetTag(TagId.OrientationMode).ToString());
                Assert.True(image.TagExists(TagId.ExposureTime));
                // TagExists answers false for an absent tag, while GetTag throws
                // TagNotFoundException.
                Assert.False(image.TagExists(TagId.LensName));
                Assert.Throws<TagNotFoundException>(() => image.GetTag(TagId.LensName));
                Assert.Throws<TagNotFoundException>(() => image.GetTag(TagId.WhiteBalance));
            }
        }

        [Fact]
        public void PreviewHasTheSizeItsTagsGive()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                var preview = image.GetPreview();
                // The size tags match IFD0's 20 x 14, half the sensor in each direction.
                Assert.Equal(image.GetTag(TagId.PreviewWidth).UIntValue, (uint)preview.Width);
                Assert.Equal(image.GetTag(TagId.PreviewHeight).UIntValue, (uint)preview.Height);
                Assert.Equal(BitmapFormat.Rgb24, (int)preview.Format);
                // Byte 0 is the red sample of (0, 0), the top byte of 1200: 1200 >> 8 = 4.
                Assert.Equal(SampleRaw.Gradient(0, 0) >> 8, preview.Data[0]);
            }
        }

        [Fact]
        public void GpsImuAndEventIdAgreeWithTheXmp()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                Assert.Equal(SampleRaw.Xmp, image.GetXmpPacket());
                GpsData gps = image.GetGpsData();
                // 48 degrees 30.5 minutes is 48.5 + 0.5 / 60 = 48.50833 degrees; the GPS IFD holds
                // the same value as 48 degrees, 30 minutes and 30 seconds.
                Assert.Equal(48.5 + 0.5 / 60, gps.LatitudeAsDecimal, 9);
                // The extension methods must agree with GetGpsData to five places.
                Assert.Equal(image.GpsLatitude().Value, gps.LatitudeAsDecimal, 5);
                Assert.Equal(image.GpsLongitude().Value, gps.LongitudeAsDecimal, 5);
                // Altitude 5200 / 10 is 520 m.
                Assert.Equal(image.GpsAltitude().Value, gps.AltitudeMeters.DecimalValue, 9);
                Assert.Equal((2026u, 12u, 14u, 10, 20, 30.0), (gps.GpsDateTimeStamp.Year, gps.GpsDateTimeStamp.Month, gps.GpsDateTimeStamp.Day,
                    gps.GpsDateTimeStamp.Hours, gps.GpsDateTimeStamp.Minutes, gps.GpsDateTimeStamp.Seconds));
                Assert.False(gps.GpsDateTimeStamp.IsGpsTime);
                Assert.Equal(4711, image.GetGpsEventId());
                Assert.Equal(4711ul, image.GpsEventId());
                ImuData imu = image.GetImuData();
                Assert.Equal(image.ImuPitch().Value, imu.Pitch.DecimalValue);
                // Pitch comes from the XMP value -15 / 10.
                Assert.Equal(-1.5, imu.Pitch.DecimalValue);
                Assert.Equal(image.ImuRoll().Value, imu.Roll.DecimalValue);
                Assert.Equal(image.ImuYaw().Value, imu.Yaw.DecimalValue);
                // The XMP reference T reads as TrueNorth through both APIs.
                Assert.Equal(YawReference.TrueNorth, imu.YawRef);
                Assert.Equal(RawImageGpsExtensions.YawReference.TrueNorth, image.ImuYawRef());
            }
            using (var image = new RawImage(SampleRaw.Create(withGpsAndXmp: false)))
            {
                // Without GPS and XMP the getters return null and the packet is empty; none of
                // them throws.
                Assert.Null(image.GetGpsData());
                Assert.Null(image.GetImuData());
                Assert.Null(image.GetGpsEventId());
                Assert.Equal("", image.GetXmpPacket());
            }
            WeakReference read = ReadLatitudeOfADisposedImage();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // If anything still held the disposed image after the GPS read, it would survive the
            // two collections.
            Assert.False(read.IsAlive);
        }

        /// <summary>
        /// NoInlining keeps the image local in this method's own frame, so the caller's frame holds
        /// no reference that would keep it alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference ReadLatitudeOfADisposedImage()
        {
            var image = new RawImage(SampleRaw.Create());
            image.GpsLatitude();
            image.Dispose();
            return new WeakReference(image);
        }

        [Fact]
        public void RawHistogramCountsTheActiveArea()
        {
            // Raw values are 0 on red sites, 20000 on green and 40000 on blue.
            using (var image = new RawImage(SampleRaw.Create((x, y) => (ushort)(((y & 1) + (x & 1)) * 20000))))
            {
                int[] data = image.GetRawHistogramData().Data;
                // From index 3 * 512 on, the values sum to every active pixel counted once.
                Assert.Equal(ActiveWidth * ActiveHeight, data.Skip(3 * 512).Sum());
                // Bins are 128 wide (value >> 7). A quarter of the 864 active pixels, 216, are red
                // sites at 0, which land in bin 0 of the first block of 512.
                Assert.Equal(ActiveWidth * ActiveHeight / 4, data[0]);
                // Half are green at 20000, in bin 20000 >> 7 = 156 of the second block; the value
                // is binned without black subtraction, which would give bin 155.
                Assert.Equal(ActiveWidth * ActiveHeight / 2, data[512 + (20000 >> 7)]);
                // A quarter are blue at 40000, in bin 312 of the third block.
                Assert.Equal(ActiveWidth * ActiveHeight / 4, data[1024 + (40000 >> 7)]);
            }
        }
    }
}
