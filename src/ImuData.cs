using System;

namespace GARTARO.ImageSdk
{
   /// <summary>
   /// A struct holding information about an IMU module.
   /// The Image IMU data feature must be enabled in Capture One for the data to be present in the captured image
   /// </summary>
   public class ImuData
   {
      /// <summary>
      /// Degrees from north when yawRef is true north, otherwise just degrees from horizon.
      /// </summary>
      public Rational Yaw;
      /// <summary>
      /// Degrees above or below horizon. Positive values are below the horizon.
      /// </summary>
      public Rational Pitch;
      /// <summary>
      /// Degrees from horizon for the roll rotation of the IMU when module was activated. Positive values are counter-clockwise viewed from behind the camera.
      /// </summary>
      public Rational Roll;
      /// <summary>
      /// The reference for the yaw value. This value is true north if the camera is in Alt position with the optional GPS Kit installed, otherwise undefined.
      /// </summary>
      public YawReference YawRef;

      /// <summary>
      /// Only native value 1 means true north; every other value, including unknown ones, maps to
      /// Undefined.
      /// </summary>
      internal static YawReference FromCsCYawReference(int yawRef)
      {
         switch (yawRef)
         {
            case 1:
               return YawReference.TrueNorth;
         }
         return YawReference.Undefined;
      }
      /// <summary>
      /// Converts ImuData to a presentable string format
      /// </summary>
      public override String ToString()
      {
         return string.Format("Yaw: {0}� ({1}), Pitch: {2}�", Yaw.DecimalValue, YawRef, Pitch.DecimalValue)
                + string.Format(" & Roll: {0}�", Roll.DecimalValue);
      }

      internal static ImuData FromCsC(CInterface.CFunctions.CsC_ImuData raw)
      {
         return new ImuData()
         {
            Pitch = Rational.FromCsC(raw.Pitch),
            Roll = Rational.FromCsC(raw.Roll),
            Yaw = Rational.FromCsC(raw.Yaw),
            YawRef = FromCsCYawReference(raw.YawRef)
         };
      }
   }
}
