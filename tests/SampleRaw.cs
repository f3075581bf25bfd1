/*
 * Builds a little-endian TIFF raw file in memory from a pixel function. It holds 16-bit RGGB
 * sensor data in a SubIFD with an active area and a black level, a half-size 8-bit RGB preview in
 * IFD0, Exif and a private capture IFD, and optionally a GPS IFD and an XMP packet. Create renders
 * the sensor and preview, writes each child IFD through WriteIfd before the main one so their
 * offsets can be stored in it, and finally patches the main IFD's offset into the header. Short,
 * Long, Rational and Ascii each produce the type, count and raw bytes of one entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GARTARO.ImageSdk.Tests
{
    /// <summary>
    /// Writes the stand-in's raw file (described at the top of stubs/rawfile.cpp): a little-endian
    /// TIFF with an RGB preview in IFD0, 16-bit RGGB sensor data in a SubIFD, Exif, GPS, XMP and
    /// capture tags. The sample's sensor values come from the pixel function.
    /// </summary>
    internal static class SampleRaw
    {
        /// <summary>
        /// A 2-pixel margin on each side leaves a 36 x 24 active area.
        /// </summary>
        public const int Width = 40, Height = 28, Margin = 2;

        /// <summary>
        /// Picks a base by CFA site, where (y &amp; 1) + (x &amp; 1) gives 0 for red, 1 for green
        /// and 2 for blue, then adds a ramp. Gradient(5, 3) = 1600 + 1500 + 450 = 3550, and the
        /// largest value, 17350 at (39, 27), fits a ushort.
        /// </summary>
        public static ushort Gradient(int x, int y)
        {
            int[] colour = { 1200, 2400, 1600 };
            return (ushort)(colour[(y & 1) + (x & 1)] + 300 * x + 150 * y);
        }

        /// <summary>
        /// Holds the position, altitude, event id, IMU angles and yaw reference the tests expect;
        /// the latitude 48,30.5N matches the GPS IFD's 48, 30, 30.
        /// </summary>
        public static string Xmp =
            "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">" +
            "<rdf:Description xmlns:exif=\"http://ns.adobe.com/exif/1.0/\" xmlns:aerialgps=\"http://example.org/aerialgps/\">" +
            "<exif:GPSLatitude>48,30.5N</exif:GPSLatitude><exif:GPSLongitude>11,15.25E</exif:GPSLongitude>" +
            "<exif:GPSAltitude>5200/10</exif:GPSAltitude><aerialgps:GPSEventID>4711</aerialgps:GPSEventID>" +
            "<aerialgps:GPSIMUPitch>-15/10</aerialgps:GPSIMUPitch><aerialgps:GPSIMURoll>25/10</aerialgps:GPSIMURoll>" +
            "<aerialgps:GPSIMUYaw>1800/10</aerialgps:GPSIMUYaw><aerialgps:GPSIMUYawRef>T</aerialgps:GPSIMUYawRef>" +
            "</rdf:Description></rdf:RDF></x:xmpmeta>";

        public static byte[] Create(Func<int, int, ushort> pixel = null, int width = Width, int height = Height, bool withGpsAndXmp = true)
        {
            pixel = pixel ?? Gradient;
            // Two bytes per sample, row-major, so sample (x, y) starts at byte 2 * (y * width +
            // x).
            var sensor = new byte[width * height * 2];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    BitConverter.GetBytes(pixel(x, y)).CopyTo(sensor, 2 * (y * width + x));
            // One RGB pixel per 2 x 2 cell: red from (2x, 2y), green from (2x + 1, 2y) and blue
            // from (2x + 1, 2y + 1), each the top byte of its 16-bit value.
            var preview = new byte[width / 2 * (height / 2) * 3];
            for (int y = 0; y < height / 2; y++)
                for (int x = 0; x < width / 2; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        int sx = 2 * x + (c == 0 ? 0 : 1), sy = 2 * y + (c == 2 ? 1 : 0);
                        preview[3 * (y * (width / 2) + x) + c] = (byte)(pixel(sx, sy) >> 8);
                    }

            // Byte-order mark, the magic 42 and four zero bytes for the first-IFD offset, which is
            // patched at the end.
            var file = new List<byte>(Encoding.ASCII.GetBytes("II*\0\0\0\0\0"));
            // Image width and length, 8 bits per sample for 3 samples, no compression, RGB
            // photometric, Make and Model.
            var main = new Ifd
            {
                [256] = Long(width / 2), [257] = Long(height / 2), [258] = Short(8, 8, 8), [259] = Short(1),
                [262] = Short(2), [271] = Ascii("StandIn"), [272] = Ascii("Sample 40"), [277] = Short(3),
            };
            // CFA photometric with a 2 x 2 repeat and the pattern 0, 1, 1, 2 (red, green, green,
            // blue). The active area is top, left, bottom, right = 2, 2, 26, 38, and the black
            // level is 64.
            var sensorIfd = new Ifd
            {
                [256] = Long(width), [257] = Long(height), [258] = Short(16), [259] = Short(1), [262] = Short(32803),
                [277] = Short(1), [33421] = Short(2, 2), [33422] = (1, 4, new byte[] { 0, 1, 1, 2 }),
                [50829] = Long(Margin, Margin, height - Margin, width - Margin), [50714] = Short(64),
            };
            // Exposure 1/250 s, f-number 56/10, ISO 100, the capture time and a focal length of
            // 80.
            var exif = new Ifd
            {
                [33434] = Rational(1, 250), [33437] = Rational(56, 10), [34855] = Short(100),
                [36867] = Ascii("2026:12:14 10:20:30"), [37386] = Rational(80, 1),
            };
            // Holds the serial number string and a signed short (type 8) of -2, both read back by
            // the tests.
            var capture = new Ifd { [256] = Short(0), [258] = Ascii("SN-0042"), [553] = (8, 1, BitConverter.GetBytes((short)-2)) };
            // Children are written first so their offsets are known when the main IFD is written;
            // the sensor IFD carries the sensor bytes as its strip.
            main[330] = Long(WriteIfd(file, sensorIfd, sensor));
            main[34665] = Long(WriteIfd(file, exif, null));
            main[65000] = Long(WriteIfd(file, capture, null));
            if (withGpsAndXmp)
            {
                var gps = new Ifd
                {
                    [0] = (1, 4, new byte[] { 2, 3, 0, 0 }), [1] = Ascii("N"), [2] = Rational(48, 1, 30, 1, 30, 1),
                    [3] = Ascii("E"), [4] = Rational(11, 1, 15, 1, 15, 1), [5] = (1, 1, new byte[] { 0 }),
                    [6] = Rational(5200, 10), [7] = Rational(10, 1, 20, 1, 30, 1), [29] = Ascii("2026:12:14"),
                };
                main[34853] = Long(WriteIfd(file, gps, null));
                // The XMP packet is stored as BYTE data, counted in UTF-8 bytes.
                main[700] = (1, (uint)Encoding.UTF8.GetByteCount(Xmp), Encoding.UTF8.GetBytes(Xmp));
            }
            // The main IFD goes last, with the preview as its strip.
            uint mainAt = WriteIfd(file, main, preview);
            var bytes = file.ToArray();
            // Overwrites the placeholder at byte 4 with the main IFD's offset.
            BitConverter.GetBytes(mainAt).CopyTo(bytes, 4);
            return bytes;
        }

        /// <summary>
        /// Writes the bytes under a unique temp name and returns that path.
        /// </summary>
        public static string WriteTemp(byte[] raw)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".iiq");
            File.WriteAllBytes(path, raw);
            return path;
        }

        /// <summary>
        /// Sorted by tag, so entries come out in the ascending order TIFF requires.
        /// </summary>
        private class Ifd : SortedDictionary<ushort, (ushort type, uint count, byte[] data)> { }

        /// <summary>
        /// Appends the strip, the out-of-line values and the directory to the file, and returns the
        /// directory's offset.
        /// </summary>
        private static uint WriteIfd(List<byte> file, Ifd ifd, byte[] strip)
        {
            if (strip != null)
            {
                // The strip offset and byte count are added before the loops so they are written
                // with the other entries.
                ifd[273] = Long(file.Count);
                ifd[279] = Long(strip.Length);
                file.AddRange(strip);
            }
            var offsets = new Dictionary<ushort, int>();
            // Values over 4 bytes cannot sit in an entry, so they are written ahead of the
            // directory, each at an even offset.
            foreach (var entry in ifd.Where(e => e.Value.data.Length > 4))
            {
                if (file.Count % 2 == 1) file.Add(0);
                offsets[entry.Key] = file.Count;
                file.AddRange(entry.Value.data);
            }
            // The directory itself also starts on an even offset.
            if (file.Count % 2 == 1) file.Add(0);
            uint at = (uint)file.Count;
            file.AddRange(BitConverter.GetBytes((ushort)ifd.Count));
            foreach (var entry in ifd)
            {
                file.AddRange(BitConverter.GetBytes(entry.Key));
                file.AddRange(BitConverter.GetBytes(entry.Value.type));
                file.AddRange(BitConverter.GetBytes(entry.Value.count));
                // Entries with stored data point to their offset; smaller values are padded with
                // zeros to 4 bytes and written in place.
                var value = offsets.ContainsKey(entry.Key) ? BitConverter.GetBytes(offsets[entry.Key]) : entry.Value.data.Concat(new byte[4]).Take(4).ToArray();
                file.AddRange(value);
            }
            // A zero next-IFD offset ends the chain.
            file.AddRange(new byte[4]);
            return at;
        }

        /// <summary>
        /// Short is TIFF type 3 with 2 bytes per value; Long is type 4 with 4 bytes per value.
        /// </summary>
        private static (ushort, uint, byte[]) Short(params int[] v) => (3, (uint)v.Length, v.SelectMany(x => BitConverter.GetBytes((ushort)x)).ToArray());
        private static (ushort, uint, byte[]) Long(params long[] v) => (4, (uint)v.Length, v.SelectMany(x => BitConverter.GetBytes((uint)x)).ToArray());
        /// <summary>
        /// Rational is type 5 and counts pairs, so Rational(48, 1, 30, 1, 30, 1) has count 3 and 24
        /// bytes.
        /// </summary>
        private static (ushort, uint, byte[]) Rational(params uint[] v) => (5, (uint)v.Length / 2, v.SelectMany(BitConverter.GetBytes).ToArray());
        /// <summary>
        /// Ascii is type 2, and its count includes the trailing NUL.
        /// </summary>
        private static (ushort, uint, byte[]) Ascii(string s) => (2, (uint)s.Length + 1, Encoding.ASCII.GetBytes(s + "\0"));
    }
}
