// Opens a raw file, prints its size, a few tags and its GPS position, converts it and writes the
// result as TIFF and JPEG.
// Usage: dotnet run --project examples/Example -- <raw file> <output path without extension>
using System;
using GARTARO.ImageSdk;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: Example <raw file> <output path without extension>");
    return 2;
}

using (var image = new RawImage(args[0]))
{
    Console.WriteLine($"Size: {image.Width} x {image.Height} (sensor {image.RawSensorWidth} x {image.RawSensorHeight})");
    foreach (var (name, tag) in new[] { ("Make", TagId.Make), ("Model", TagId.Model), ("Exposure time", TagId.ExposureTime), ("F-number", TagId.FNumber), ("ISO", TagId.IsoSpeedRatings) })
    {
        Console.WriteLine($"{name}: {(image.TagExists(tag) ? image.GetTag(tag).ToString() : "-")}");
    }
    GpsData gps = image.GetGpsData();
    Console.WriteLine(gps == null ? "GPS: none" : $"GPS: {gps.LatitudeAsDecimal:F6}, {gps.LongitudeAsDecimal:F6}, {gps.AltitudeMeters.DecimalValue:F1} m");

    var config = new ConvertConfig();
    config.Exposure = 0.5f;
    var bitmap = config.ApplyTo(image);
    Console.WriteLine($"Converted: {bitmap.Width} x {bitmap.Height}");
    image.WriteAsTiff(args[1] + ".tif", bitmap, new TiffConfig());
    image.WriteAsJpeg(args[1] + ".jpg", bitmap, new JpegConfig { quality = 90 });
    Console.WriteLine($"Wrote {args[1]}.tif and {args[1]}.jpg");
}
return 0;
