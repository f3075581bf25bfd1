using System;
using GARTARO.ImageSdk.CInterface;

namespace GARTARO.ImageSdk
{
	/// <summary>
	/// Represents a single stitching instance
	/// </summary>
	public class Stitching : IDisposable
	{
		//---vvv--- Dispose Pattern ---vvv---
		/// <summary>
		/// Constructs a new stitching object
		/// </summary>
		public Stitching()
		{
			// Each object owns one native stitcher. Every method passes this handle, so a fine
			// calibration set on one object applies only to that object's later stitches.
			mStitcher = CFunctions.CsC_CreateStitcher();
		}

		/// <summary>
		/// This is the finalizer path. It releases the native stitcher when Dispose was never
		/// called.
		/// </summary>
		~Stitching()
		{
			Dispose(false);
		}

		/// <summary>
		/// Finishes one use of the object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Release according to context.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Release runs the same way for disposing and finalizing, because the only resource
			// held is the native handle. The handle is cleared afterwards so the field never keeps
			// a deleted pointer.
			CFunctions.CsC_DeleteStitcher(mStitcher);
			mStitcher = IntPtr.Zero;
		}
		//---^^^--- Dispose Pattern ---^^^---

		/// <summary>
		/// Calculates the average luma value over the overlap region.
		/// Should be in default parameter range.
		/// </summary>
		/// <param name="image"> The image to consider. </param>
		/// <returns> Average luma value. </returns>
		public int CalculateAverageLumaForOverlap(RawImage image)
		{
			// The native call writes the average into result. On an error code ThrowIfError throws
			// and no value is returned.
			int result = 0;

			Sdk.ThrowIfError(CFunctions.CsC_CalculateAverageLumaForOverlap(mStitcher, image.mImageHandle, out result));

			return result;
		}

		/// <summary>
		/// Calculates the image-specific gain factors from the overlap. The gains can be used for gain compensation in the competitive stitching path.
		/// </summary>
		/// <param name="leftImage">The left image to consider.</param>
		/// <param name="rightImage">The right image to consider.</param>
		/// <param name="leftGain">The Gain factor for the left image.</param>
		/// <param name="rightGain">The Gain factor for the right image.</param>
		/// <returns>True if successful</returns>
		public bool CalculateGainForPas280Overlap(RawImage leftImage, RawImage rightImage, ref double leftGain, ref double rightGain)
		{
			// Both gains are written straight into the caller's variables. On error ThrowIfError
			// throws before the return, so true is the only value this method returns.
			Sdk.ThrowIfError(CFunctions.CsC_CalculateGainForPas280Overlap(mStitcher,
				leftImage.mImageHandle, rightImage.mImageHandle, out leftGain, out rightGain));

			return true;
		}

