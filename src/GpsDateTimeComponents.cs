using System;
using System.Text;
using System.Globalization;

namespace GARTARO.ImageSdk
{
   /// <summary>
   /// Represents date and time for GPS
   /// </summary>
   public struct GpsDateTimeComponents
   {
      /// <summary>
      /// True if it has full representation of date and time
      /// </summary>
      public Boolean HasDate;
      /// <summary>
      /// Year
      /// </summary>
      public uint Year;
      /// <summary>
      /// Month
      /// </summary>
      public uint Month;
      /// <summary>
      /// Day
      /// </summary>
      public uint Day;
      /// <summary>
      /// Hours
      /// </summary>
      public int Hours;
      /// <summary>
      /// Minutes
      /// </summary>
      public int Minutes;
      /// <summary>
      /// Seconds
      /// </summary>
      public double Seconds;
      /// <summary>
      /// Whether these components are gps-time or utc-time
      /// </summary>
      public Boolean IsGpsTime;
      /// <summary>
      /// Returns current timespan
      /// </summary>
      /// <returns></returns>
      public TimeSpan ToTimeSpan()
      {
         // Whole seconds are truncated; the fraction becomes milliseconds, e.g. 12.3456 gives 12 s
         // and 345 ms.
         int sec = (int)Seconds;
         int millis = (int)((Seconds - sec) * 1000);
         // Hours and minutes past their normal range are carried over by TimeSpan rather than
         // rejected.
         return new TimeSpan(0, Hours, Minutes, sec, millis);
      }

      /// <summary>
      /// Returns datetime as datetime object
      /// </summary>
      /// <returns></returns>
      public DateTime? ToDateTime()
      {
         // Without a full date no DateTime can be built, so null is returned instead of guessing
         // one.
         if (!HasDate)
         {
            return null;
         }

         int sec = (int)Seconds;
         int millis = (int)((Seconds - sec) * 1000);

         // Always marked UTC, even when IsGpsTime is true; the values are not shifted. DateTime
         // throws on an invalid date such as month 0.
         return new DateTime((int)Year, (int)Month, (int)Day, Hours, Minutes, sec, millis, DateTimeKind.Utc);
      }
      /// <summary>
      /// Return the date and time as a short string, with colon separated components.
      /// </summary>
      /// <returns></returns>
      public override String ToString()
      {
         StringBuilder sb = new StringBuilder();
         if (this.HasDate)
         {
            sb.Append(this.Year.ToString("D4") + "-" +
                      this.Month.ToString("D2") + "-" +
                      this.Day.ToString("D2") + " ");
         }
         sb.Append(this.Hours.ToString("D2") + ":" +
                   this.Minutes.ToString("D2") + ":" +
                   this.Seconds.ToString("00.######", CultureInfo.InvariantCulture));
         sb.Append(this.IsGpsTime ? " (GPS Time)" : " (UTC Time)");
         return sb.ToString();
      }

      internal static GpsDateTimeComponents FromCsC(CInterface.CFunctions.CsC_GpsDateTimeComponents raw)
      {
         // Native flags are 1 for true; any other value reads as false.
         return new GpsDateTimeComponents()
         {
            HasDate = raw.HasDate == CInterface.CFunctions.kTrue,
            Year = raw.Year,
            Month = raw.Month,
            Day = raw.Day,
            Hours = raw.Hours,
            Minutes = raw.Minutes,
            Seconds = raw.Seconds,
            IsGpsTime = raw.IsGpsTime == CInterface.CFunctions.kTrue
         };
      }
   }
}
