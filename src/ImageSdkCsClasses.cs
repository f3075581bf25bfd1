#pragma warning disable CA1707 // Identifiers should not contain underscores
#pragma warning disable IDE1006 // Naming styles

namespace GARTARO.ImageSdk {
    public enum MaskingType {
        Luma = 0,
        Separate_RGB,
    }

    public enum MaskingOrientationMode {
        Original = 0,
    }

	public enum GridType
	{
		Center = 0,
		Corner
	}

    /// <summary>
    /// Values 1024 to 1026 are GeoTIFF key IDs, and 33550, 33922 and 34264 are the TIFF tag numbers
    /// for pixel scale, tiepoint and transformation.
    /// </summary>
    public enum GeoTiffKey {
        GTModelType = 1024,
        GTRasterType = 1025,
        GTCitation = 1026,
        GeoTiffModelPixelScaleTag = 33550,
        GeoTiffModelTiepointTag = 33922,
        GeoTiffModelTransformationTag = 34264,
    }

    public enum GeoTiffValueType {
        GeoTiffValueTypeShort = 0,
        GeoTiffValueTypeDouble,
        GeoTiffValueTypeAscii
    }
}
