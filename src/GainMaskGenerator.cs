using System;

namespace GARTARO.ImageSdk
{
   /// <summary>
   /// Manages generation of a gain mask from an image
   /// </summary>
   public class GainMaskGenerator
   {
      /// <summary>
      /// Native generator handle, created in the constructor and released once by the finalizer.
      /// </summary>
      private IntPtr mPImpl = IntPtr.Zero;

      /// <summary>
      /// Default cnstructor 
      /// </summary>
      public GainMaskGenerator()
      {
         // Any native error here throws, so a constructed instance always holds a created handle.
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_Create(out mPImpl));
      }

      /// <summary>
      /// Releases the native generator when collected; no other release path exists, so the handle
      /// lives until finalization.
      /// </summary>
      ~GainMaskGenerator()
      {
         CInterface.CFunctions.CsC_GainMaskGen_Dealloc(mPImpl);
         mPImpl = IntPtr.Zero;
      }

      /// <summary>
      /// Sets the masking type. Affects what the output mask looks like.<br/>
      /// </summary>
      public void SetMaskingType(MaskingType type)
      {
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_SetMaskType(mPImpl, (int)type));
      }

      /// <summary>
      /// Returns the active masking type <see cref="MaskingType"/>
      /// </summary>
      /// <returns></returns>
      public MaskingType GetMaskingType()
      {
         int ret;
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_GetMaskType(mPImpl, out ret));
         return (MaskingType)ret;
      }

      /// <summary>
      /// Change the intensity of the generated gain mask. 
      /// Useful for very dirty/dusty sensors. Default is 1.0 (100%).
      /// </summary>
      public void SetScaleFactor(float scale)
      {
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_SetScaleFactor(mPImpl, scale));
      }
      /// <summary>
      /// Returns the sensitivity scaling factor
      /// </summary>
      public float GetScaleFactor()
      {
         float ret;
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_GetScaleFactor(mPImpl, out ret));
         return ret;
      }

      /// <summary>
      /// Set to true to enable a (slower) dust fix on the generated gain mask
      /// </summary>
      public void SetEnableDustFix(bool enable)
      {
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_SetEnableDustFix(mPImpl, enable));
      }
      /// <summary>
      /// Returns whether the dust fix option is enabled or not
      /// </summary>
      public bool GetEnableDustFix()
      {
         bool ret;
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_GetEnableDustFix(mPImpl, out ret));
         return ret;
      }

      /// <summary>
      /// Computes the gain mask from an image and stores result in gainMaskPath
      /// </summary>
      /// <param name="image">The image to compute the gain mask from</param>
      /// <param name="gainMaskPath">Path to a file to generate</param>
      public void ComputeGainMask(RawImage image, string gainMaskPath)
      {
         Sdk.ThrowIfError(CInterface.CFunctions.CsC_GainMaskGen_Compute(image.mImageHandle,
                     mPImpl,
                     gainMaskPath));
      }
   }
}
