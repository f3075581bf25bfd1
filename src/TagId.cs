using System;

namespace GARTARO.ImageSdk
{
	/// <summary>
	/// Names an image tag by type, numeric id and category. The same number can appear under
	/// different types: 258 is PreviewBitsPerSample as Tiff and SerialNumber as CaptureTag.
	/// </summary>
	public struct TagId : IEquatable<TagId>
	{
		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId PreviewWidth = new TagId(TagType.Tiff, 256, ImageTagCategory.Preview);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId PreviewHeight = new TagId(TagType.Tiff, 257, ImageTagCategory.Preview);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId PreviewBitsPerSample = new TagId(TagType.Tiff, 258, ImageTagCategory.Preview);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId Make = new TagId(TagType.Tiff, 271);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId Model = new TagId(TagType.Tiff, 272);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId XResolution = new TagId(TagType.Tiff, 282);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId YResolution = new TagId(TagType.Tiff, 283);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId ResolutionUnit = new TagId(TagType.Tiff, 296);

		/// <summary>
		/// A tag id in the Tiff category
		/// </summary>
		public static TagId XmpPacket = new TagId(TagType.Tiff, 700);


		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId ExposureTime = new TagId(TagType.Exif, 33434);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId FNumber = new TagId(TagType.Exif, 33437);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId ExposureProgram = new TagId(TagType.Exif, 34850);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId IsoSpeedRatings = new TagId(TagType.Exif, 34855);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId ShutterSpeedValue = new TagId(TagType.Exif, 37377);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId ApertureValue = new TagId(TagType.Exif, 37378);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId DateTime = new TagId(TagType.Exif, 36867);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId ExposureBias = new TagId(TagType.Exif, 37380);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId LightSource = new TagId(TagType.Exif, 37384);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId FocalLength = new TagId(TagType.Exif, 37386);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId WhiteBalance = new TagId(TagType.Exif, 41987);

		/// <summary>
		/// A tag id in the Exif category
		/// </summary>
		public static TagId ImageUniqueId = new TagId(TagType.Exif, 42016);


		/// <summary>
		/// A tag id in the CaptureTag category
		/// </summary>
		public static TagId SerialNumber = new TagId(TagType.CaptureTag, 258);

		/// <summary>
		/// A tag id in the CaptureTag category
		/// </summary>
		public static TagId LensName = new TagId(TagType.CaptureTag, 1042);

		/// <summary>
		/// A tag id in the CaptureTag category
		/// </summary>
		public static TagId Orientation = new TagId(TagType.CaptureTag, 256);

		/// <summary>
		/// A tag id in the CaptureTag category
		/// </summary>
		public static TagId OrientationMode = new TagId(TagType.CaptureTag, 553);


		/// <summary>
		/// The type of the tag
		/// </summary>
		public TagType Type { get; }

		/// <summary>
		/// The id of the tag ID
		/// </summary>
		public int Id { get; }

		/// <summary>
		/// The category of the tag id
		/// </summary>
		public ImageTagCategory Category { get; }

		/// <summary>
		/// The category defaults to Any when none is given.
		/// </summary>
		public TagId(TagType type, int id, ImageTagCategory where = ImageTagCategory.Any)
		{
			Type = type;
			Id = id;
			Category = where;
		}

		public bool Equals(TagId other)
		{
			// All three parts must match, so new TagId(TagType.Tiff, 256) is not equal to
			// PreviewWidth, whose category is Preview.
			return other.Id == Id && other.Type == Type && other.Category == Category;
		}
	}
}
