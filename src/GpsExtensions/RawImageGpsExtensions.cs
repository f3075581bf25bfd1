using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace GARTARO.ImageSdk.GpsExtensions
{
	/// <summary>
	/// Extensions to retrieve GPS-related information from an image.
	///
	/// Uses the XMP package of an image.
	/// </summary>
	public static class RawImageGpsExtensions
	{
		/// <summary>
		/// NULL if the GPS latitude is invalid, otherwise the GPS latitude.
		/// </summary>
		public static Nullable<double> GpsLatitude(this RawImage self)
		{
			// Expects whole degrees and decimal minutes, for example "48,30.5N", which gives 48 +
			// 30.5/60 = 48.5083. Minutes without a decimal point fail the match and give null.
			string xml = LoadXml(self);
			if (xml == null)
			{
				return null;
			}

			Match latMatch = ExtractLatitude.Match(xml);
			if (!latMatch.Success)
			{
				return null;
			}

			(int wholeDegrees, double minutes) = ExtractPositionMatches(latMatch);

			// Southern latitudes negate both parts before combining, so "48,30.0S" gives -48 -
			// 30/60 = -48.5.
			if (latMatch.Groups[3].Value == "S")
			{
				wholeDegrees *= -1;
				minutes *= -1;
			}

			return wholeDegrees + minutes / 60.0;
		}

		/// <summary>
		/// NULL if the GPS longitude is invalid, otherwise the GPS longitude.
		/// </summary>
		public static Nullable<double> GpsLongitude(this RawImage self)
		{
			string xml = LoadXml(self);

			if (xml == null)
			{
				return null;
			}

			Match longMatch = ExtractLongitude.Match(xml);
			if (!longMatch.Success)
			{
				return null;
			}

			(int wholeDegrees, double minutes) = ExtractPositionMatches(longMatch);

			// West is negated the same way south is for latitude.
			if (longMatch.Groups[3].Value == "W")
			{
				wholeDegrees *= -1;
				minutes *= -1;
			}

			return wholeDegrees + minutes / 60.0;
		}

		/// <summary>
		/// NULL if the GPS altitude is invalid, otherwise the GPS altitude.
		/// </summary>
		public static Nullable<double> GpsAltitude(this RawImage self)
		{
			string xml = LoadXml(self);

			if (xml == null)
			{
				return null;
			}

			Match altMatch = ExtractAltitude.Match(xml);
			if (!altMatch.Success)
			{
				return null;
			}

			// Altitude is stored as a rational, for example "1234/10", which gives 123.4. The
			// pattern allows no sign. Digits beyond the Int32 range make Convert.ToInt32 throw
			// OverflowException rather than return null.
			int num = Convert.ToInt32(altMatch.Groups[1].Value);
			int den = Convert.ToInt32(altMatch.Groups[2].Value);

			return (double)num / (double)den;
		}

		/// <summary>
		/// NULL if the GPS event id is invalid, otherwise the GPS event id.
		/// </summary>
		public static Nullable<UInt64> GpsEventId(this RawImage self)
		{
			string xml = LoadXml(self);
			if (xml == null)
			{
				return null;
			}

			Match eventMatch = ExtractEventId.Match(xml);
			if (!eventMatch.Success)
			{
				return null;
			}

			// The value is digits only. Anything above UInt64.MaxValue throws OverflowException.
			return Convert.ToUInt64(eventMatch.Groups[1].Value);
		}

		/// <summary>
		/// NULL if the IMU pitch value is invalid, otherwise the IMU pitch value.
		/// </summary>
		public static Nullable<double> ImuPitch(this RawImage self)
		{
			string xml = LoadXml(self);
			if (xml == null)
			{
				return null;
			}

			Match pitchMatch = ExtractPitch.Match(xml);
			if (!pitchMatch.Success)
			{
				return null;
			}

			return GetRational(pitchMatch);
		}

		/// <summary>
		/// NULL if the IMU roll value is invalid, otherwise the IMU roll value.
		/// </summary>
		public static Nullable<double> ImuRoll(this RawImage self)
		{
			string xml = LoadXml(self);
			if (xml == null)
			{
				return null;
			}

			Match rollMatch = ExtractRoll.Match(xml);
			if (!rollMatch.Success)
			{
				return null;
			}

			return GetRational(rollMatch);
		}

		/// <summary>
		/// NULL if the IMU yaw value is invalid, otherwise the IMU yaw value.
		/// </summary>
		public static Nullable<double> ImuYaw(this RawImage self)
		{
			string xml = LoadXml(self);
			if (xml == null)
			{
				return null;
			}

			Match yawMatch = ExtractYaw.Match(xml);
			if (!yawMatch.Success)
			{
				return null;
			}

			return GetRational(yawMatch);
		}

		/// <summary>
		/// Defines whether the IMU yaw is refered to True North or Magnetic North.
		/// </summary>
		public enum YawReference
		{
			/// <summary>
			/// Uncertain yaw reference
			/// </summary>
			Undefined,

			/// <summary>
			/// Yaw reference is True North
			/// </summary>
			TrueNorth
		}

		/// <summary>
		/// Returns a reference for the yaw meaning.
		/// </summary>
		public static Nullable<YawReference> ImuYawRef(this RawImage self)
		{
			string xml = LoadXml(self);
			if (xml == null)
			{
				return null;
			}

			Match yawRefMatch = ExtractYawRef.Match(xml);
			if (!yawRefMatch.Success)
			{
				return null;
			}

			// Only "T" maps to TrueNorth. Any other matched text, including an empty element,
			// gives Undefined.
			return yawRefMatch.Groups[1].Value == "T" ? YawReference.TrueNorth : YawReference.Undefined;
		}

		#region Private

		private static Regex ExtractTimeStamp = new Regex("<exif:GPSTimeStamp>(.+)<\\/exif:GPSTimeStamp>");

		/// <summary>
		/// The patterns match the XMP text literally and allow no whitespace inside an element.
		/// </summary>
		private static Regex ExtractLatitude = new Regex("<exif:GPSLatitude>(\\d+),(\\d+\\.\\d+)([NS])<\\/exif:GPSLatitude>");

		private static Regex ExtractLongitude = new Regex("<exif:GPSLongitude>(\\d+),(\\d+\\.\\d+)([EW])<\\/exif:GPSLongitude>");

		private static Regex ExtractAltitude = new Regex("<exif:GPSAltitude>(\\d+)\\/(\\d+)<\\/exif:GPSAltitude>");

		private static Regex ExtractEventId = new Regex("<aerialgps:GPSEventID>(\\d+)<\\/aerialgps:GPSEventID>");

		private static Regex ExtractPitch = new Regex("<aerialgps:GPSIMUPitch>(-?\\d+)\\/(\\d+)<\\/aerialgps:GPSIMUPitch>");

		private static Regex ExtractRoll = new Regex("<aerialgps:GPSIMURoll>(-?\\d+)\\/(\\d+)<\\/aerialgps:GPSIMURoll>");

		private static Regex ExtractYaw = new Regex("<aerialgps:GPSIMUYaw>(-?\\d+)\\/(\\d+)<\\/aerialgps:GPSIMUYaw>");

		private static Regex ExtractYawRef = new Regex("<aerialgps:GPSIMUYawRef>(.*)<\\/aerialgps:GPSIMUYawRef>");

		private static ConditionalWeakTable<RawImage, string> xmlCache = new ConditionalWeakTable<RawImage, string>();

		private static double GetRational(Match match)
		{
			// A zero denominator does not throw, because double division yields positive or
			// negative infinity, or NaN for 0/0. Pitch, roll and yaw allow a minus sign on the
			// numerator only.
			int num = Convert.ToInt32(match.Groups[1].Value);
			int den = Convert.ToInt32(match.Groups[2].Value);
			return (double)num / (double)den;
		}

		private static string LoadXml(RawImage image)
		{
			// The first read for each image is cached, including a null result. Later calls never
			// re-read the tag for that image. The cache holds the image weakly, so an entry goes
			// when its image is collected.
			if (xmlCache.TryGetValue(image, out string cached))
			{
				return cached;
			}

			string xml = image.GetTag(TagId.XmpPacket).StringValue;
			xmlCache.AddOrUpdate(image, xml);
			return xml;
		}

		private static (int, double) ExtractPositionMatches(Match match)
		{
			int wholeDegrees = Convert.ToInt32(match.Groups[1].Value);
			// Minutes are parsed with the invariant culture, so the '.' the pattern requires is
			// read as the decimal separator whatever the current culture.
			double minutes = Convert.ToDouble(match.Groups[2].Value, CultureInfo.InvariantCulture.NumberFormat);
			return (wholeDegrees, minutes);
		}

		#endregion Private
	}
}
