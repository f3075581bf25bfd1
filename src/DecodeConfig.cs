/*
 * Holds the decode flags for a raw image and passes them to the image's own decoding. Each setter
 * writes into this instance's flags and also returns a new config built from those flags, so calls
 * can be chained. Defaults turns on both black clamping and offset subtraction.
 */
using System;

namespace GARTARO.ImageSdk
{
   public class DecodeConfig
   {
      internal CInterface.CFunctions.CsC_DecodingFlags mFlags;
      internal DecodeConfig(DecodeConfig option, CInterface.CFunctions.CsC_DecodingFlags newFlags)
      {
         mFlags = newFlags;
      }
      public DecodeConfig()
      {
         mFlags = new CInterface.CFunctions.CsC_DecodingFlags();
      }
      /// <summary>
      /// Only kTrue counts as On; any other stored value reads as Off.
      /// </summary>
      public BlackClamp BlackClamp { get { return mFlags.BlackClamp == CInterface.CFunctions.kTrue ? BlackClamp.On : BlackClamp.Off; } }
      public DigitalOffset DigitalOffset { get { return mFlags.DigitalOffset == CInterface.CFunctions.kTrue ? DigitalOffset.Subtract : DigitalOffset.Keep; } }
      public DualExposureOutput dualExposureMode { get { return (DualExposureOutput)mFlags.dualExposureMode; } }
      public DecodeConfig SetDualExposureOutput(DualExposureOutput mode)
      {
         mFlags.dualExposureMode = (int)mode;
         return new DecodeConfig(this, mFlags);
      }
      public DecodeConfig BlackLeveling(BlackClamp clamp = BlackClamp.On, DigitalOffset digitalOffset = DigitalOffset.Subtract)
      {
         // The check runs before any flag is written, so a rejected combination leaves the config
         // unchanged.
         if (digitalOffset == DigitalOffset.Subtract && clamp == BlackClamp.Off)
         {
            throw new Exception("Black subtract can only be enabled on calibrated data (i.e. BlackClamp = true).");
         }
         mFlags.BlackClamp = (clamp == BlackClamp.On) ? CInterface.CFunctions.kTrue : CInterface.CFunctions.kFalse;
         mFlags.DigitalOffset = (digitalOffset == DigitalOffset.Subtract) ? CInterface.CFunctions.kTrue : CInterface.CFunctions.kFalse;
         return new DecodeConfig(this, mFlags);
      }
      /// <summary>
      /// Decoding itself is done by RawImage.Decode; allocFunction is passed through unchanged.
      /// </summary>
      public virtual SensorBayerOutput ApplyTo(RawImage image, Func<UInt32, byte[]> allocFunction = null)
      {
         return image.Decode(this, allocFunction);
      }
      public static DecodeConfig Defaults()
      {
         return new DecodeConfig().BlackLeveling(BlackClamp.On, DigitalOffset.Subtract);
      }
   }
}
