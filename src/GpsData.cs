namespace GARTARO.ImageSdk
{
   /// <summary>
   /// Gps information block.
   /// </summary>
   public class GpsData
   {
      /// <summary>
      /// GPS Date/time format
      /// </summary>
      public GpsDateTimeComponents GpsDateTimeStamp;
      /// <summary>
      /// GPS Latitude (degrees)
      /// </summary>
      public int LatitudeDegrees;
      /// <summary>
      /// GPS latitude (minutes)
      /// </summary>
      public double LatitudeMinutes;
      /// <summary>
      /// GPS latitude sign: positive north, negative south.
      /// </summary>
      public int LatitudeSign;
      /// <summary>
      /// GPS Longitude (degrees)
      /// </summary>
      public int LongitudeDegrees;
      /// <summary>
      /// GPS Longitude (minutes)
      /// </summary>
      public double LongitudeMinutes;
      /// <summary>
      /// GPS longitude sign: positive east, negative west.
      /// </summary>
      public int LongitudeSign;
      /// <summary>
      /// GPS latitude in decimal degrees
      /// </summary>
      public double LatitudeAsDecimal { get { return LatitudeSign * (LatitudeDegrees + (LatitudeMinutes / 60.0)); } }
      /// <summary>
      /// GPS longitude in decimal degrees
      /// </summary>
      public double LongitudeAsDecimal { get { return LongitudeSign * (LongitudeDegrees + (LongitudeMinutes / 60.0)); } }
      /// <summary>
      /// GPS Altitude in meters
      /// </summary>
      public Rational AltitudeMeters;
      /// <summary>
      /// Converts GPS info to a presentable string format
      /// </summary>
      public override string ToString()
      {
         string output = "Lat: ";
         // Only a minus is written for negative signs; positive values get no prefix.
         if (LatitudeSign < 0)
            output += "-";

         output += string.Format("{0}�{1}', ", LatitudeDegrees, LatitudeMinutes);
         output += "Lon: ";

         if (LongitudeSign < 0)
            output += "-";

         output += string.Format("{0}�{1}', Alt: {2}m, Time: ", LongitudeDegrees, LongitudeMinutes, AltitudeMeters);
         output += GpsDateTimeStamp.ToString();
         return output;
      }

      internal static GpsData FromCsC(CInterface.CFunctions.CsC_GpsData raw)
      {
         return new GpsData()
         {
            GpsDateTimeStamp = GpsDateTimeComponents.FromCsC(raw.GpsDateTimeStamp),
            LatitudeDegrees = raw.LatitudeDegrees,
            LatitudeMinutes = raw.LatitudeMinutes,
            LatitudeSign = raw.LatitudeSign,
            LongitudeDegrees = raw.LongitudeDegrees,
            LongitudeMinutes = raw.LongitudeMinutes,
            LongitudeSign = raw.LongitudeSign,
            AltitudeMeters = Rational.FromCsC(raw.AltitudeMeters)
         };
      }
   }
}
