using GARTARO.ImageSdk.CInterface;
using static GARTARO.ImageSdk.CInterface.CFunctions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;

namespace GARTARO.ImageSdk
{
	public class RawImage : IDisposable
	{
		/// <summary>
		/// Set only by the byte[] constructor. The caller's array stays pinned until Dispose, so
		/// the address handed to the native image stays valid.
		/// </summary>
		internal GCHandle mGcHandle;

		/// <summary>
		/// Each read calls into the native library. Width and Height each query both dimensions, so
		/// read them once into locals in hot code.
		/// </summary>
		public int Width => GetDimensions().Item1;

		public int Height => GetDimensions().Item2;

		/// <summary>
		/// Each read calls into the native library.
		/// </summary>
		public uint RawSensorWidth => GetRawSensorDimensions().Item1;

		public uint RawSensorHeight => GetRawSensorDimensions().Item2;

		/// <summary>
		/// This becomes null after Dispose.
		/// </summary>
		internal ImageHandle mImageHandle = null;

		#region C'tor / D'tor
		private RawImage() { }

		/// <summary>
		/// Create RawImage from buffer
		/// </summary>
		/// <param name="iiqFileBuffer">The buffer containing the IIQ image</param>
		public RawImage(byte[] iiqFileBuffer)
		{
			ImageHandle imageHandle = new ImageHandle();

			// Pinned so the GC cannot move the array while the native library holds its address.
			GCHandle bufferHandle = GCHandle.Alloc(iiqFileBuffer, GCHandleType.Pinned);
			try
			{
				// The cleanup delegate unpins only when creation fails. On success the pin is kept
				// in mGcHandle and freed in Dispose.
				Sdk.ThrowIfError(CFunctions.CsC_CreateImageFromBuffer(bufferHandle.AddrOfPinnedObject(), iiqFileBuffer.Length, imageHandle), () => { bufferHandle.Free(); });
			}
			catch (Exception ex)
			{
				throw ex;
			}
			CheckBoundary(imageHandle.boundaryCheck);

			mGcHandle = bufferHandle;
			mImageHandle = imageHandle;
		}
		#region low-level overload fpr use of Named Pipes via SharpNeedles
		/// <summary>
		/// The memory behind iiqFileBuffer belongs to the caller. Nothing here pins or frees it,
		/// and Dispose does not release it.
		/// </summary>
		public RawImage(IntPtr iiqFileBuffer, int bufferByteSize)
		{
			ImageHandle imageHandle = new ImageHandle();

			try
			{
				Sdk.ThrowIfError(CFunctions.CsC_CreateImageFromBuffer(iiqFileBuffer, bufferByteSize, imageHandle), null);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			CheckBoundary(imageHandle.boundaryCheck);

			mImageHandle = imageHandle;
		}
		#endregion

		/// <summary>
		/// Create RawImage from file
		/// </summary>
		/// <param name="iiqFilePath">Path to the IIQ image file</param>
		public RawImage(string iiqFilePath)
		{
			// Checked up front so a missing path surfaces as IOException rather than a native
			// error code.
			if (!File.Exists(iiqFilePath))
				throw new IOException("IIQ file does not exist! (" + iiqFilePath + ")");

			ImageHandle imageHandle = new ImageHandle();
			try
			{
				Sdk.ThrowIfError(CFunctions.CsC_CreateImageFromFile(iiqFilePath, imageHandle), null);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			CheckBoundary(imageHandle.boundaryCheck);

			mImageHandle = imageHandle;
		}

		#endregion
		//BAYER
		#region Public High Level API

		/// <summary>
		/// Returns <see cref="SensorBayerOutput"/> with options set in <paramref name="config"/>.
		/// The buffer can be allocated with the optional parameter <paramref name="allocFunction"/>.
		///
		/// Note that for every call to this method, a new buffer will be allocated. Therefore,
		/// to maximize memory efficiency, you should aim at only calling this method once per
		/// image. A major difference to the other API related methods is that you need
		/// to manage the <see cref="SensorBayerOutput"/> object manually and call dispose
		/// before you release the last reference to the object.
		/// <remarks>
		/// Since no ConvertConfig is given, this method wont be optimized and will keep extra payload that holds information on how to develop a bayer image
		/// </remarks>
		/// </summary>
		/// <param name="config">Decode options.</param>
		/// <param name="allocFunction">An optional memory allocation function.
		/// If present, it will be called once per memory block that is needed.
		/// The parameter is the byte size of the buffer that should be
		/// allocated; the return value is the allocated byte array, for
		/// instance <c>() => new byte[width * height * 2]</c>.</param>
		/// <returns>A <see cref="SensorBayerOutput"/> created from an IIQ buffer.</returns>
		
		public SensorBayerOutput Decode(DecodeConfig config, Func<uint, byte[]> allocFunction = null)
		{
			return DecodeBayerBuffer(config, allocFunction);
		}



		/// <summary>
		/// Takes a bayerBuffer param and processes it to a rgb image and mask if necessary. The buffer
		/// can be allocated with the optional parameter
		/// <paramref name="allocFunction"/>.
		///
		/// Use this method if you need more than one variation of
		/// images from the same RAW image. It allows you to decode the buffer once and process the image
		/// multiple times.
		/// </summary>
		/// <param name="config">How to convert the IIQ file. Leave empty for
		/// default settings.</param>
		/// <param name="computeMask">A bool determining if the function should output a mask or just the converted image.</param>
		/// <param name="outputFocalLength">Outputs the focal length.</param>
		/// <param name="allocFunction">An optional memory allocation function.
		/// If present, it will be called up to two times: Once for the RGB
		/// image, and optionally a second time if
		/// <paramref name="computeMask"/> is set to true. The parameter is
		/// the byte size of the buffer that should be allocated; the return
		/// value is the allocated byte array, for instance <c>() => new
		/// byte[width * height * 3]</c>.</param>
		/// <returns>A tuple with both the converted image and the mask image. If the mask was not requested, then the second item of the tuple is null</returns>
		public (IBitmapImage, IBitmapImage) ConvertFromBuffer(SensorBayerOutput bayerBuffer, ConvertConfig config , ref double outputFocalLength, bool computeMask = false, Func<uint,byte[]> allocFunction = null, bool useNativeMemory = false, bool waitForBusySDK = false)
		{
			//sanity check 
			if(useNativeMemory && (allocFunction != null || computeMask) ) { throw new ArgumentException("You cannot request use of native memory, while providing an allocFunction or outputMaskImage simultaniously"); }


			//convert the options
			using (CsC_Allocator allocator = new CsC_Allocator(allocFunction))
			{
				// With 1, the results come back as unmanaged blocks in mNativeReference0/1 instead
				// of buffers from allocFunction. That is why allocFunction and the mask are
				// rejected above.
				allocator.mUsesNativeMemory = useNativeMemory ? kTrue : kFalse;
				CsC_BitmapImageRep bitmapRep = new CsC_BitmapImageRep();
				CsC_BitmapImageRep maskRep = null;
				if (computeMask)
				{
					maskRep = new CsC_BitmapImageRep();
				}

				// The decoded buffer's own rep is passed along with its data, so the native step
				// sees the format the decode produced.
				CsC_BitmapImageRep previewRep = bayerBuffer.mImageRep;

				// These two flags are derived from what the decode step already did, so neither
				// step runs twice. Black subtraction is requested only if the buffer was not
				// black-subtracted, and clamping only if it was not clamp-calibrated. This writes
				// into the caller's config, which keeps the values after the call.
				config.mFlags.doRawBlackSubtract = bayerBuffer.bBlackSubtracted ? kFalse : kTrue;
				config.mFlags.doBlackClamp		 = bayerBuffer.bBlackClampCalibrated ? kFalse : kTrue;


				try
				{
					Sdk.ThrowIfError(CFunctions.CsC_ProcessFromBuffer(mImageHandle,
														  previewRep,
														  bayerBuffer.Data,
														  bayerBuffer.ByteSize,
														  config.mFlags, allocator,
														  bitmapRep,
														  maskRep,
														  ref outputFocalLength, waitForBusySDK));
				}
				catch (Exception ex)
				{
					// On failure only the first native block is freed here. Managed buffers from
					// allocFunction are left to the GC.
					if (allocator.mUsesNativeMemory == kTrue && allocator.mNativeReference0 != IntPtr.Zero)
					{
						CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
					}
					throw ex;
				}

				CheckBoundary(bitmapRep.boundaryCheck);

                IBitmapImage bitmapImage;
                if (!useNativeMemory)
                {
                    // Managed buffer index 0 holds the image and index 1 holds the mask.
                    bitmapImage = new BitmapImage(bitmapRep, CsC_Allocator.GetBufferWithIndex(allocator, 0));
                }
                else
                {
                    IntPtr memPtr = allocator.mNativeReference0;
                    // The lambda captures this exact pointer, so disposing the memory reference
                    // frees this block. From here on the returned image owns it.
                    bitmapImage = new HugeBitmapImage(new NativeMemoryRef(allocator.mNativeMemSize0, memPtr, () => CFunctions.CsC_FreeNativeMemory(memPtr)), bitmapRep);
                }

                if (computeMask)
				{
                    IBitmapImage mask;
                    if (!useNativeMemory)
                    {
                        mask = new BitmapImage(maskRep, CsC_Allocator.GetBufferWithIndex(allocator, 1));
                    }
                    else
                    {
                        IntPtr memPtr = allocator.mNativeReference1;
                        mask = new HugeBitmapImage(new NativeMemoryRef(allocator.mNativeMemSize0, memPtr, () => CFunctions.CsC_FreeNativeMemory(memPtr)), maskRep);
                    }


                    // Released only after every buffer has been taken out of the allocator.
                    CsC_Allocator.ReleaseAllocator(allocator);
					return (bitmapImage, mask);
				}
				else
				{
					CsC_Allocator.ReleaseAllocator(allocator);
					return (bitmapImage, null);
				}
			}
		}

        /// <summary>
        /// Converts the RAW image to a RGB Image.
        /// The buffer can be allocated with the optional parameter
        /// <paramref name="allocFunction"/>.
        ///
        /// Use this method if you need more than one variation of
        /// images from the same RAW image. It allows you to decode the buffer once and process the image
        /// multiple times.
        /// </summary>
        /// <param name="config">How to convert the IIQ file. Leave empty for
        /// default settings.</param>
        /// <param name="allocFunction">An optional memory allocation function.
        /// If present, it will be called once per memory block that is needed.
        /// The parameter is the byte size of the buffer that should be
        /// allocated; the return value is the allocated byte array, for
        /// instance <c>() => new byte[width * height * 2]</c>.</param>
        /// <returns>A BitmapImage created from an IIQ buffer.</returns>
        public IBitmapImage Convert(ConvertConfig config, Func<uint,byte[]> allocFunction = null, bool useNativeMemory = false)
		{
            // The focal length written here is discarded.
            double dummyOut = 0.0; //this parameter is only used internally via ´ConvertRawImageToRGB´
            return ConvertRawImageToRGB(config, false, ref dummyOut, allocFunction, useNativeMemory, waitForBusySDK: false).Item1;
        }


        /// <summary>
        /// Convert with output focal length
        /// </summary>
        /// <param name="config"></param>
        /// <param name="outputFocalLength"></param>
        /// <param name="allocFunction"></param>
        /// <returns></returns>
        public IBitmapImage Convert(ConvertConfig config, ref double outputFocalLength, Func<uint, byte[]> allocFunction = null, bool useNativeMemory = false)
        {
            return ConvertRawImageToRGB(config, false, ref outputFocalLength, allocFunction, useNativeMemory, waitForBusySDK: false).Item1;
        }
        /// <summary>
        /// Converts the RAW image to a RGB Image.
        /// The buffer can be allocated with the optional parameter
        /// <paramref name="allocFunction"/>.
        ///
        /// Use this method if you need more than one variation of
        /// images from the same RAW image. It allows you to decode the buffer once and process the image
        /// multiple times.
        /// </summary>
        /// <param name="config">How to convert the IIQ file. Leave empty for
        /// default settings.</param>
        /// <param name="maskImage">The output image of computed mask for detached lens controll.</param>
        /// <param name="allocFunction">An optional memory allocation function.
        /// If present, it will be called once per memory block that is needed.
        /// The parameter is the byte size of the buffer that should be
        /// allocated; the return value is the allocated byte array, for
        /// instance <c>() => new byte[width * height * 2]</c>.</param>
        /// <returns>A BitmapImage created from an IIQ buffer.</returns>
        public IBitmapImage Convert(ConvertConfig config, ref BitmapImage maskImage, ref double outputFocalLength, Func<uint, byte[]> allocFunction = null, bool useNativeMemory = false)
		{
			(IBitmapImage, IBitmapImage) returnValues = ConvertRawImageToRGB(config, true, ref outputFocalLength, allocFunction, useNativeMemory, waitForBusySDK: false);
			// computeMask is true here, so useNativeMemory must be false or ConvertRawImageToRGB
			// throws. The mask is therefore a BitmapImage, and the cast succeeds whenever a mask
			// was produced.
			maskImage = returnValues.Item2 as BitmapImage;
			return returnValues.Item1;
		}
		#endregion

		#region Raw conversion
		/// <summary>
		/// Converts the RAW image to a RGB Image.
		/// The buffer can be allocated with the optional parameter
		/// <paramref name="allocFunction"/>.
		///
		/// Use this method if you need more than one variation of
		/// images from the same RAW image. It allows you to decode the buffer once and process the image
		/// multiple times.
		/// </summary>
		/// <param name="config">How to convert the IIQ file. Leave empty for
		/// default settings.</param>
		/// <param name="computeMask">A bool determining if the function should output a mask or just the converted image.</param>
		/// <param name="allocFunction">An optional memory allocation function.
		/// If present, it will be called once per memory block that is needed.
		/// The parameter is the byte size of the buffer that should be
		/// allocated; the return value is the allocated byte array, for
		/// instance <c>() => new byte[width * height * 2]</c>.</param>
		/// <returns>A BitmapImage created from an IIQ buffer.</returns>
		internal (IBitmapImage, IBitmapImage) ConvertRawImageToRGB(ConvertConfig config, bool computeMask, ref double outputFocalLength, Func<uint, byte[]> allocFunction = null, bool useNativeMemory = false, bool waitForBusySDK = false)
		{

			//sanity check 
			if (useNativeMemory && (allocFunction != null || computeMask)) { throw new ArgumentException("You cannot request use of native memory, while providing an allocFunction or outputMaskImage simultaniously"); }

			//convert the options
			using (CsC_Allocator allocator = new CsC_Allocator(allocFunction))
			{
                // With 1, the results come back as unmanaged blocks in mNativeReference0/1 instead
                // of buffers from allocFunction. That is why allocFunction and the mask are
                // rejected above.
                allocator.mUsesNativeMemory = useNativeMemory ? kTrue : kFalse;
                CsC_BitmapImageRep bitmapRep = new CsC_BitmapImageRep();
				CsC_BitmapImageRep maskRep = null;
				if (computeMask)
				{
					maskRep = new CsC_BitmapImageRep();
				}

				// Black levelling is split between the two native steps. The decode clamps and
				// keeps the digital offset, and the conversion below then subtracts black without
				// clamping again. Keep these settings and the two flags that follow in agreement.
				var decodeConfig = new DecodeConfig();
				decodeConfig.mFlags.dualExposureMode = config.mFlags.dualExposureOutput;
				decodeConfig.BlackLeveling(BlackClamp.On, DigitalOffset.Keep);

				// This writes into the caller's config, which keeps the values after the call.
				config.mFlags.doRawBlackSubtract = kTrue;
				config.mFlags.doBlackClamp = kFalse;


				try
				{
					Sdk.ThrowIfError(CFunctions.CsC_ProcessFromFileToRGB(mImageHandle,
														  decodeConfig.mFlags,
														  config.mFlags,
														  allocator,
														  bitmapRep,
														  maskRep, 
														  ref outputFocalLength, waitForBusySDK));
				} 
				catch (Exception ex)
				{
					// On failure only the first native block is freed here. Managed buffers from
					// allocFunction are left to the GC.
					if (allocator.mUsesNativeMemory == kTrue && allocator.mNativeReference0 != IntPtr.Zero)
					{
						CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0);
					}
					throw ex;
				}

				CheckBoundary(bitmapRep.boundaryCheck);

				IBitmapImage bitmapImage;
				if(!useNativeMemory)
				{
					// Managed buffer index 0 holds the image and index 1 holds the mask.
					bitmapImage = new BitmapImage(bitmapRep, CsC_Allocator.GetBufferWithIndex(allocator, 0));
				}
				else
				{
					IntPtr memPtr = allocator.mNativeReference0;
					// The lambda captures this exact pointer, so disposing the memory reference
					// frees this block. From here on the returned image owns it.
					bitmapImage = new HugeBitmapImage(new NativeMemoryRef(allocator.mNativeMemSize0,memPtr, ()=> CFunctions.CsC_FreeNativeMemory(memPtr)), bitmapRep);
				}

				if (computeMask)
				{
					IBitmapImage mask;
					if (!useNativeMemory)
					{
						mask = new BitmapImage(maskRep, CsC_Allocator.GetBufferWithIndex(allocator, 1));
					}
					else
					{
						IntPtr memPtr = allocator.mNativeReference1;
						mask = new HugeBitmapImage(new NativeMemoryRef(allocator.mNativeMemSize0, memPtr, () => CFunctions.CsC_FreeNativeMemory(memPtr)), maskRep);
					}


					// Released only after every buffer has been taken out of the allocator.
					CsC_Allocator.ReleaseAllocator(allocator);
					return (bitmapImage, mask);
				}
				else
				{
					CsC_Allocator.ReleaseAllocator(allocator);
					return (bitmapImage, null);
				}
			}
		}

        #endregion

        #region Sharpness Metric

        /// <summary>
        /// Compute sharpness metric on a Region Of Interest (ROI). No effect on internal buffers.
        /// Range of ROI values may be different from 0 to 100.
        /// The score is bounded [0,100]. A score of 100 is sharp.
        /// sharpnessScore = 100-100*(minScore/demosaicNoiseThr); minScore &lt;= demosaicNoiseThr.
        /// Slope for sigmoid function mapping {scores->percentiles} = 1.55 at 50% percentile.
        /// Larger values of slope make more abrupt transitions from blur to sharp.
        /// Larger values of demosaicNoiseThr centers the percentile curve at higher sharpness score.
        /// 
        /// This method takes an optional argument for generating a heatmap. If the heatmap is requested, the actionscale and roi-scale is automatically determined.
        /// If left null, the value parameters are inferred from the sensor input.
        /// The colormap used on the heatmap is a simple 5-value colorscale ranging from black (fully sharp) to red (fully not sharp)
        /// </summary>
        /// <param name="regionOfInterest">A <see cref="Rect"/>object that specifies the region of interest of the image</param>
        /// <param name="sparams">An instance of <see cref="SharpnessMetricParams"/> containing configuration data on how the sharpness metric should behave</param>
        /// <param name="allocFunction">An optional memory allocation function.
        /// If present, it will be called once per memory block that is needed. The inner <see cref="BitmapImage"/> section in the returned <see cref="SharpnessMetricOutput"/> depends on custom allocations if requested
        /// The parameter is the byte size of the buffer that should be
        /// allocated; the return value is the allocated byte array, for
        /// instance <c>() => new byte[width * height * 2]</c>.</param>
        /// <returns>A class with all metrics for that region.</returns>
        public SharpnessMetricOutput ComputeSharpnessOnRegion(Rect regionOfInterest, SharpnessMetricParams sparams, Func<uint, byte[]> allocFunction = null)
        {
            using (CsC_Allocator allocator = new CsC_Allocator(allocFunction))
            {
                // The heat map, when produced, always lives in managed memory.
                allocator.mUsesNativeMemory = kFalse;
                // A null rep is passed when no heat map is requested.
                CsC_BitmapImageRep sharpnessHeatMap = null;
                if (sparams.outputSharpnessHeatMap)
                {
                    sharpnessHeatMap = new CsC_BitmapImageRep();
                }

                //Convert the settings origins to canvas coordinate system
                sparams.mFlags.roi.x = regionOfInterest.X;
                sparams.mFlags.roi.y = regionOfInterest.Y;
                // The width and height are narrowed to uint for the native ROI struct.
                sparams.mFlags.roi.width = (uint)regionOfInterest.Width;
                sparams.mFlags.roi.height = (uint)regionOfInterest.Height;

                SharpnessMetricOutput output = new SharpnessMetricOutput();

                Sdk.ThrowIfError(CFunctions.CsC_ComputeSharpnessOnRegion(
                                     mImageHandle,
                                     allocator,
                                     sharpnessHeatMap,
                                     sparams.mFlags,
                                     output.mFlags));

                if (sparams.outputSharpnessHeatMap)
                {
                    CheckBoundary(sharpnessHeatMap.boundaryCheck);
                    // The heat map is the only buffer, so it sits at index 0.
                    output.sharpnessHeatMap = new BitmapImage(sharpnessHeatMap, CsC_Allocator.GetBufferWithIndex(allocator, 0));
                    CsC_Allocator.ReleaseAllocator(allocator);
                }
                return output;
            }
        }

        /// <summary>
        /// Used internally for the detached lens control
        /// </summary>
        /// <param name="radius"> - in px units</param>
        public void SetRoundCornerRadius(int radius)
        {
            Sdk.ThrowIfError(CFunctions.CsC_SetRoundCornerRadius(mImageHandle, radius));
        }


        #endregion

        /// <summary>
        /// Used internally for the detached lens control
        /// </summary>
        /// <param name="valueInFstops">true, return in fstop value. False, return in T-Number</param>
        public double GetExposureLevelAsInFirmware(bool valueInFstops)
        {
            double relative;
            // valueInFstops is passed to the native call as 1 or 0.
            Sdk.ThrowIfError(
                CFunctions.CsC_GetExposureLevelAsInFirmware(
                    mImageHandle,
                    out relative,
                    valueInFstops ? 1 : 0)
                );
            return relative;
        }
        // Tag API.
        #region Tag API
        public ImageTag GetTag(TagId tagId)
        {
            // The tag holds this image's native handle.
            ImageTag ret = new ImageTag
            {
                mHandle = mImageHandle,
                mTagId = (ushort) tagId.Id,
                mTagType = tagId.Type,
            };
            try
            {
                switch (tagId.Type)
                {
                    // Tiff and Exif tags are read through the TIFF tag call, while Capture tags
                    // use a separate call. Any other type is rejected before anything native runs.
                    case TagType.Tiff:
                    case TagType.Exif:
                        Sdk.ThrowIfError(
                            CFunctions.CsC_GetTiffTag(
                                mImageHandle,
                                ret.mTagId,
                                out ret.mType,
                                out ret.mCount,
                                out ret.mValue,
                                out ret.mBytes
                                )
                            );
                        break;
                    case TagType.CaptureTag:
                        Sdk.ThrowIfError(
                            CFunctions.CsC_GetCaptureTag(
                                mImageHandle,
                                ret.mTagId,
                                out ret.mType,
                                out ret.mCount,
                                out ret.mValue,
                                out ret.mBytes
                                )
                            );
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("The image tag Type is not supported! Valid types are Tiff, Exif and IxdeVik tags");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // A successful read that has zero count or zero bytes is reported as not found, rather
            // than returned as an empty tag.
            if (ret.Count == 0 || ret.mBytes == 0)
            {
                throw new TagNotFoundException(String.Format("Tag ({0}) was not found", tagId.Id));
            }
            return ret;
        }

        public bool TagExists(TagId tagId)
        {
            int ret = 0;
            ImageTag imageTag = new ImageTag
            {
                mHandle = mImageHandle,
                mTagId = (ushort) tagId.Id,
                mTagType = tagId.Type,
            };
            switch (tagId.Type)
            {
                case TagType.Tiff:
                case TagType.Exif:
                    ret = CFunctions.CsC_GetTiffTag(
                        mImageHandle,
                        imageTag.mTagId,
                        out imageTag.mType,
                        out imageTag.mCount,
                        out imageTag.mValue,
                        out imageTag.mBytes);
                    break;
                case TagType.CaptureTag:
                    ret = CFunctions.CsC_GetCaptureTag(
                        mImageHandle,
                        imageTag.mTagId,
                        out imageTag.mType,
                        out imageTag.mCount,
                        out imageTag.mValue,
                        out imageTag.mBytes);
                    break;
                default:
                        throw new ArgumentOutOfRangeException("The image tag Type is not supported! Valid types are Tiff, Exif and IxdeVik tags");
            }
            // Results 0 and 14 are not thrown here; any other nonzero result throws. Whether the
            // tag exists is then decided by the count alone.
            if (ret != 0 && ret != 14)
            {
                try
                {
                    Sdk.ThrowIfError(ret);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return imageTag.mCount != 0;
        }

        #endregion

        public BitmapImage GetPreview()
        {
            using (CsC_Allocator allocator = new CsC_Allocator(null))
            {
                CsC_BitmapImageRep previewImgRep = new CsC_BitmapImageRep();
                try
                {
                    Sdk.ThrowIfError(
                        CFunctions.CsC_GetPreview(
                            mImageHandle,
                            allocator,
                            previewImgRep
                        )
                    );
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                CheckBoundary(previewImgRep.boundaryCheck);
                // This takes the single buffer and releases the allocator in one step.
                return new BitmapImage(previewImgRep, CsC_Allocator.GetAndReleaseBufferFor(allocator));
            }
        }

        internal SensorBayerOutput DecodeBayerBuffer(DecodeConfig decodeConfig, Func<uint, byte[]> allocFunction = null, ConvertConfig convertConfig = null)
        {
            using (CsC_Allocator allocator = new CsC_Allocator(allocFunction))
            {
                CsC_BitmapImageRep imgRep = new CsC_BitmapImageRep();
                try
                {
                    // The converting flags are optional; null is passed when no convertConfig is
                    // given.
                    CsC_ConvertingFlags convertingFlags = null;
                    if (convertConfig != null) convertingFlags = convertConfig.mFlags;
                    Sdk.ThrowIfError(
                        CFunctions.CsC_DecodeToBuffer(
                            mImageHandle,
                            decodeConfig.mFlags,
                            convertingFlags,
                            allocator,
                            imgRep
                        )
                    );
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                CheckBoundary(imgRep.boundaryCheck);

                int offsetX;
                int offsetY;
                try
                {
                    // The exposed offsets place the rendered area on the sensor canvas. For
                    // example, offsets (40, 24) with Width 100 and Height 80 give a rect covering
                    // x 40 to 140 and y 24 to 104.
                    Sdk.ThrowIfError(CFunctions.CsC_GetExposedOffsets(mImageHandle, out offsetX, out offsetY));
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                Rect canvasToRenderedSensorArea = new Rect()
                {
                    X = offsetX,
                    Y = offsetY,
                    Width = this.Width,
                    Height = this.Height,
                };

                var sbo = new SensorBayerOutput(imgRep, CsC_Allocator.GetAndReleaseBufferFor(allocator), canvasToRenderedSensorArea);
                // These two flags record which black steps the decode applied. ConvertFromBuffer
                // reads them to decide what the conversion still has to do.
                sbo.bBlackSubtracted = decodeConfig.DigitalOffset == DigitalOffset.Subtract;
                sbo.bBlackClampCalibrated = decodeConfig.BlackClamp == BlackClamp.On;

                return sbo;
            }
        }

        internal (IBitmapImage, IBitmapImage) ProcessWithFlags(
            ConvertConfig convertConfig,
            ref double outputFocalLength,
            Func<uint, byte[]> allocFunction = null,
            bool computeMask = false,
            bool waitForBusySDK = false,
            bool useNativeMemory = false)
        {
            DecodeConfig decodeConfig = new DecodeConfig();
            // The same allocFunction serves both the decode buffer and the conversion buffers, so
            // it can be called three times or more.
            var sbo = DecodeBayerBuffer(decodeConfig, allocFunction, convertConfig);
            var ret = ConvertFromBuffer(sbo, convertConfig, ref outputFocalLength, computeMask, allocFunction, useNativeMemory, waitForBusySDK);
            // The Bayer buffer is needed only during conversion. The returned images come from a
            // separate allocator, so the buffer is disposed here.
            sbo.Dispose();
            return ret;
        }

        #region Get Information about the image
        private (int, int) GetDimensions()
        {
            int width = 0;
            int height = 0;
            try
            {
                Sdk.ThrowIfError(
                    CFunctions.CsC_GetDimensions(
                        mImageHandle,
                        out width,
                        out height
                        )
                    );
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return (width, height);
        }


        /// <summary>
        /// Unlike Width and Height, the canvas size depends on the conversion flags in config.
        /// </summary>
        public (int, int) GetCanvasDimensions(ConvertConfig config)
        {
            int height = 0;
            int width = 0;


            try
            {
                Sdk.ThrowIfError(
                CFunctions.CsC_GetCanvasSize(
                        mImageHandle,
                        config.mFlags,
                        out width,
                        out height));

            }
            catch (Exception ex)
            {
                throw ex;
            }


            return (width, height);
        }

        private (uint, uint) GetRawSensorDimensions()
        {
            uint width = 0;
            uint height = 0;
            try
            {
                Sdk.ThrowIfError(
                    CFunctions.CsC_GetRawSensorDimensions(
                        mImageHandle,
                        out width,
                        out height
                        )
                    );
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return (width, height);
        }
        #endregion
        /// <summary>
        /// Every struct filled by the native layer carries a marker field, and it must equal this
        /// exact constant. Any other value means the managed and native struct layouts disagree, so
        /// nothing else read from that struct can be relied on. The check must run before any other
        /// field of the struct is used.
        /// </summary>
        private void CheckBoundary(uint value)
        {
            if (value != 0xFACEC0DE)
            {
                throw new AbiBoundaryInconsistencyException("The bridging to C layer yielded inconsistent data structs.");
            }
        }

        public string GetXmpPacket()
        {
            using (CsC_Allocator allocator = new CsC_Allocator(null))
            {
                // We explicitly want to access the native memory
                allocator.mUsesNativeMemory = kTrue;

                // If the call fails, the callback frees the native block before the exception is
                // raised.
                Sdk.ThrowIfError(CFunctions.CsC_GetXmpPacket(mImageHandle, allocator),() => { CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0); });

                // The native block is freed when this reference is disposed, after its bytes have
                // been copied to a managed array.
                using(NativeMemoryRef memory = new NativeMemoryRef(allocator.mNativeMemSize0, allocator.mNativeReference0, ()=> { CFunctions.CsC_FreeNativeMemory(allocator.mNativeReference0); }))
                {
                    return System.Text.Encoding.UTF8.GetString(memory.ToArray());
                }
            }
        }

		public GpsData GetGpsData()
		{
			CsC_GpsData gpsDataStruct = new CsC_GpsData();
			int result = CFunctions.CsC_GetGpsData(mImageHandle, gpsDataStruct);
			// Result 20 is returned as null rather than thrown. Any other nonzero result throws.
			if (result == 20)
				return null;
			else
			{
				try
				{
					Sdk.ThrowIfError(result);
				}
				catch (SdkException e)
				{
					throw e;
				}
				return GpsData.FromCsC(gpsDataStruct);
			}
		}
		public Histogram GetRawHistogramData()
        {
			using (CsC_Allocator allocator = new CsC_Allocator(null))
			{
				CsC_RawHistogramData rawHistogram = new CsC_RawHistogramData();
				Sdk.ThrowIfError(CFunctions.CsC_GetRawHistogramData(mImageHandle, rawHistogram, allocator));

				// The layout is fixed at 512 bins and 4 channels. 512 * 2 * 2 = 2048 elements are
				// copied from the native data pointer.
				Histogram histo = new Histogram(512, HistogramType.RGB_L, 4);
				Marshal.Copy(rawHistogram.data, histo.Data, 0, 512 * 2 * 2);
				return histo;
			}
			
        }
		/// <summary>
		/// Set Gain Masking For Raw Image
		/// 
		/// You can either have a gain mask, offset mask or both configured on a rawimage on a per-image basis. 
		/// </summary>
		/// <param name="mask"></param>
		public void SetGainMask(Masking mask)
		{
			// The gain and offset masks are set through separate calls, so an image can carry one
			// or both.
			Sdk.ThrowIfError(CFunctions.CsC_RawImage_SetGainMask(mImageHandle, mask.mIceMaskingHandle));
		}


		/// <summary>
		/// Set Offset Masking For Raw Image
		/// 
		/// You can either have a gain mask, offset mask or both configured on a rawimage on a per-image basis. 
		/// </summary>
		/// <param name="mask"></param>
		public void SetOffsetMask(Masking mask)
		{
			Sdk.ThrowIfError(CFunctions.CsC_RawImage_SetOffsetMask(mImageHandle, mask.mIceMaskingHandle));
		}

		/// <summary>
		/// Histogram Function
		/// Used to ask the SDK to return a histogram
		/// </summary>
		/// <param name="stage">Output, Raw or uncooked image data. Raw is the image data on the sensor without any factory corrections</param>
		/// <param name="numBin">Amount of bins the histogram. This value can be between 64 and 1024</param>
		/// <returns>true if the request succeeded. False if the given StageType have been requested previously</returns>
		public bool RequestHistogram(HistogramStage stage, int numBin = 512)
        {
			return CFunctions.CsC_RequestHistogram(mImageHandle, (int)stage, numBin);
        }

		/// <summary>
		/// Histogram Function
		/// Used to ask the SDK to stop computing the given Histogram requested if it is no longer used.
		/// This frees up resources that is no longer needed
		/// </summary>
		/// <param name="stage">type of Histogram to which the SDK should stop computing</param>
		/// <returns>True if the request succeeded and the histogram was requested. False if the histogram was not requested prior to this call</returns>
		public bool RemoveHistogram(HistogramStage stage)
		{
			return CFunctions.CsC_RemoveHistogram(mImageHandle, (int)stage);
		}

		/// <summary>
		/// Histogram Function
		/// </summary>
		/// <param name="hist">Returns a null value for the Histogram if not found</param>
		/// <param name="stage">Output, Raw or uncooked image data. Raw is the image data on the sensor without any factory corrections</param>
		/// <param name="cummulative">Normal histogram or Cummulative distribution</param>
		/// <returns>True if found, false if not found</returns>
		public bool GetHistogramStage(out Histogram hist, HistogramStage stage, bool cummulative = false)
		{
			int type = 0, numBin = 0, numChannel = 0;
			// The info is queried first to size the Histogram. A type of 0 counts as no histogram.
			if (CFunctions.CsC_GetHistogramInfo(mImageHandle, (int)stage, out type, out numBin, out numChannel))
			{
				if (type != 0)
				{
					hist = new Histogram(numBin, (HistogramType)type, numChannel);
					// The histogram's own byte size is passed, which bounds the native copy. If
					// the copy fails, the object is dropped and hist ends as null.
					if (CFunctions.CsC_GetHistogramData(mImageHandle, (int)stage, hist.Data, hist.GetDataSizeBytes(), cummulative))
						return true;

				}
			}

			hist = null;
			return false;
		}

		public int? GetGpsEventId()
		{
			int gpsEventId = 0;
			int result = CFunctions.CsC_GetGpsEventId(mImageHandle, out gpsEventId);
			// Result 20 is returned as null rather than thrown. Any other nonzero result throws.
			if (result == 20)
				return null;
			else
			{
				try
				{
					Sdk.ThrowIfError(result);
				}
				catch (SdkException e)
				{
					throw e;
				}
				return gpsEventId;
			}
		}

		public ImuData GetImuData()
		{
			CsC_ImuData imuDataStruct = new CsC_ImuData();
			int result = CFunctions.CsC_GetImuData(mImageHandle, imuDataStruct);
			// Result 20 is returned as null rather than thrown. Any other nonzero result throws.
			if (result == 20)
				return null;
			else
			{
				try
				{
					Sdk.ThrowIfError(result);
				}
				catch (Exception ex)
				{
					throw ex;
				}
				return ImuData.FromCsC(imuDataStruct);
			}
		}

		public ConvertConfig GetConvertConfig(ref bool error)
		{
			ConvertConfig cc = new ConvertConfig();
			error = false;

			MetaDataBase rawMetadata = new MetaDataBase(this);
			// The settings are stored as a serialized string at the XMP path that WriteAsIiq
			// writes.
			MetaObject convertconfigNode = rawMetadata.GetObject("xmp:processing:convertconfig");

			string xmp = convertconfigNode.GetString(ref error);

			// If the node cannot be read, a default ConvertConfig is returned and error stays
			// true.
			if (error) return cc;

            cc = ConvertConfig.Deserialize(xmp);

			return cc;
		}

		public Color PickWhiteBalanceGain(ConvertConfig config, Point2D point, int radius)
		{
			CsC_Color color = new CsC_Color();

			CsC_Point2D c_point = new CsC_Point2D();
			c_point.x = point.x;
			c_point.y = point.y;
			// The color channels are narrowed from double to float below.
			Sdk.ThrowIfError(CFunctions.CsC_PickWhiteBalanceGain(mImageHandle, config.mFlags, c_point, radius, color));

			return new Color((float)color.Red, (float)color.Green, (float)color.Blue);
		}

		/// <summary>
		/// Convert the rawimage to a cs bitmap rep struct for writing images
		/// </summary>
		/// <param name="bitmap"></param>
		/// <returns></returns>
		private CsC_BitmapImageRep IBitmapImage_To_CsC_BitmapImageRep(IBitmapImage bitmap)
		{
			CsC_BitmapImageRep bitmapRep = new CsC_BitmapImageRep();
			bitmapRep.Format = bitmap.Format.mRep;
			bitmapRep.Width = bitmap.Width;
			bitmapRep.Height = bitmap.Height;
			bitmapRep.ByteSize = bitmap.ByteSize;
			bitmapRep.BitsPerSample = (ushort)bitmap.BitsPerSample;
			bitmapRep.SamplesPerPixel = (ushort)bitmap.SamplesPerPixel;

			Rect sourceCrop = bitmap.SourceCrop;
			bitmapRep.SourceCrop.x = sourceCrop.X;
			bitmapRep.SourceCrop.y = sourceCrop.Y;
			bitmapRep.SourceCrop.width = (uint)sourceCrop.Width;
			bitmapRep.SourceCrop.height = (uint)sourceCrop.Height;

			bitmapRep.ColorSpace = (uint) bitmap.ColorSpace;
			// A non-positive stride is treated as unknown, and rows are assumed tightly packed.
			// Width is multiplied by bits and divided by 8 before the samples are multiplied in.
			// For example, 100 px at 16 bits with 3 samples gives 100*16/8*3 = 600 bytes, and 101
			// px at 12 bits truncates 151.5 down to 151, then times 3 gives 453.
			if (bitmap.Stride <= 0)
			{
				bitmapRep.Stride = bitmapRep.Width * bitmapRep.BitsPerSample / 8 * bitmapRep.SamplesPerPixel;
			}
			else
			{
				bitmapRep.Stride = bitmap.Stride;
			}
			return bitmapRep;
		}

        /// <summary>
        /// Write a TIFF image from the imported raw image
        /// </summary>
        /// <param name="filename">the filename you wish to have your image saveed at.</param>
        /// <param name="bitmap">a <see cref="IBitmapImage"/> with a filter raw image buffer</param>
        /// <param name="db">a <see cref="MetaDataBase"/> containing the tags you wish to write to the image</param>
        /// <param name="config">a <see cref="TiffConfig"/> containing the configuration you wish to apply to the image prior to writing</param>
        /// <returns></returns>
        public bool WriteAsTiff(string filename, IBitmapImage bitmap, MetaDataBase db, TiffConfig config){
            
            // convert pins managed parts of the config and records their handles in the list. They
            // must stay pinned until the native writer returns.
            CsC_TiffConfig TiffConfigConvert = config.convert(out List<GCHandle> tiffConfigGarbageList);
            CsC_BitmapImageRep bitmapRep = IBitmapImage_To_CsC_BitmapImageRep(bitmap);

            using ScopedCleanup cleanup = new ScopedCleanup(()=>{
                //Free the garbage collected regions after the C function calls returns
                    foreach(GCHandle gcHandle in tiffConfigGarbageList) gcHandle.Free();
            });

            //by declaring below function using this, we ensure that the boh handle is kept alive with the GC until the unsafe PInvoke call has returned
            using (IIntPtrProvidable providable = bitmap.GetIntPtr())
            {
                // Passing the metadata handle writes its tags into the file.
                Sdk.ThrowIfError(CFunctions.CsC_TiffWriter(filename, mImageHandle, bitmapRep, providable.Ptr, db.mMetaHandle, TiffConfigConvert));
            }
            return true;
        }

		/// <summary>
		/// Write a TIFF image from the imported raw image
		/// </summary>
		/// <param name="filename">the filename you wish to have your image saveed at.</param>
		/// <param name="bitmap">a <see cref="IBitmapImage"/> with a filter raw image buffer</param>
		/// <param name="config">a <see cref="TiffConfig"/> containing the configuration you wish to apply to the image prior to writing</param>
		/// <returns></returns>
		public bool WriteAsTiff(string filename, IBitmapImage bitmap, TiffConfig config)
		{

			// convert pins managed parts of the config and records their handles in the list. They
			// must stay pinned until the native writer returns.
			CsC_TiffConfig TiffConfigConvert = config.convert(out List<GCHandle> tiffConfigGarbageList);
			CsC_BitmapImageRep bitmapRep = IBitmapImage_To_CsC_BitmapImageRep(bitmap);

			using ScopedCleanup cleanup = new ScopedCleanup(() => {
				//Free the garbage collected regions after the C function calls returns
				foreach (GCHandle gcHandle in tiffConfigGarbageList) gcHandle.Free();
			});

			//by declaring below function using this, we ensure that the boh handle is kept alive with the GC until the unsafe PInvoke call has returned
			using (IIntPtrProvidable providable = bitmap.GetIntPtr())
			{
                // Null metadata means no extra tags are written.
                Sdk.ThrowIfError(CFunctions.CsC_TiffWriter(filename, mImageHandle, bitmapRep, providable.Ptr, null, TiffConfigConvert));
			}
			return true;
		}

		/// <summary>
		/// Write a JPEG image from the imported raw image
		/// </summary>
		/// <param name="filename">the filename you wish to have your image saveed at.</param>
		/// <param name="bitmap">a <see cref="IBitmapImage"/> with a filter raw image buffer</param>
		/// <param name="config">a <see cref="JpegConfig"/> containing the configuration you wish to apply to the image prior to writing</param>
		/// <returns></returns>
		public bool WriteAsJpeg(string filename, IBitmapImage bitmap, JpegConfig config)
		{
			// convert pins managed parts of the config and records their handles in the list. They
			// must stay pinned until the native writer returns.
			CsC_JpegConfig JpegConfigConvert = config.convert(out List<GCHandle> configGarbageList);

			CsC_BitmapImageRep bitmapRep = IBitmapImage_To_CsC_BitmapImageRep(bitmap);
			

			using ScopedCleanup cleanup = new ScopedCleanup(() => {
				//Free the garbage collected regions after the C function calls returns
				foreach (GCHandle gcHandle in configGarbageList) gcHandle.Free();
			});
			//by declaring below function using this, we ensure that the boh handle is kept alive with the GC until the unsafe PInvoke call has returned

            using (IIntPtrProvidable providable = bitmap.GetIntPtr())
            {
                Sdk.ThrowIfError(CFunctions.CsC_JpegWriter(filename, mImageHandle, bitmapRep, providable.Ptr, null, JpegConfigConvert));
            }
            return true;
        }

        /// <summary>
        /// Write a JPEG image from the imported raw image with an image meta data
        /// </summary>
        /// <param name="filename">the filename you wish to have your image saved at.</param>
        /// <param name="bitmap">a <see cref="IBitmapImage"/> with a filter raw image buffer</param>
        /// <param name="db">a <see cref="MetaDataBase"/> containing the tags you wish to write to the image</param>
        /// <param name="config">a <see cref="JpegConfig"/> containing the configuration you wish to apply to the image prior to writing</param>
        /// <returns></returns>
        public bool WriteAsJpeg(string filename, IBitmapImage bitmap, MetaDataBase db, JpegConfig config)
        {
            CsC_JpegConfig JpegConfigConvert = config.convert(out List<GCHandle> configGarbageList);

            CsC_BitmapImageRep bitmapRep = IBitmapImage_To_CsC_BitmapImageRep(bitmap);


            using ScopedCleanup cleanup = new ScopedCleanup(() => {
                //Free the garbage collected regions after the C function calls returns
                foreach (GCHandle gcHandle in configGarbageList) gcHandle.Free();
            });
            //by declaring below function using this, we ensure that the boh handle is kept alive with the GC until the unsafe PInvoke call has returned

            int ret;
            using (IIntPtrProvidable providable = bitmap.GetIntPtr())
            {
                ret = CFunctions.CsC_JpegWriter(filename, mImageHandle, bitmapRep, providable.Ptr, db.mMetaHandle, JpegConfigConvert);
            }
            // The result is checked after the using block closes, so the bitmap's pointer is
            // released before any error is raised.
            Sdk.ThrowIfError(ret);
            return true;
        }

		/// <summary>
		/// Write a JPEG 2000 image from the imported raw image
		/// </summary>
		/// <param name="filename">the filename you wish to have your image saveed at.</param>
		/// <param name="bitmap">a <see cref="IBitmapImage"/> with a filter raw image buffer</param>
		/// <param name="config">a <see cref="Jp2Config"/> containing the configuration you wish to apply to the image prior to writing</param>
		/// <returns></returns>
		public bool WriteAsJp2(string filename, IBitmapImage bitmap, Jp2Config config)
		{
			// convert pins managed parts of the config and records their handles in the list. They
			// must stay pinned until the native writer returns.
			CsC_Jp2Config Jp2ConfigConvert = config.convert(out List<GCHandle> configGarbageList);

			CsC_BitmapImageRep bitmapRep = IBitmapImage_To_CsC_BitmapImageRep(bitmap);
			

			using ScopedCleanup cleanup = new ScopedCleanup(() => {
				//Free the garbage collected regions after the C function calls returns
				foreach (GCHandle gcHandle in configGarbageList) gcHandle.Free();
			});
			//by declaring below function using this, we ensure that the boh handle is kept alive with the GC until the unsafe PInvoke call has returned

            using (IIntPtrProvidable providable = bitmap.GetIntPtr())
            {
                Sdk.ThrowIfError(CFunctions.CsC_Jp2Writer(filename, mImageHandle, bitmapRep, providable.Ptr, null, Jp2ConfigConvert));
            }
            return true;
        }

		/// <summary>
		/// Write a JPEG 2000 image from the imported raw image with an image meta data
		/// </summary>
		/// <param name="filename">the filename you wish to have your image saved at.</param>
		/// <param name="bitmap">a <see cref="IBitmapImage"/> with a filter raw image buffer</param>
		/// <param name="db">a <see cref="MetaDataBase"/> containing the tags you wish to write to the image</param>
		/// <param name="config">a <see cref="Jp2Config"/> containing the configuration you wish to apply to the image prior to writing</param>
		/// <returns></returns>
		public bool WriteAsJp2(string filename, IBitmapImage bitmap, MetaDataBase db, Jp2Config config)
		{
			CsC_Jp2Config Jp2ConfigConvert = config.convert(out List<GCHandle> configGarbageList);

			CsC_BitmapImageRep bitmapRep = IBitmapImage_To_CsC_BitmapImageRep(bitmap);

			using ScopedCleanup cleanup = new ScopedCleanup(() => {
				//Free the garbage collected regions after the C function calls returns
				foreach (GCHandle gcHandle in configGarbageList) gcHandle.Free();
			});
			//by declaring below function using this, we ensure that the boh handle is kept alive with the GC until the unsafe PInvoke call has returned
			using (IIntPtrProvidable providable = bitmap.GetIntPtr())
            {
                Sdk.ThrowIfError(CFunctions.CsC_Jp2Writer(filename, mImageHandle, bitmapRep, providable.Ptr, db.mMetaHandle, Jp2ConfigConvert));
            }
            return true;
        }

        /// <summary>
        /// Write IIQ File
        /// </summary>
        /// <param name="filename">The full filename/path to the image you wish to write</param>
        /// <param name="convertConfig">An instance of <see cref="ConvertConfig"/> that, , defines parameters on how to convert the image info</param>
        /// <returns></returns>
        public bool WriteAsIiq(string filename, ConvertConfig convertConfig)
        {
            //Add xmp information to raw image
            MetaDataBase metadata = new MetaDataBase(this);
            string convertConfigXmpPacket = convertConfig.Serialize();
            // This is the same XMP path GetConvertConfig reads back. The node is created only if
            // it is missing, and otherwise it is overwritten.
            MetaObject convertConfNode = metadata.GetObject("xmp:processing:convertconfig");
            if (!convertConfNode.IsValid())
                convertConfNode = metadata.CreateObject("xmp:processing:convertconfig");
            convertConfNode.SetString(convertConfigXmpPacket);

            return WriteAsIiq(filename, metadata);
        }
        /// <summary>
        /// Write IIQ file together with raw image metadata
        /// </summary>
        /// <param name="filename">The full filename/path to the image you wish to write</param>
        /// <param name="db">an instance of <see cref="MetaDataBase"/> that, if modified, is used to reconstruct the metadata of the image in the output file</param>
        /// <returns></returns>
        public bool WriteAsIiq(string filename, MetaDataBase db)
        {
            Sdk.ThrowIfError(CFunctions.CsC_IiqWriter(filename, mImageHandle, db.mMetaHandle));
            return true;
        }

        /// <summary>
        /// Write PGM File
        /// </summary>
        /// <param name="filename">The full filename/path to the image you wish to write</param>
        /// <param name="bitmap">an instance of <see cref="IBitmapImage"/> containing the bitmap bayer image to be outputted to PGM. Use the <see cref="SensorBayerOutput"/> implementation of the interface to maximize memory efficiency.</param>
        /// <returns></returns>
        public bool WriteAsPgm(string filename, IBitmapImage bitmap)
        {
            CsC_BitmapImageRep bitmapRep = IBitmapImage_To_CsC_BitmapImageRep(bitmap);

            using(IIntPtrProvidable providable = bitmap.GetIntPtr())
            {
                Sdk.ThrowIfError(CFunctions.CsC_PgmWriter(filename, mImageHandle, bitmapRep, providable.Ptr));
            }
            return true;
        }

        #region Custom Dispose Pattern
        ~RawImage()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// The resources are already released, so the finalizer need not run.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This runs from both Dispose and the finalizer. The native image is released before the
		/// array is unpinned, because the image was created from that array's address. Nulling the
		/// handle makes a second call a no-op, and Free clears IsAllocated, so the pin is never
		/// freed twice.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (mImageHandle != null)
			{
				CFunctions.CsC_ReleaseImage(mImageHandle);
				mImageHandle = null;
			}
			if (mGcHandle.IsAllocated) mGcHandle.Free();
		}
		#endregion
	}
}