		/// <summary>
		/// Stitches a left and right image to one bitmap.
		/// Needs default parameters as input set which is validated otherwise.
		/// </summary>
		/// <param name="leftImage"> The left image to stitch left. </param>
		/// <param name="leftBitmap"> The left bitmap to stitch left. </param>
		/// <param name="rightImage"> The right image to stitch right. </param>
		/// <param name="rightBitmap"> The right bitmap to stitch right.</param>
		/// <param name="outputFocalLength"> The focal length calculated from the stitching process. 0 if stitching failed. </param>
		/// <param name="metrics"> Contains statistical informations of the stitching process. &lt;br/&gt;Mean VFoV diff: Vertical field of view difference of the images. &lt;br/&gt;Tie points Total: Total amount of identified tie points. &lt;br/&gt;Tie points accepted: Amount of accepted tie points. &lt;br/&gt; Tie points rejected: Amount of rejected tie points.</param>
		/// <returns> The resulting image as huge bitmap image. </returns>
		/// <exception cref="GARTARO.ImageSdk.InvalidArgumentException"> The defaults are invalid. </exception>
		/// <exception cref="GARTARO.ImageSdk.FailedOperationException"> Couldn't stitch the images. </exception>
		public HugeBitmapImage DoStitching(RawImage leftImage, IBitmapImage leftBitmap, RawImage rightImage, IBitmapImage rightBitmap, ref StitchingMetrics metrics, ref double outputFocalLength)
		{
			// Describes the left input for native code. Every format other than Rgb24 is declared
			// as 16 bits per sample. Samples per pixel and colour space are fixed for both inputs.
			CFunctions.CsC_BitmapImageRep leftRep = new CFunctions.CsC_BitmapImageRep()
				{
					Format = leftBitmap.Format.mRep,
					Width = leftBitmap.Width,
					Height = leftBitmap.Height,
					ByteSize = (uint)leftBitmap.ByteSize,
					BitsPerSample = leftBitmap.Format == BitmapFormat.Rgb24 ? (ushort)8 : (ushort)16,
					SamplesPerPixel = 3,
					ColorSpace = (uint)ColorSpace.sRGB
				};

			CFunctions.CsC_BitmapImageRep rightRep = new CFunctions.CsC_BitmapImageRep()
				{
					Format = rightBitmap.Format.mRep,
					Width = rightBitmap.Width,
					Height = rightBitmap.Height,
					ByteSize = (uint)rightBitmap.ByteSize,
					BitsPerSample = rightBitmap.Format == BitmapFormat.Rgb24 ? (ushort)8 : (ushort)16,
					SamplesPerPixel = 3,
					ColorSpace = (uint)ColorSpace.sRGB
				};

			// Starts empty. It goes to the native call and then to HugeBitmapImage as the
			// description of the stitched output.
			CFunctions.CsC_BitmapImageRep resRep = new CFunctions.CsC_BitmapImageRep();

			HugeBitmapImage result = null;

			// The allocator receives the output buffer from native code. After the call, its
			// pointer and size are read from mNativeReference0 and mNativeMemSize0.
			using (CFunctions.CsC_Allocator alloc = new CFunctions.CsC_Allocator(null))
			{
				// The input pointers are valid only inside these using blocks, so the native call
				// must stay nested within both.
				using (IIntPtrProvidable leftPtr = leftBitmap.GetIntPtr())
				{
					IntPtr leftInPtr = leftPtr.Ptr;
					using (IIntPtrProvidable rightPtr = rightBitmap.GetIntPtr())
					{
						IntPtr rightInPtr = rightPtr.Ptr;

						// Marks the allocator as using native memory before the call. The result
						// buffer is later released with CsC_FreeNativeMemory, either on failure or
						// when its NativeMemoryRef is released.
						alloc.mUsesNativeMemory = CFunctions.kTrue;

						try
						{
							CFunctions.CsC_StitchingMetrics metricsC = new CFunctions.CsC_StitchingMetrics();

							Sdk.ThrowIfError(CFunctions.CsC_Stitching(
								mStitcher,
								leftImage.mImageHandle, leftRep, leftInPtr,
								rightImage.mImageHandle, rightRep, rightInPtr,
								alloc, resRep, metricsC, ref outputFocalLength));

							// Metrics are copied only after a successful call, so after an
							// exception the caller's metrics keep their previous values.
							metrics.interrestPoints = metricsC.interrestPoints;
							metrics.acceptedTiePoints = metricsC.acceptedTiePoints;
							metrics.rejectedTiePoints = metricsC.rejectedTiePoints;
							metrics.lenRms = metricsC.lenRms;
							metrics.xRms = metricsC.xRms;
							metrics.yRms = metricsC.yRms;
						}
						catch (Exception e)
						{
							// A buffer the native side allocated before failing is freed here.
							// Only a non-zero size leads to a free.
							if (alloc.mNativeMemSize0 > 0)
							{
								CFunctions.CsC_FreeNativeMemory(alloc.mNativeReference0);
							}

							throw e;
						}

						// The releasing function below just consumes the IntPtr value without knowing anything about the currently executing object.
						// So when the NativeMemoryRef is released, it has no way of knowing that the bitmap behind is still alive.
						IntPtr memPtr = alloc.mNativeReference0;
						// The buffer now belongs to the returned image through NativeMemoryRef.
						// The lambda captures the copied pointer rather than alloc, which is
						// disposed when the using block ends.
						result = new HugeBitmapImage(
							new NativeMemoryRef(alloc.mNativeMemSize0,
							                    memPtr,
							                    () => CFunctions.CsC_FreeNativeMemory(memPtr)),
							resRep);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Performs a SkyPixel-capable stitching operation using C&amp;C and exposure control.
		/// </summary>
		/// <param name="leftImage"> The left image to stitch left. </param>
		/// <param name="leftBitmap"> The left bitmap to stitch left. </param>
		/// <param name="leftConfig"> User choices for gamma and lookup.&lt;br/&gt; Range: all conversion flags</param>
		/// <param name="rightImage"> The right image to stitch right. </param>
		/// <param name="rightBitmap"> The right bitmap to stitch right.</param>
		/// <param name="rightConfig"> Convert configuration of right image.&lt;br/&gt; Range: all conversion flags</param>
		/// <param name="outputFocalLength"> The focal length calculated from the stitching process. 0 if stitching failed. </param>
		/// <param name="metrics"> Contains statistical informations of the stitching process. &lt;br/&gt;Mean VFoV diff: Vertical field of view difference of the images. &lt;br/&gt;Tie points Total: Total amount of identified tie points. &lt;br/&gt;Tie points accepted: Amount of accepted tie points. &lt;br/&gt; Tie points rejected: Amount of rejected tie points.</param>
		/// <returns> The resulting image as huge bitmap image. </returns>
		/// <exception cref="GARTARO.ImageSdk.InvalidArgumentException"> The defaults are invalid. </exception>
		/// <exception cref="GARTARO.ImageSdk.FailedOperationException"> Couldn't stitch the images. </exception>
		public HugeBitmapImage DoStitching(RawImage leftImage, IBitmapImage leftBitmap, ConvertConfig leftConfig,
		                                   RawImage rightImage, IBitmapImage rightBitmap, ConvertConfig rightConfig,
		                                   ref StitchingMetrics metrics, ref double outputFocalLength)
		{
			// Same flow as the overload above. The only addition is that each image's
			// ConvertConfig flags are passed alongside it.
			CFunctions.CsC_BitmapImageRep leftRep = new CFunctions.CsC_BitmapImageRep()
			{
				Format = leftBitmap.Format.mRep,
				Width = leftBitmap.Width,
				Height = leftBitmap.Height,
				ByteSize = (uint)leftBitmap.ByteSize,
				BitsPerSample = leftBitmap.Format == BitmapFormat.Rgb24 ? (ushort)8 : (ushort)16,
				SamplesPerPixel = 3,
				ColorSpace = (uint)ColorSpace.sRGB
			};

			CFunctions.CsC_BitmapImageRep rightRep = new CFunctions.CsC_BitmapImageRep()
			{
				Format = rightBitmap.Format.mRep,
				Width = rightBitmap.Width,
				Height = rightBitmap.Height,
				ByteSize = (uint)rightBitmap.ByteSize,
				BitsPerSample = rightBitmap.Format == BitmapFormat.Rgb24 ? (ushort)8 : (ushort)16,
				SamplesPerPixel = 3,
				ColorSpace = (uint)ColorSpace.sRGB
			};

			CFunctions.CsC_BitmapImageRep resRep = new CFunctions.CsC_BitmapImageRep();

			HugeBitmapImage result = null;

			using (CFunctions.CsC_Allocator alloc = new CFunctions.CsC_Allocator(null))
			{
				using (IIntPtrProvidable leftPtr = leftBitmap.GetIntPtr())
				{
					IntPtr leftInPtr = leftPtr.Ptr;
					using (IIntPtrProvidable rightPtr = rightBitmap.GetIntPtr())
					{
						IntPtr rightInPtr = rightPtr.Ptr;

						alloc.mUsesNativeMemory = CFunctions.kTrue;

						try
						{
							CFunctions.CsC_StitchingMetrics metricsC = new CFunctions.CsC_StitchingMetrics();
							// Same sequence as CsC_Stitching. Only the per-image flags differ.
							Sdk.ThrowIfError(CFunctions.CsC_Stitching_CompensationControl(
								mStitcher,
								leftImage.mImageHandle, leftRep, leftInPtr, leftConfig.mFlags,
								rightImage.mImageHandle, rightRep, rightInPtr, rightConfig.mFlags,
								alloc, resRep, metricsC, ref outputFocalLength));

							metrics.interrestPoints = metricsC.interrestPoints;
							metrics.acceptedTiePoints = metricsC.acceptedTiePoints;
							metrics.rejectedTiePoints = metricsC.rejectedTiePoints;
							metrics.lenRms = metricsC.lenRms;
							metrics.xRms = metricsC.xRms;
							metrics.yRms = metricsC.yRms;
						}
						catch (Exception e)
						{
							if (alloc.mNativeMemSize0 > 0)
							{
								CFunctions.CsC_FreeNativeMemory(alloc.mNativeReference0);
							}

							throw e;
						}

						// The releasing function below just consumes the IntPtr value without knowing anything about the currently executing object.
						// So when the NativeMemoryRef is released, it has no way of knowing that the bitmap behind is still alive.
						IntPtr memPtr = alloc.mNativeReference0;
						result = new HugeBitmapImage(
							new NativeMemoryRef(alloc.mNativeMemSize0,
						                    memPtr,
						                    () => CFunctions.CsC_FreeNativeMemory(memPtr)),
							resRep);
					}
				}
			}

			return result;
		}


		/// <summary>
		/// Performs a SkyPixel-capable stitching operation using C&amp;C and exposure control (mean focal plane and disparity correction enabled).
		/// </summary>
		/// <param name="leftImage"> The left image to stitch left. </param>
		/// <param name="leftBitmap"> The left bitmap to stitch left. </param>
		/// <param name="leftConfig"> User choices for gamma and lookup.&lt;br/&gt; Range: all conversion flags</param>
		/// <param name="rightImage"> The right image to stitch right. </param>
		/// <param name="rightBitmap"> The right bitmap to stitch right.</param>
		/// <param name="rightConfig"> Convert configuration of right image.&lt;br/&gt; Range: all conversion flags</param>
		/// <param name="useMeanFocalPlane"> Use (True) or ignore (False) the mean focal plane calculation.</param>
		/// <param name="outputFocalLength"> The focal length calculated from the stitching process. 0 if stitching failed. </param>
		/// <param name="metrics"> Contains statistical informations of the stitching process. &lt;br/&gt;Mean VFoV diff: Vertical field of view difference of the images. &lt;br/&gt;Tie points Total: Total amount of identified tie points. &lt;br/&gt;Tie points accepted: Amount of accepted tie points. &lt;br/&gt; Tie points rejected: Amount of rejected tie points.</param>
		/// <returns> The resulting image as huge bitmap image. </returns>
		/// <exception cref="GARTARO.ImageSdk.InvalidArgumentException"> The defaults are invalid. </exception>
		/// <exception cref="GARTARO.ImageSdk.FailedOperationException"> Couldn't stitch the images. </exception>
		/// 
		public HugeBitmapImage DoPasPanaStitching(RawImage leftImage, IBitmapImage leftBitmap, ConvertConfig leftConfig,
                                   RawImage rightImage, IBitmapImage rightBitmap, ConvertConfig rightConfig,
				bool useMeanFocalPlane,
                                   ref StitchingMetrics metrics, ref double outputFocalLength)
		{
			// Same flow as DoStitching with ConvertConfig, plus the mean focal plane switch.
			CFunctions.CsC_BitmapImageRep leftRep = new CFunctions.CsC_BitmapImageRep()
			{
				Format = leftBitmap.Format.mRep,
				Width = leftBitmap.Width,
				Height = leftBitmap.Height,
				ByteSize = (uint)leftBitmap.ByteSize,
				BitsPerSample = leftBitmap.Format == BitmapFormat.Rgb24 ? (ushort)8 : (ushort)16,
				SamplesPerPixel = 3,
				ColorSpace = (uint)ColorSpace.sRGB
			};

			CFunctions.CsC_BitmapImageRep rightRep = new CFunctions.CsC_BitmapImageRep()
			{
				Format = rightBitmap.Format.mRep,
				Width = rightBitmap.Width,
				Height = rightBitmap.Height,
				ByteSize = (uint)rightBitmap.ByteSize,
				BitsPerSample = rightBitmap.Format == BitmapFormat.Rgb24 ? (ushort)8 : (ushort)16,
				SamplesPerPixel = 3,
				ColorSpace = (uint)ColorSpace.sRGB
			};

			CFunctions.CsC_BitmapImageRep resRep = new CFunctions.CsC_BitmapImageRep();

			HugeBitmapImage result = null;

			using (CFunctions.CsC_Allocator alloc = new CFunctions.CsC_Allocator(null))
			{
				using (IIntPtrProvidable leftPtr = leftBitmap.GetIntPtr())
				{
					IntPtr leftInPtr = leftPtr.Ptr;
					using (IIntPtrProvidable rightPtr = rightBitmap.GetIntPtr())
					{
						IntPtr rightInPtr = rightPtr.Ptr;

						alloc.mUsesNativeMemory = CFunctions.kTrue;

						try
						{
							CFunctions.CsC_StitchingMetrics metricsC = new CFunctions.CsC_StitchingMetrics();
							// The bool is handed over as 1 or 0.
							Sdk.ThrowIfError(CFunctions.CsC_PasPanaStitching_CompensationControl(
								mStitcher,
								leftImage.mImageHandle, leftRep, leftInPtr, leftConfig.mFlags,
								rightImage.mImageHandle, rightRep, rightInPtr, rightConfig.mFlags,
								useMeanFocalPlane ? 1 : 0,
								alloc, resRep, metricsC, ref outputFocalLength));

							metrics.interrestPoints = metricsC.interrestPoints;
							metrics.acceptedTiePoints = metricsC.acceptedTiePoints;
							metrics.rejectedTiePoints = metricsC.rejectedTiePoints;
							metrics.lenRms = metricsC.lenRms;
							metrics.xRms = metricsC.xRms;
							metrics.yRms = metricsC.yRms;
						}
						catch (Exception e)
						{
							if (alloc.mNativeMemSize0 > 0)
							{
								CFunctions.CsC_FreeNativeMemory(alloc.mNativeReference0);
							}

							throw e;
						}

						// The releasing function below just consumes the IntPtr value without knowing anything about the currently executing object.
						// So when the NativeMemoryRef is released, it has no way of knowing that the bitmap behind is still alive.
						IntPtr memPtr = alloc.mNativeReference0;
						result = new HugeBitmapImage(
							new NativeMemoryRef(alloc.mNativeMemSize0,
						                    memPtr,
						                    () => CFunctions.CsC_FreeNativeMemory(memPtr)),
							resRep);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Sets the fine calibration for stitching
		/// </summary>
		/// <param name="byteArray"> Fine calibration data. </param>
		/// <exception cref="GARTARO.ImageSdk.InvalidArgumentException"> byteArray is invalid. </exception>
		/// <exception cref="GARTARO.ImageSdk.FailedOperationException"> A system error occured. </exception>
		public void SetFineCalibration(byte[] byteArray)
		{
			try
			{
				// The array goes to native code as given and its contents are checked there. A
				// rejected array surfaces as an exception from ThrowIfError.
				Sdk.ThrowIfError(CFunctions.CsC_StitchingSetFineCalibration(mStitcher, byteArray));
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Gets the fine calibration data.
		/// </summary>
		/// <returns> Fine calibration data. </returns>
		/// <exception cref="GARTARO.ImageSdk.InvalidArgumentException"> The stitching object is invalid. </exception>
		/// <exception cref="GARTARO.ImageSdk.FailedOperationException"> Couldn't retrieve the fine calibration. </exception>
		public byte[] GetFineCalibration()
		{
			// Starts empty and is replaced in its slot by the native call. If the call fails, the
			// exception leaves before anything is returned.
			CFunctions.SafeArrayField byteArray = new CFunctions.SafeArrayField();

			try
			{
				Sdk.ThrowIfError(CFunctions.CsC_StitchingGetFineCalibration(mStitcher, byteArray));
			}
			catch (Exception e)
			{
				throw e;
			}

			return byteArray.ToBytes();
		}

		/// <summary>
		/// Gets the last result.
		/// </summary>
		/// <returns> The last result. </returns>
		public StitcherResult GetLastResult()
		{
			// Maps each native result code to its StitcherResult. Any code outside 0 to 11 is
			// reported as kStitcherNoResult, the same as code 0.
			switch (CFunctions.CsC_StitchingGetLastResult(mStitcher))
			{
				case 0 /* CsC_kStitchingNoResult */:
					return StitcherResult.kStitcherNoResult;
				case 1 /* CsC_kStitchingSuccess */:
					return StitcherResult.kStitcherSuccess;
				case 2 /* CsC_kStitchingInvalidParameter */:
					return StitcherResult.kStitcherInvalidParameter;
				case 3 /* CsC_kStitchingAborted */:
					return StitcherResult.kStitcherAborted;
				case 4 /* CsC_kStitchingInvalidCalibration */:
					return StitcherResult.kStitcherInvalidCalibration;
				case 5 /* CsC_kStitchingNotEnoughTiePoints */:
					return StitcherResult.kStitcherNotEnoughTiePoints;
				case 6 /* CsC_kStitchingAccuracyNotReached */:
					return StitcherResult.kStitcherAccuracyNotReached;
				case 7 /* CsC_kStitchingProcessingError */:
					return StitcherResult.kStitcherProcessingError;
				case 8 /* CsC_kStitchingNotEnoughFinePoints */:
					return StitcherResult.kStitcherNotEnoughFinePoints;
				case 9 /* CsC_kStitchingNoAccuracy */:
					return StitcherResult.kStitcherNoAccuracy;
					case 10 /* CsC_kStitchingReducedAccuracy */:
					return StitcherResult.kStitcherReducedAccuracy;
					case 11 /* CsC_kStitchingUsedLastFineRegistration */:
					return StitcherResult.kStitcherUsedLastFineRegistration;
				default:
					return StitcherResult.kStitcherNoResult;
			}
		}

		IntPtr mStitcher;
	}
}
