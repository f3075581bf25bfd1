/*
 * Declares the managed side of a native imaging library's C binding: static extern entry points
 * loaded from ImageSdkCBindingsForCs, and the enums, structs and layout classes their arguments
 * use. Native objects such as images, metadata, masks, Bayer gain and offset units, stitchers,
 * stackers and mask generators travel as opaque handles or bare pointers. A create call fills each
 * one, and a matching release, delete or dealloc call, where one exists, ends it. Variable-size
 * results come back through CsC_Allocator, whose callback native code calls to obtain pinned
 * managed byte arrays that the caller collects after the call. Field order and packing of each
 * layout class are the binary contract with the native side, and most of them end in a
 * boundaryCheck field holding one shared constant.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace GARTARO.ImageSdk.CInterface
{
    /// <summary>
    /// CFunctions itself keeps no fields beyond constants. Each entry point is resolved from the
    /// library named by _BINDINGS_DLL_NAME on its first call, and the nested types are the argument
    /// layouts those entry points expect.
    /// </summary>
    internal static class CFunctions
    {
        /// <summary>
        /// The bindings DLLs name.
        /// </summary>
        internal const String _BINDINGS_DLL_NAME = "ImageSdkCBindingsForCs";

        /// <summary>
        /// kFalse and kTrue fill the one-byte U1 flag fields of the layout classes below. Boolean
        /// parameters and returns of the extern functions use bool instead, which marshals as a
        /// four-byte BOOL unless marked otherwise.
        /// </summary>
        public const byte kFalse = 0;
        public const byte kTrue = 1;

        /// <summary>
        /// Fills the passed handle object with a native Bayer gain and offset unit for the given
        /// type, width and height. The same object then goes to the Set, Apply and GetType calls
        /// below and finally to Deallocate. Like most entry points here, it returns an int code
        /// produced by native code.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainAndOffsetBayerOutput_Allocate(
            CsC_GainAndOffsetBayerHandle handle,
            int type,
            int width,
            int height);

        /// <summary>
        /// Nothing calls this automatically, because CsC_GainAndOffsetBayerHandle has no finalizer
        /// and no Dispose, so each Allocate needs an explicit Deallocate.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainAndOffsetBayerOutput_Deallocate(
            CsC_GainAndOffsetBayerHandle obj);

        /// <summary>
        /// The float array is pinned for the call and passed as a pointer to its first element, so
        /// its size must agree with what mask describes. channel is passed through as a plain int.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainAndOffsetBayerOutput_SetGainBitmap(
            CsC_GainAndOffsetBayerHandle obj,
            CsC_BitmapImageRep mask,
            float[] buffer,
                int channel);

        /// <summary>
        /// Same shape as SetGainBitmap, feeding the offset side of the unit instead of the gain
        /// side.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainAndOffsetBayerOutput_SetOffsetBitmap(
            CsC_GainAndOffsetBayerHandle obj,
            CsC_BitmapImageRep mask,
            float[] buffer,
                int channel);

        /// <summary>
        /// bayerImage describes bayerBuffer. The byte array is pinned rather than copied, so any
        /// in-place change native code makes shows up in the caller's array after the call.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainAndOffsetBayerOutput_Apply(
            CsC_GainAndOffsetBayerHandle obj,
            CsC_BitmapImageRep bayerImage,
            byte[] bayerBuffer,
                int interpolation);

        /// <summary>
        /// Reads the unit's type back as an int through an out parameter.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainAndOffsetBayerOutput_GetType(
            CsC_GainAndOffsetBayerHandle obj,
            [Out] out int type);

        /// <summary>
        /// The path crosses as an ANSI LPStr, unlike the LPWStr paths of the writers, so characters
        /// outside the process code page do not survive the conversion. The three mask descriptions
        /// are filled by native code, allocator receives any storage native code requests, and type
        /// returns through out.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_BitmapLoadFromFile(
            [MarshalAs(UnmanagedType.LPStr)] String filePath,
            CsC_Allocator allocator,
            [Out] CsC_BitmapImageRep redMask,
            [Out] CsC_BitmapImageRep greenMask,
            [Out] CsC_BitmapImageRep blueMask,
            [Out] out int type);

        /// <summary>
        /// buffer is a raw address holding byteSize bytes, and the marshaller passes it through
        /// untouched. The caller must keep that memory fixed and alive for the call. The
        /// ImageHandle is filled by native code and later ended with CsC_ReleaseImage.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_CreateImageFromBuffer(
            System.IntPtr buffer,
            int byteSize,
            [Out] ImageHandle handle);

        /// <summary>
        /// Opens an image from a UTF-16 path into the handle object. The handle's mHandle is
        /// private, so only native code writes it.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_CreateImageFromFile(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            [Out] ImageHandle handle);

        /// <summary>
        /// Ends a handle filled by one of the two create calls. ImageHandle has no finalizer, so a
        /// handle dropped without this call is not released when the object is collected.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ReleaseImage(
            ImageHandle handle);

        /// <summary>
        /// imageInfo and maskInfo are bitmap descriptions filled by native code, with pixel storage
        /// requested through allocator. outputFocalLength is passed by reference, so the caller's
        /// double is both sent and overwritten. waitForBusySDK defaults to false and is marshalled
        /// explicitly as a four-byte BOOL.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ProcessFromFileToRGB(
            ImageHandle handle,
            CsC_DecodingFlags decodeConfig,
            CsC_ConvertingFlags flags,
            CsC_Allocator allocator,
            CsC_BitmapImageRep imageInfo,
            CsC_BitmapImageRep maskInfo,
            ref double outputFocalLength,
            [MarshalAs(UnmanagedType.Bool)] bool waitForBusySDK = false);

        /// <summary>
        /// Same output side as CsC_ProcessFromFileToRGB, but the input is a caller byte array
        /// described by bayerRep. bayerDataByteSize is a 64-bit count passed apart from the array,
        /// so it has to agree with bayerData.Length; native code sees only the pinned pointer.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ProcessFromBuffer(
            ImageHandle handle,
            CsC_BitmapImageRep bayerRep,
            byte[] bayerData,
            long bayerDataByteSize,
            CsC_ConvertingFlags flags,
            CsC_Allocator allocator,
            CsC_BitmapImageRep imageInfo,
            CsC_BitmapImageRep maskInfo,
            ref double outputFocalLength,
            [MarshalAs(UnmanagedType.Bool)] bool waitForBusySDK = false);

        /// <summary>
        /// Takes both decoding and converting settings and one output description. Unlike the
        /// Process calls, it has no mask output and no focal-length output.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_DecodeToBuffer(
            ImageHandle handle,
            CsC_DecodingFlags decodeConfig,
            CsC_ConvertingFlags convertConfig,
            CsC_Allocator allocator,
            CsC_BitmapImageRep imageInfo);

        /// <summary>
        /// Width and height come back signed through out parameters, while
        /// CsC_GetRawSensorDimensions below returns unsigned values.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetDimensions(
            ImageHandle handle,
            [Out] out int width,
            [Out] out int height);

        /// <summary>
        /// Takes the converting flags as well as the handle, so the size it reports is tied to
        /// those settings, such as canvasClip, crop and scale, and not only to the image.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetCanvasSize(
            ImageHandle handle, CsC_ConvertingFlags flags,
            [Out] out int width,
            [Out] out int height);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetRawSensorDimensions(
            ImageHandle handle,
            [Out] out uint width,
            [Out] out uint height);

        /// <summary>
        /// Reports type, count, value and bytes for tagId through out parameters without copying
        /// any tag data. CsC_GetTiffTagData is the separate call that copies the data into a caller
        /// buffer.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetTiffTag(
            ImageHandle handle,
            UInt16 tagId,
            [Out] out UInt16 type,
            [Out] out UInt32 count,
            [Out] out UInt32 value,
            [Out] out UInt32 bytes);

        /// <summary>
        /// buffer is a raw address. It must point to at least bufferSize writable bytes, pinned or
        /// unmanaged, for the length of the call.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetTiffTagData(
            ImageHandle handle,
            UInt16 tagId,
            System.IntPtr buffer,
            UInt32 bufferSize);

        /// <summary>
        /// Same two-step pattern as the TIFF tag pair, applied to capture tags: this call reports
        /// the tag, and CsC_GetCaptureTagData copies its data.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetCaptureTag(
            ImageHandle handle,
            UInt16 tagId,
            [Out] out UInt16 type,
            [Out] out UInt32 count,
            [Out] out UInt32 value,
            [Out] out UInt32 bytes);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetCaptureTagData(
            ImageHandle handle,
            UInt16 tagId,
            System.IntPtr buffer,
            UInt32 bufferSize);

        /// <summary>
        /// Native code fills the thumbnail description and obtains its storage through allocator.
        /// The caller collects that buffer from the allocator after the call.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetPreview(
            ImageHandle handle,
            CsC_Allocator allocator,
            CsC_BitmapImageRep thumbnail);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetExposedOffsets(
            ImageHandle handle,
            [Out] out int xOffset,
            [Out] out int yOffset);

        /// <summary>
        /// Has no output parameter other than allocator, so the packet reaches managed code only as
        /// the buffer native code requests through it. The caller reads it afterwards with
        /// CsC_Allocator.GetAndReleaseBufferFor or GetBufferWithIndex.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetXmpPacket(
            ImageHandle handle,
            CsC_Allocator allocator);

        /// <summary>
        /// [In, Out] makes the marshaller copy the object's fields to native memory and back after
        /// the call. The nested GpsDateTimeStamp and AltitudeMeters objects are laid out inline in
        /// that block, not as pointers.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetGpsData(
            ImageHandle handle,
            [In, Out] CsC_GpsData outputData);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetGpsEventId(
            ImageHandle handle,
            [Out] out int outputGpsId);

        /// <summary>
        /// As with CsC_GetGpsData, the three CsC_Rational fields of the IMU object sit inline in
        /// the native block that is copied in and back.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetImuData(
            ImageHandle handle,
            [In, Out] CsC_ImuData outputData);

        /// <summary>
        /// One call, two release paths: the allocator is disposed like any other, and the data
        /// pointer inside outputData is released as its own field comment says.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetRawHistogramData(
            ImageHandle handle,
            [In, Out] CsC_RawHistogramData outputData,
            CsC_Allocator allocator);
        
        /// <summary>
        /// Returns a four-byte BOOL rather than an int code. The same stage int is the key passed
        /// to CsC_RemoveHistogram, CsC_GetHistogramInfo and CsC_GetHistogramData.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_RequestHistogram(
            ImageHandle handle,
            int stage,
            int binSize);
        
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_RemoveHistogram(
                    ImageHandle handle,
                    int stage);

        /// <summary>
        /// type, binSize and numChannel come back through plain out parameters without [Out]. This
        /// call copies no histogram data.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_GetHistogramInfo(
            ImageHandle handle,
            int stage,
            out int type,
            out int binSize,
            out int numChannel);

        /// <summary>
        /// data is pinned and written in place, and dataSize travels separately from data.Length,
        /// so the array must be sized before the call. cummulative is a System.Boolean and crosses
        /// as a four-byte BOOL.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_GetHistogramData(
            ImageHandle handle,
            int stage,
            int[] data,
            int dataSize, 
            System.Boolean cummulative);

        /// <summary>
        /// format goes by value as a copy of the CsC_BitmapFormatRep struct. The filled description
        /// comes back in bitmapRepOut.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_CreateBitmapImageRep(
            int width,
            int height,
            CsC_BitmapFormatRep format,
            [Out] CsC_BitmapImageRep bitmapRepOut);

        /// <summary>
        /// Takes gain and offset planes directly as described float arrays, without a
        /// CsC_GainAndOffsetBayerHandle. All three arrays are pinned for the call, and the Bayer
        /// byte array can be changed in place.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_BayerGainAndOffset(
            CsC_BitmapImageRep bayerRep,
            byte[] bayerBuffer,
            CsC_BitmapImageRep gainRep,
            float[] gainBuffer,
            CsC_BitmapImageRep offsetRep,
            float[] offsetBuffer);

        /// <summary>
        /// Takes one coefficient triple plus an axis int. CsC_BayerTransform2 below takes a triple
        /// for each axis instead. In both calls the byte buffer is pinned, so changes native code
        /// makes land in bayerBuffer.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_BayerTransform(
            CsC_BitmapImageRep bayerRep,
            byte[] bayerBuffer,
            float a,
            float b,
            float c,
            int axis);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_BayerTransform2(
            CsC_BitmapImageRep bayerRep,
            byte[] bayerBuffer,
            float ax,
            float bx,
            float cx,
            float ay,
            float by,
            float cy);

        /// <summary>
        /// Gets the gain required to achieve a white balance that results in the color patch selected in point2Ds to become neutral gray.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_PickWhiteBalanceGain(
            ImageHandle handle,
            CsC_ConvertingFlags flags,
            CsC_Point2D point,
            int radius,
            [Out] CsC_Color color);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_AbortIceProcessing(
            ImageHandle handle);

        /// <summary>
        /// bitmap describes the pixels at bitmapData, a raw address the caller keeps valid for the
        /// call. db is a metadata handle, and config's commonConfig member is laid out inline at
        /// the start of the native structure.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_TiffWriter(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            ImageHandle handle,
            CsC_BitmapImageRep bitmap,
            System.IntPtr bitmapData,
            MetaDataHandle db,
            CsC_TiffConfig config);

        /// <summary>
        /// Same argument order as CsC_TiffWriter. The TIFF, JPEG and JPEG 2000 writers differ only
        /// in their config type.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_JpegWriter(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            ImageHandle handle,
            CsC_BitmapImageRep bitmap,
            System.IntPtr bitmapData,
            MetaDataHandle db,
            CsC_JpegConfig config);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Jp2Writer(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            ImageHandle handle,
            CsC_BitmapImageRep bitmap,
            System.IntPtr bitmapData,
            MetaDataHandle db,
            CsC_Jp2Config config);

        /// <summary>
        /// Takes no metadata handle and no config, only the path, the image handle and the bitmap.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_PgmWriter(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            ImageHandle handle,
            CsC_BitmapImageRep bitmap,
            System.IntPtr bitmapData);

        /// <summary>
        /// Writes from the image handle and a metadata handle alone; there is no bitmap argument.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_IiqWriter(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            ImageHandle handle,
            MetaDataHandle db);

        /// <summary>
        /// Fills the range object in place through [In, Out]. Its members are laid out inline, so
        /// native code sees one flat block of ranges.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_LoadConvertConfigValueRanges(
            [In, Out] CsC_ConvertingFlagesValueRange range);

        /// <summary>
        /// Save sends the flags [In] only. CsC_LoadConvertConfigFromFile below takes them [In,
        /// Out], so there the caller's object is sent and its fields are overwritten with what the
        /// file holds.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_SaveConvertConfigToFile(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            CsC_ConvertingFlags flags);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_LoadConvertConfigFromFile(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            [In, Out] CsC_ConvertingFlags flags);

        /// <summary>
        /// serializedData is a StringBuilder marshalled as a writable ANSI buffer sized by its
        /// capacity, so the caller must give it enough capacity before the call.
        /// serializedDataLength is passed separately as a 64-bit value. The TIFF, JPEG and JPEG
        /// 2000 serializers below follow the same pattern.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_SerializeConvertConfig(
            StringBuilder serializedData,
            long serializedDataLength,
            CsC_ConvertingFlags flags);

        /// <summary>
        /// The text crosses as ANSI, and the flags object is updated in place through [In, Out].
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_DeserializeConvertConfig(
            [MarshalAs(UnmanagedType.LPStr)] String serializedData,
            [In, Out] CsC_ConvertingFlags flags);

        /// <summary>
        /// Has the same signature as CsC_DeserializeConvertConfig: ANSI text in, and flags updated
        /// in place.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_ConvertConfigRanges(
            [MarshalAs(UnmanagedType.LPStr)] String serializedData,
            [In, Out] CsC_ConvertingFlags flags);

        /// <summary>
        /// Returns a bare native pointer rather than a handle class, and nothing in managed code
        /// frees it, so each stitcher must be paired with CsC_DeleteStitcher. The value is the
        /// first argument to every stitching call below.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern System.IntPtr CsC_CreateStitcher();

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern Int32 CsC_DeleteStitcher(
            System.IntPtr stitcher);

        /// <summary>
        /// The average comes back through an out int, computed from the left image handle alone.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_CalculateAverageLumaForOverlap(
            System.IntPtr stitcher,
            ImageHandle leftImageHandle,
            out int avgLuma);

        /// <summary>
        /// Returns one gain for each side through two out doubles.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_CalculateGainForPas280Overlap(
            System.IntPtr stitcher,
            ImageHandle leftImageHandle,
            ImageHandle rightImageHandle,
            out double leftGain,
            out double rightGain);

        /// <summary>
        /// Left and right inputs each come as an image handle, a bitmap description and a raw pixel
        /// address. The stitched result is described in outputBitmap with storage from allocator,
        /// quality figures go into metrics, and outputFocalLength is passed by reference.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Stitching(
            System.IntPtr stitcher,
            ImageHandle leftImageHandle,
            CsC_BitmapImageRep leftBitmap,
            System.IntPtr leftBitmapData,
            ImageHandle rightImageHandle,
            CsC_BitmapImageRep rightBitmap,
            System.IntPtr rightBitmapData,
            CsC_Allocator allocator,
            CsC_BitmapImageRep outputBitmap,
            CsC_StitchingMetrics metrics, ref double outputFocalLength);

        /// <summary>
        /// Adds separate converting flags for the left and the right image to the CsC_Stitching
        /// arguments.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Stitching_CompensationControl(
            System.IntPtr stitcher,
            ImageHandle leftImageHandle,
            CsC_BitmapImageRep leftBitmap,
            System.IntPtr leftBitmapData,
            CsC_ConvertingFlags leftFlags,
            ImageHandle rightImageHandle,
            CsC_BitmapImageRep rightBitmap,
            System.IntPtr rightBitmapData,
            CsC_ConvertingFlags rightFlags,
            CsC_Allocator allocator,
            CsC_BitmapImageRep outputBitmap,
            CsC_StitchingMetrics metrics, ref double outputFocalLength);

        /// <summary>
        /// Same as CsC_Stitching_CompensationControl, plus useMeanFocalPlane, an int passed just
        /// before the allocator.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_PasPanaStitching_CompensationControl(
            System.IntPtr stitcher,
            ImageHandle leftImageHandle,
            CsC_BitmapImageRep leftBitmap,
            System.IntPtr leftBitmapData,
            CsC_ConvertingFlags leftFlags,
            ImageHandle rightImageHandle,
            CsC_BitmapImageRep rightBitmap,
            System.IntPtr rightBitmapData,
            CsC_ConvertingFlags rightFlags,
            int useMeanFocalPlane,
            CsC_Allocator allocator,
            CsC_BitmapImageRep outputBitmap,
            CsC_StitchingMetrics metrics, ref double outputFocalLength);

        /// <summary>
        /// The calibration bytes cross the boundary as a SAFEARRAY-shaped descriptor of unsigned
        /// bytes (see SafeArrayField), not as a plain pointer.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_StitchingSetFineCalibration(
            System.IntPtr stitcher,
            SafeArrayField byteArray);

        /// <summary>
        /// Native code replaces the array in the slot with a new one.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_StitchingGetFineCalibration(
            System.IntPtr stitcher,
            [In, Out] SafeArrayField byteArray);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_StitchingGetLastResult(System.IntPtr stitcher);

        /// <summary>
        /// Same ownership as the stitcher pointer: pair it with CsC_DeleteStacker. It is the first
        /// argument to each stacking call.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern System.IntPtr CsC_CreateStacker();

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern Int32 CsC_DeleteStacker(
            System.IntPtr stacker);

        /// <summary>
        /// One allocator backs three output descriptions: rgbiBitmap, irgBitmap and ndviBitmap. If
        /// native code requests one buffer per output, the allocator ends up holding several
        /// buffers, which GetAndReleaseBufferFor refuses; GetBufferWithIndex reads them by
        /// allocation order instead. Both calibrations go in as flat CsC_GeometricCorrection
        /// blocks.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Stacking(
            System.IntPtr stacker,
            CsC_BitmapImageRep rgbBitmap,
            System.IntPtr rgbBitmapData,
            CsC_GeometricCorrection rgbCalibration,
            CsC_BitmapImageRep nirBitmap,
            System.IntPtr nirBitmapData,
            CsC_GeometricCorrection nirCalibration,
            CsC_Allocator nativeAlloc,
            CsC_BitmapImageRep rgbiBitmap,
            CsC_BitmapImageRep irgBitmap,
            CsC_BitmapImageRep ndviBitmap,
            CsC_StackingMetrics metrics);

        /// <summary>
        /// Takes a nominal focal length by value and converting flags for the NIR side only.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Stacking_CompensationControl(
            System.IntPtr stacker,
            ImageHandle masterImageHandle,
            CsC_BitmapImageRep rgbBitmap,
            System.IntPtr rgbBitmapData,
            double nominalFocalLength,
            ImageHandle nirImageHandle,
            CsC_BitmapImageRep nirBitmap,
            System.IntPtr nirBitmapData,
            CsC_ConvertingFlags nirFlags,
            CsC_Allocator nativeAlloc,
            CsC_BitmapImageRep rgbiBitmap,
            CsC_BitmapImageRep irgBitmap,
            CsC_BitmapImageRep ndviBitmap,
            CsC_StackingMetrics metrics);

        /// <summary>
        /// Takes converting flags for both sides and the camera position as a CsC_PasPanaCamera
        /// int, and returns a focal length by reference.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_PasPanaStacking_CompensationControl(
            System.IntPtr stacker,
            ImageHandle masterImageHandle,
            CsC_BitmapImageRep rgbBitmap,
            System.IntPtr rgbBitmapData,
            CsC_ConvertingFlags rgbFlags,
            ImageHandle nirImageHandle,
            CsC_BitmapImageRep nirBitmap,
            System.IntPtr nirBitmapData,
            CsC_ConvertingFlags nirFlags,
            CsC_PasPanaCamera camera,
            CsC_Allocator nativeAlloc,
            CsC_BitmapImageRep rgbiBitmap,
            CsC_BitmapImageRep irgBitmap,
            CsC_BitmapImageRep ndviBitmap,
            CsC_StackingMetrics metrics, ref double outputFocalLength);

        /// <summary>
        /// Unlike the stitcher, which uses SafeArrayField, the stacker lets the runtime marshal
        /// byte[] as a COM SAFEARRAY of VT_UI1. Here the runtime builds the native array and frees
        /// it after the call.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_StackingSetFineCalibration(
            System.IntPtr stacker,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] byte[] byteArray);

        /// <summary>
        /// ref lets native code hand back a different SAFEARRAY, which the runtime converts into a
        /// new managed byte[] and assigns to the caller's variable.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_StackingGetFineCalibration(
            System.IntPtr stacker,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] ref byte[] byteArray);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_StackingGetLastResult(System.IntPtr stacker);

        /// <summary>
        /// Both arrays are pinned, and point_out is written in place. numPoints and
        /// numDiscretizedPoints travel apart from the array lengths, so they have to agree with
        /// them.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_DiscretizeCurve2(
            double[] pointArray,
            int numPoints,
            float[] point_out,
            int numDiscretizedPoints);

        /// <summary>
        /// Frees a pointer that is native allocated
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_FreeNativeMemory(
            IntPtr pointer);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetBitsPerSample(int bitDepth, out int bitsPerSample);

        /// <summary>
        /// Fills a whole CsC_BitmapFormatRep through out from a single code, so the caller does not
        /// build the struct field by field.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_CreateBitmapFormatWithCode(
            out CsC_BitmapFormatRep format,
            int code);

        /// <summary>
        /// Takes the gain data as a described float array. CsC_RawImage_SetGainMask below takes an
        /// IceMaskingHandle instead. The offset variant that follows has the same shape.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ImageSetGainMask(
            ImageHandle image,
            CsC_BitmapImageRep mask,
            float[] data,
            int channel);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ImageSetOffsetMask(
            ImageHandle image,
            CsC_BitmapImageRep mask,
            float[] data,
            int channel);

        /// <summary>
        /// The grid type and the orientation mode travel as plain ints in both the Set and the Get
        /// calls, with no enum type on this side.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ImageSetMaskingGridType(
            ImageHandle image,
            int gridType);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ImageGetMaskingGridType(
            ImageHandle image,
            [Out] out int gridType);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ImageSetMaskingOrientationMode(
            ImageHandle image,
            int mode);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ImageGetMaskingOrientationMode(
            ImageHandle image,
            [Out] out int mode);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_SetRoundCornerRadius(
            ImageHandle image,
            int radius);

        /// <summary>
        /// val is marked R8 explicitly, and valueInFstops is an int, not a bool.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetExposureLevelAsInFirmware(
            ImageHandle image,
            [Out, MarshalAs(UnmanagedType.R8)] out double val,
            int valueInFstops);

        /// <summary>
        /// param carries the roi rectangle and the outputSharpnessHeatMap flag. heatMap is
        /// described by native code with storage from allocator, and the two sharpness figures land
        /// in output.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_ComputeSharpnessOnRegion(
            ImageHandle image,
            CsC_Allocator allocator,
            CsC_BitmapImageRep heatMap,
            CsC_SharpnessParam param,
            CsC_SharpnessMetricOutput output);

        /// <summary>
        /// Both strings cross as UTF-16, and flags is updated in place through [In, Out].
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_LoadFilmCurve(
            [MarshalAs(UnmanagedType.LPWStr)] String filePath,
            [In, Out] CsC_ConvertingFlags flags,
            [MarshalAs(UnmanagedType.LPWStr)] String name);

        /// <summary>
        /// Both flags objects are [In] only. The result is written to isEqual, a four-byte BOOL
        /// passed by reference.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_CompareConvertConfig(
            [In] CsC_ConvertingFlags lFlags,
            [In] CsC_ConvertingFlags rFlags,
            ref bool isEqual);

        /// <summary>
        /// Same StringBuilder pattern as CsC_SerializeConvertConfig: the capacity must cover what
        /// native code writes.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_SerializeTiffConfig(
            StringBuilder serializedData,
            long serializedDataLength,
            CsC_TiffConfig config);

        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_DeserializeTiffConfig(
            [MarshalAs(UnmanagedType.LPStr)] String serializedData,
            [In, Out] CsC_TiffConfig config);

        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_DeleteCommonConfig(
            [In, Out] CsC_ImageExportCommonConfig config);

        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_SerializeJpegConfig(
            StringBuilder serializedData,
            long serializedDataLength,
            CsC_JpegConfig config);

        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_DeserializeJpegConfig(
            [MarshalAs(UnmanagedType.LPStr)] String serializedData,
            [In, Out] CsC_JpegConfig config);

        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_SerializeJp2Config(
            StringBuilder serializedData,
            long serializedDataLength,
            CsC_Jp2Config config);

        [DllImport(_BINDINGS_DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int CsC_DeserializeJp2Config(
            [MarshalAs(UnmanagedType.LPStr)] String serializedData,
            [In, Out] CsC_Jp2Config config);

        /// <summary>
        /// The path crosses as ANSI. The call fills an IceMaskingHandle that CsC_MaskingDealloc
        /// ends and that the two CsC_RawImage_Set*Mask calls take together with an image handle.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MaskingCreateFromFile(
            [MarshalAs(UnmanagedType.LPStr)] String filePath,
            [Out] IceMaskingHandle handle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MaskingDealloc(
            IceMaskingHandle handle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_RawImage_SetGainMask(
            ImageHandle imageHandle,
            IceMaskingHandle maskHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_RawImage_SetOffsetMask(
            ImageHandle imageHandle,
            IceMaskingHandle maskHandle);

        /// <summary>
        /// Returns the generator as a bare pointer through out. That pointer goes to each
        /// GainMaskGen setter, getter and Compute call and is ended with CsC_GainMaskGen_Dealloc.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_Create(out System.IntPtr genHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_Dealloc(System.IntPtr genHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_SetMaskType(System.IntPtr genHandle, int type);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_GetMaskType(System.IntPtr genHandle, out int type);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_SetScaleFactor(System.IntPtr genHandle, float scale);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_GetScaleFactor(System.IntPtr genHandle, out float scale);

        /// <summary>
        /// The enable flag here and the one read back below are bools without MarshalAs, so they
        /// cross as four-byte BOOL values.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_SetEnableDustFix(System.IntPtr genHandle, bool enable);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_GetEnableDustFix(System.IntPtr genHandle, out bool enable);

        /// <summary>
        /// Takes the image handle first and the generator second, the reverse of the other
        /// GainMaskGen calls. filePath crosses as ANSI.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GainMaskGen_Compute(
            ImageHandle imageHandle,
            System.IntPtr genHandle,
            [MarshalAs(UnmanagedType.LPStr)] String filePath);

        /// <summary>
        /// Creates into the passed handle object. CsC_Meta_ReleaseMetaData takes the same object
        /// back.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateMetaData(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_ReleaseMetaData(
            MetaDataHandle metaHandle);

        /// <summary>
        /// Writes a bitmap at a raw address together with a metadata handle. Unlike CsC_TiffWriter,
        /// the path is ANSI and there is no config.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_WriteBufferAsTiff(
            [MarshalAs(UnmanagedType.LPStr)] String filePath,
            MetaDataHandle handle,
            CsC_BitmapImageRep bitmap,
            System.IntPtr bitmapData);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_SetExif_ShutterSpeed(
            MetaDataHandle metaHandle,
            int enumerator,
            int denominator);

        /// <summary>
        /// dbHandle is read, and objHandle is the handle object that receives the object at path.
        /// path crosses as ANSI.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_GetObject(
            MetaDataHandle dbHandle,
            MetaDataHandle objHandle,
            [MarshalAs(UnmanagedType.LPStr)] String path);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateObject(
            MetaDataHandle dbHandle,
            MetaDataHandle objHandle,
            [MarshalAs(UnmanagedType.LPStr)] String path);

        /// <summary>
        /// Builds into metaHandle from an image handle. The writers' db parameter uses the same
        /// MetaDataHandle type.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateMetaDataBase(
            MetaDataHandle metaHandle,
            ImageHandle imageHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_ReleaseMetaDataBase(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateXmpNamespace(
            MetaDataHandle metaHandle,
            [MarshalAs(UnmanagedType.LPStr)] String name,
            [MarshalAs(UnmanagedType.LPStr)] String url);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_Exist(
            MetaDataHandle metaHandle,
            [MarshalAs(UnmanagedType.LPStr)] String path);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateMetaObject(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_ReleaseMetaObject(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_Dump(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_Dump(
            MetaDataHandle metaHandle);

        /// <summary>
        /// These predicates return bool, marshalled as four-byte BOOL, while CsC_MetaObject_IsValid
        /// below returns an int.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_MetaObject_IsReandOnly(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_MetaObject_IsWritable(
            MetaDataHandle metaHandle);

        /// <summary>
        /// state is a System.Boolean and crosses as a four-byte BOOL, as in
        /// CsC_MetaObject_SetDisabled.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetWritable(
            MetaDataHandle metaHandle, System.Boolean state);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_MetaObject_IsDisabled(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetDisabled(
            MetaDataHandle metaHandle,
            System.Boolean state);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern bool CsC_MetaObject_IsModifiable(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_IsValid(
            MetaDataHandle metaHandle);

        /// <summary>
        /// Returns a UInt32 directly instead of an int code. CsC_MetaObject_GetCount does the same.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern UInt32 CsC_MetaObject_GetType(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern UInt32 CsC_MetaObject_GetCount(
            MetaDataHandle metaHandle);

        /// <summary>
        /// Each scalar getter returns the value directly and reports trouble through a separate
        /// four-byte BOOL out flag. A zero value on its own therefore says nothing about success.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern byte CsC_MetaObject_GetUByte(
            MetaDataHandle metaHandle,
            out Boolean error);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern UInt16 CsC_MetaObject_GetUWord(
            MetaDataHandle metaHandle,
            out Boolean error);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern UInt32 CsC_MetaObject_GetULong(
            MetaDataHandle metaHandle,
            out Boolean error);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern sbyte CsC_MetaObject_GetSByte(
            MetaDataHandle metaHandle,
            out Boolean error);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern Int16 CsC_MetaObject_GetSWord(
            MetaDataHandle metaHandle,
            out Boolean error);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern Int32 CsC_MetaObject_GetSLong(
            MetaDataHandle metaHandle,
            out Boolean error);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern Single CsC_MetaObject_GetFloat(
            MetaDataHandle metaHandle,
            out Boolean error);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern Double CsC_MetaObject_GetDouble(
            MetaDataHandle metaHandle, out Boolean error);

        /// <summary>
        /// The string arrives only as allocator bytes, and native code decides their encoding.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetString(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        /// <summary>
        /// The array getters return raw bytes through the allocator, and the caller reinterprets
        /// those bytes as the element type.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetUBytes(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetUWords(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetULongs(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetSBytes(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetSWords(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetSLongs(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetFloats(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetDoubles(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        /// <summary>
        /// Numerator and denominator come back as two out values of the same signedness, unlike
        /// CsC_Rational, whose numerator is signed and denominator unsigned.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetURational(
            MetaDataHandle metaHandle,
            out UInt32 nom,
            out UInt32 denom);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_GetSRational(
            MetaDataHandle metaHandle,
            out Int32 nom,
            out Int32 denom);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetUByte(
            MetaDataHandle metaHandle,
            byte value);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetUWord(
            MetaDataHandle metaHandle,
            UInt16 value);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetULong(
            MetaDataHandle metaHandle,
            UInt32 value);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetSByte(
            MetaDataHandle metaHandle,
            sbyte value);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetSWord(
            MetaDataHandle metaHandle,
            Int16 value);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetSLong(
            MetaDataHandle metaHandle,
            Int32 value);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetFloat(
            MetaDataHandle metaHandle,
            Single value);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetDouble(
            MetaDataHandle metaHandle,
            Double value);

        /// <summary>
        /// text has no MarshalAs, and the import gives no CharSet, so it uses the DllImport
        /// default, CharSet.Ansi, rather than the LPStr or LPWStr forms spelled out elsewhere.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetString(
            MetaDataHandle metaHandle,
            String text);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetURational(
            MetaDataHandle metaHandle,
            UInt32 nom,
            UInt32 denom);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetSRational(
            MetaDataHandle metaHandle,
            Int32 nom,
            Int32 denom);

        /// <summary>
        /// Each array setter pins the array and passes length separately. Native code sees only the
        /// pointer, so length has to agree with values.Length.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetUBytes(
            MetaDataHandle metaHandle,
            byte[] values,
            Int32 length);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetUWords(
            MetaDataHandle metaHandle,
            UInt16[] values,
            Int32 length);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetULongs(
            MetaDataHandle metaHandle,
            UInt32[] values,
            Int32 length);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetSBytes(
            MetaDataHandle metaHandle,
            sbyte[] values,
            Int32 length);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetSWords(
            MetaDataHandle metaHandle,
            Int16[] values,
            Int32 length);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetSLongs(
            MetaDataHandle metaHandle,
            Int32[] values,
            Int32 length);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetFloats(
            MetaDataHandle metaHandle,
            Single[] values,
            Int32 length);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_MetaObject_SetDoubles(
            MetaDataHandle metaHandle,
            Double[] values,
            Int32 length);

        /// <summary>
        /// Reads the input pixels from the raw bitmapData address. The smaller result is described
        /// in output, with storage from allocator, and maxDimension is an Int32.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_DownsampleBitmap(
            CsC_BitmapImageRep input,
            System.IntPtr bitmapData,
            Int32 maxDimension,
            CsC_BitmapImageRep output,
            CsC_Allocator allocator);

        /// <summary>
        /// This form takes only the iterator handle. The two-argument overload further down takes
        /// parent and child handles and binds to the same export name.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateMetaDataIterator(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaDataIterator_Delete(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaDataIterator_Begin(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaDataIterator_IsLast(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaDataIterator_GetName(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        /// <summary>
        /// Reads through parentMetaHandle and fills childMetaHandle, so two separate handle objects
        /// are needed.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaDataIterator_GetObject(
            MetaDataHandle parentMetaHandle,
            MetaDataHandle childMetaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaDataIterator_Next(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateMetaDataIterator(
            MetaDataHandle parentMetaHandle,
            MetaDataHandle childMetaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_CreateMetaListIterator(
            MetaDataHandle parentMetaHandle,
            MetaDataHandle childMetaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaListIterator_Delete(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaListIterator_Begin(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaListIterator_IsLast(
            MetaDataHandle metaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaListIterator_GetName(
            MetaDataHandle metaHandle,
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_MetaListIterator_Next(
            MetaDataHandle metaHandle);

        /// <summary>
        /// Takes a database handle and a list handle, both of the shared MetaDataHandle type.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_Meta_GetIterator(
            MetaDataHandle dbMetaHandle,
            MetaDataHandle listMetaHandle);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_SetThreadPoolThreadCount(
            System.UInt32 numThreadPoolThreads);

        /// <summary>
        /// The limit crosses as an unsigned 64-bit value, so it is not cut off at 4 GB.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_SetProcessingMemoryUsage(
            System.UInt64 maxMemorySizeInBytes);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_SetArchitecture(
            int arch);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetArchitecture(
            [MarshalAs(UnmanagedType.I4), Out] out int arch);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_SetSensorProfilesLocation(
            [MarshalAs(UnmanagedType.LPWStr)]  String pathToLocation);

        /// <summary>
        /// Takes no arguments. The CsC_ConvertingFlags constructor also calls into the library, so
        /// creating flags loads the DLL even before this call.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_InitializeSdk();

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_DisposeSdk();

        /// <summary>
        /// [Out] fills a CsC_Version object. The build date, hash and compiler strings below each
        /// come back only through an allocator.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetSdkVersion([Out] CsC_Version version);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetSdkBuildDate(
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetSdkBuildHash(CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetSdkBuildCompiler(
            CsC_Allocator allocator);

        /// <summary>
        /// The message text arrives as allocator bytes. CsC_GetLatestErrorCode gives the numeric
        /// side through out.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetLatestErrorDescription(
            CsC_Allocator allocator);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetLatestErrorCode(
            [MarshalAs(UnmanagedType.I4), Out] out int code);

        /// <summary>
        /// Takes a raw function address. If it comes from Marshal.GetFunctionPointerForDelegate,
        /// that delegate must stay reachable as long as native code may call it, as CsC_Allocator
        /// ensures for its own callback through gAllocHandles.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern void CsC_SetMessagePrinter(System.IntPtr printer);

        /// <summary>
        /// Returns the int that the CsC_ConvertingFlags constructor writes into version, so every
        /// flags object made in this process carries the loaded library's value.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetConvertConfigVersion();

        /// <summary>
        /// Declares Cdecl explicitly, like CsC_GetDeviceName, while the other imports use the
        /// platform default; on 64-bit Windows the two conventions are the same. str is an ANSI
        /// StringBuilder that native code writes into, so its capacity must be at least strLength.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CsC_IsCudaSupported(
            out bool isSupported,
            StringBuilder str,
            Int32 strLength);

        /// <summary>
        /// The count comes back through out. CsC_SetCudaDevice and CsC_GetCudaDevice below take and
        /// return the same Int32 id.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetNumberOfCudaDevices(out int devCount);

        [DllImport(_BINDINGS_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CsC_GetDeviceName(
            Int32 id,
            StringBuilder str,
            Int32 strLength);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_SetCudaDevice(Int32 id);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_GetCudaDevice(out int id);

        /// <summary>
        /// The flag is marshalled explicitly as a four-byte Bool. CsC_PrintMemoryLogToFile below
        /// takes a UTF-16 path.
        /// </summary>
        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_EnableMemoryTracking(
            [MarshalAs(UnmanagedType.Bool)] System.Boolean enable);

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_PrintMemoryLog();

        [DllImport(_BINDINGS_DLL_NAME)]
        public static extern int CsC_PrintMemoryLogToFile(
            [MarshalAs(UnmanagedType.LPWStr)] String pathToLocation);

        /// <summary>
        /// The values start at 1, so zero is not a named member. CsC_ConvertingFlags starts
        /// canvasClip at CanvasClipMaintainDimensions, which is sent as 3, instead of the unnamed
        /// 0.
        /// </summary>
        public enum CanvasClip
        {
            ///<summary> No Resizing </summary>
            CanvasClipNone = 1,

            ///<summary> PERSONAL/PRO: Clips each image individually to the warped content area and does not add any padding. </summary>
            CanvasClipWarpLoose = 2,

            ///<summary> LAB: Adds padding and scales up both images to match the biggest dimensions. </summary>
            CanvasClipMaintainDimensions = 3
        }
        /// <summary>
        /// Marshalled as its underlying int when passed to CsC_PasPanaStacking_CompensationControl.
        /// unknown is 0, and the named positions run from 1 to 5, from left2 through right2.
        /// </summary>
        public enum CsC_PasPanaCamera
        {
            unknown = 0,
            left2 = 1,
            left1 = 2,
            nadir = 3,
            right1 = 4,
            right2 = 5,
        }
        /// <summary>
        /// Stored as an I4 in CsC_TiffConfig.compression, where None (0) is the default.
        /// </summary>
        public enum CsC_TiffCompressionScheme
        {
            None = 0,
            LZW = 1
        }
        /// <summary>
        /// The values are codes, not pixel sizes: tileSize512 is sent as 2, so a pixel count such
        /// as 512 must not be cast to this enum.
        /// </summary>
        public enum CsC_TiffTileSize
        {
            noTiling = 0,
            tileSize256 = 1,
            tileSize512 = 2,
            tileSize1024 = 3,
            tileSize2048 = 4
        }
        /// <summary>
        /// CsC_Jp2Config starts at Medium, which is sent as 2. Lossless is 0.
        /// </summary>
        public enum CsC_Jp2Quality
        {
            Lossless = 0,
            High = 1,
            Medium = 2,
            Low = 3
        }
        public enum CsC_DistortionParamType
        {
            none = 0,
            pix4d = 1
        }
        /// <summary>
        /// The first three values are GeoTIFF GeoKey ids, 1024 to 1026, and the last three are the
        /// TIFF tag numbers of the GeoTIFF model tags, so one enum holds both key ids and tag ids.
        /// </summary>
        public enum CsC_GeoTiffKey
        {
            CsC_GTModelType = 1024,
            CsC_GTRasterType = 1025,
            CsC_GTCitation = 1026,
            CsC_GeoTiffModelPixelScaleTag = 33550,//  ModelPixelScaleTag
            CsC_GeoTiffModelTiepointTag = 33922,//   ModelTiepointTag
            CsC_GeoTiffModelTransformationTag = 34264
        }
        /// <summary>
        /// The numbers are TIFF field-type codes: 2 is ASCII, 3 is SHORT and 12 is DOUBLE.
        /// </summary>
        public enum CsC_GeoTiffValueType
        {
            CsC_GeoTiffValueTypeShort = 3,
            CsC_GeoTiffValueTypeDouble = 12,
            CsC_GeoTiffValueTypeAscii = 2
        }
        /// <summary>
        /// With Pack = 8 in a 64-bit process, key is at 0, valueType at 4 and value at 8, then
        /// padding puts the pointer data at 16 and count at 24, for 32 bytes in all. data is a raw
        /// address that the marshaller passes unchanged.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CsC_GeoTiffField
        {
            [MarshalAs(UnmanagedType.I4)]
            public CsC_GeoTiffKey key;
            [MarshalAs(UnmanagedType.I4)]
            public CsC_GeoTiffValueType valueType;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 value;
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr data;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 count;
        }
        /// <summary>
        /// As a struct, it has no field initializers here, so boundaryCheck stays zero until
        /// whoever builds one sets it, as the CsC_BitmapImageRep and CsC_ConvertingFlags
        /// constructors do. Layout: three ints at 0, 4 and 8, bAlignment at 12, three padding
        /// bytes, channel0 to channel4 at 16 through 32, and boundaryCheck at 36, for 40 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct CsC_BitmapFormatRep
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 typeCode;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 bitDepth;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 pixelLayout;
            [MarshalAs(UnmanagedType.U1)]
            public byte bAlignment;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 channel0;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 channel1;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 channel2;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 channel3;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 channel4;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck;
        }
        /// <summary>
        /// Takes 20 bytes: signed x and y at 0 and 4, unsigned width and height at 8 and 12, and
        /// boundaryCheck at 16. As a struct, its boundaryCheck is zero until the enclosing class's
        /// constructor sets it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct Rect
        {
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 x;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 y;
            [MarshalAs(UnmanagedType.U4)]
            public uint width;
            [MarshalAs(UnmanagedType.U4)]
            public uint height;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck;
        }
        /// <summary>
        /// mHandle is internal here, while the other handle classes keep it private. Managed code
        /// passes the object, and native code fills the pointer inside it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_GainAndOffsetBayerHandle
        {
            internal System.IntPtr mHandle;

            /// <summary>
            /// This field and its constant recur as the last field of most layout classes in this
            /// file. Because it is last, its offset moves with any field added before it, and the
            /// native declaration must change in step.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Opaque: no member of this class reads or writes mHandle. Native code fills it in the
        /// create calls and takes the object back in the image functions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class ImageHandle
        {
            private System.IntPtr mHandle;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Describes a bitmap without holding its pixels, which live at a separate byte array or
        /// raw address. With Pack = 8: Width at 0, Height at 4, BitsPerSample at 8, SamplesPerPixel
        /// at 10, padding, ByteSize at 16, Stride at 24, Format at 28 (40 bytes), ColorSpace at 68,
        /// SourceCrop at 72 (20 bytes) and boundaryCheck at 92, for 96 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_BitmapImageRep
        {
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 Width;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 Height;
            [MarshalAs(UnmanagedType.U2)]
            public System.UInt16 BitsPerSample;
            [MarshalAs(UnmanagedType.U2)]
            public System.UInt16 SamplesPerPixel;
            [MarshalAs(UnmanagedType.I8)]
            public System.Int64 ByteSize;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 Stride;
            public CsC_BitmapFormatRep Format;
            [MarshalAs(UnmanagedType.U4)]
            public System.UInt32 ColorSpace = 0;
            public Rect SourceCrop;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;

            /// <summary>
            /// Format and SourceCrop are structs whose fields default to zero, so their own
            /// boundaryCheck values are set here. The outer boundaryCheck comes from its field
            /// initializer, which runs before this body.
            /// </summary>
            public CsC_BitmapImageRep()
            {
                SourceCrop.boundaryCheck = 4207853790u;

                this.Format.boundaryCheck = 4207853790u;
                Format.typeCode = 0;
            }
        }
        /// <summary>
        /// Holds two doubles and no boundaryCheck, so it is not interchangeable with CsC_Point2D,
        /// the point type CsC_PickWhiteBalanceGain takes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class Point2D
        {
            [MarshalAs(UnmanagedType.R8)]
            public System.Double x;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double y;
            public Point2D(System.Double _x, System.Double _y)
            {
                this.x = _x;
                this.y = _y;
            }
        }
        /// <summary>
        /// The include and generate flags are Int32 fields with defaults of 1 or 0, not the byte
        /// kTrue and kFalse used elsewhere. This object is laid out inline as the first field of
        /// the TIFF, JPEG and JPEG 2000 configs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_ImageExportCommonConfig
        {
            public System.Int32 includeExif = 1;
            public System.Int32 includeGps = 1;
            public System.Int32 includeXmp = 1;
            public System.Int32 includeIptc = 1;
            public System.Int32 generateNewPreview = 0;
            public System.Int32 includePreview = 1;
            public System.Int32 includeMetricCalibration = 1;
            public System.Int32 includeDistortionParameters = 0;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 xmpSize = 0x4000;
            /// <summary>
            /// A raw address used alongside iccProfileSize. This object does not own the bytes it
            /// points to, so they must stay valid while a writer uses the config.
            /// </summary>
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr iccProfileData;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 iccProfileSize = 0;
            /// <summary>
            /// Another raw address, passed through unchanged. Whatever it refers to must sit in
            /// unmanaged or pinned memory, since a managed array could move.
            /// </summary>
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr geoTiffFieldList;
            /// <summary>
            /// SizeConst applies only to array and fixed-string forms, so it has no effect on this
            /// scalar U4. The same holds for the other scalar fields in this file that carry it.
            /// </summary>
            [MarshalAs(UnmanagedType.U4, SizeConst=1)]
            public System.UInt32 geoTiffFieldCount = 0;
            [MarshalAs(UnmanagedType.U4)]
            public System.UInt32 outputBitDepth = 0;
            [MarshalAs(UnmanagedType.R8, SizeConst=1)]
            public System.Double overWriteOutputFocalLength = 0;
            public System.Int32 rotateBitmapImage = 0;
            [MarshalAs(UnmanagedType.U4)]
            public System.UInt32 boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// commonConfig has no initializer. The object assigned to it is laid out inline at offset
        /// 0 of the native structure, not passed as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_TiffConfig
        {
            public CsC_ImageExportCommonConfig commonConfig;
            public System.Int32 writeMetaDataForMultiHeadImage = 0;
            /// <summary>
            /// Sent as the enum's code, noTiling (0) by default. compression follows as another I4.
            /// </summary>
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public CFunctions.CsC_TiffTileSize tileSize = CFunctions.CsC_TiffTileSize.noTiling;
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public CFunctions.CsC_TiffCompressionScheme compression = CFunctions.CsC_TiffCompressionScheme.None;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// After the inline commonConfig, colorSpace starts at 1 and quality at 80. Both are sent
        /// as plain ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_JpegConfig
        {
            public CsC_ImageExportCommonConfig commonConfig;
            public System.Int32 colorSpace = 1;
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 quality = 80;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Three ints occupy 0 to 12, and with Pack = 8 four padding bytes put xRms at 16, yRms at
        /// 24 and lenRms at 32, then boundaryCheck at 40, for 48 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_StitchingMetrics
        {
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 interrestPoints = 0;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 acceptedTiePoints = 0;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 rejectedTiePoints = 0;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double xRms = 0;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double yRms = 0;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double lenRms = 0;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Identical layout to CsC_StitchingMetrics, 48 bytes, but a distinct type that only the
        /// stacking calls take.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_StackingMetrics
        {
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 interrestPoints = 0;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 acceptedTiePoints = 0;
            [MarshalAs(UnmanagedType.I4)]
            public System.Int32 rejectedTiePoints = 0;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double xRms = 0;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double yRms = 0;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double lenRms = 0;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_Jp2Config
        {
            public CsC_ImageExportCommonConfig commonConfig;
            [MarshalAs(UnmanagedType.I4)]
            public CFunctions.CsC_Jp2Quality quality = CsC_Jp2Quality.Medium;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// BlackClamp starts at kTrue and DigitalOffset at kFalse, as one-byte flags. Two padding
        /// bytes put dualExposureMode at 4 and boundaryCheck at 8, for 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_DecodingFlags
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte BlackClamp = CFunctions.kTrue;
            [MarshalAs(UnmanagedType.U1)]
            public byte DigitalOffset = CFunctions.kFalse;

            [MarshalAs(UnmanagedType.I4)]
            public int dualExposureMode = 0;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// roi is a Rect struct, so its boundaryCheck is set in the constructor, while the outer
        /// one comes from the field initializer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_SharpnessParam
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte outputSharpnessHeatMap = kFalse;
            public Rect roi;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;

            public CsC_SharpnessParam()
            {
                roi.boundaryCheck = 4207853790u;
            }
        }
        /// <summary>
        /// Holds two float results followed by boundaryCheck. CsC_ComputeSharpnessOnRegion writes
        /// them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_SharpnessMetricOutput
        {
            [MarshalAs(UnmanagedType.R4)]
            public float medianSharpness;
            [MarshalAs(UnmanagedType.R4)]
            public float globalSharpness;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Eleven doubles followed by an int. All start at 0 except h, which starts at -1.0. The
        /// type is used inline inside CsC_ConvertingFlags and also as separate calibration
        /// arguments to CsC_Stacking.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_GeometricCorrection
        {
            [MarshalAs(UnmanagedType.R8)]
            public double xp = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double yp = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double k1 = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double k2 = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double k3 = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double p1 = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double p2 = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double b1 = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double b2 = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double c = 0;
            [MarshalAs(UnmanagedType.R8)]
            public double h = -1.0;
            [MarshalAs(UnmanagedType.I4)]
            public int orientation = 0;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// A one-dimensional array as native code receives it: a pointer slot holding a
        /// SAFEARRAY-shaped descriptor { uint16 cDims = 1; uint16 fFeatures; uint32 cbElements;
        /// uint32 cLocks; void* pvData; uint32 cElements; int32 lLbound = 0 } (32 bytes), with the
        /// elements following it in the same block. The block is malloc'd (NativeMemory.Alloc) and
        /// owned by this object, which frees it when collected. The copy back of an [In, Out] call
        /// makes a new object for every slot, so native code that fills a structure leaves a new
        /// malloc'd block in each slot (copying arrays it keeps), whether it succeeds or fails,
        /// and frees none of the caller's.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe class SafeArrayField
        {
            /// <summary>
            /// Zero means no array. Length, ToBytes and the finalizer all accept that case, and the
            /// indexer rejects every index.
            /// </summary>
            public IntPtr descriptor;

            /// <summary>
            /// Creates an empty slot with descriptor left at zero.
            /// </summary>
            public SafeArrayField() { }

            /// <summary>
            /// For a short[] of 3 elements, this allocates 32 + 3 * 2 = 38 zeroed bytes and writes
            /// cDims 1, cbElements 2, pvData as descriptor + 32 and cElements 3. fFeatures, cLocks
            /// and lLbound stay at the zero that AllocZeroed gives.
            /// </summary>
            private SafeArrayField(Array source, int elementSize)
            {
                // A null array is no array: the slot stays empty, as a null SAFEARRAY was.
                if (source == null) return;
                descriptor = (IntPtr)NativeMemory.AllocZeroed((nuint)(32 + source.Length * elementSize));
                *(ushort*)descriptor = 1;
                *(uint*)(descriptor + 4) = (uint)elementSize;
                *(IntPtr*)(descriptor + 16) = descriptor + 32;
                *(uint*)(descriptor + 24) = (uint)source.Length;
                // The source is pinned only for the copy, so the block holds its own copy, and
                // later changes to the managed array do not reach native code.
                GCHandle pin = GCHandle.Alloc(source, GCHandleType.Pinned);
                Buffer.MemoryCopy((void*)pin.AddrOfPinnedObject(), (void*)(descriptor + 32), source.Length * elementSize, source.Length * elementSize);
                pin.Free();
            }

            /// <summary>
            /// Frees the block when the object is collected. NativeMemory.Free accepts a null
            /// pointer, so an empty slot needs no check. Ownership is per object: a block must
            /// belong to exactly one SafeArrayField.
            /// </summary>
            ~SafeArrayField()
            {
                NativeMemory.Free((void*)descriptor);
            }

            /// <summary>
            /// Reads pvData at offset 16 instead of assuming descriptor + 32, so it also follows
            /// blocks that native code built.
            /// </summary>
            private byte* Data { get { return *(byte**)(descriptor + 16); } }

            private uint ElementSize { get { return *(uint*)(descriptor + 4); } }

            /// <summary>
            /// Reads cElements at offset 24 as an int, and returns zero for an empty slot.
            /// </summary>
            public int Length { get { return descriptor == IntPtr.Zero ? 0 : *(int*)(descriptor + 24); } }

            /// <summary>
            /// An element of a double, short (read as its UTF-16 code unit) or byte array.
            /// </summary>
            public double this[int i]
            {
                // Casting i to uint folds the negative case into one compare: -1 becomes
                // 4294967295, which is never below Length. The element width picks the read: 8
                // bytes as a double, 2 as a ushort, any other width as a byte, so a short of -1
                // reads back as 65535.
                get
                {
                    if ((uint)i >= (uint)Length) throw new IndexOutOfRangeException();
                    return ElementSize == 8 ? ((double*)Data)[i] : ElementSize == 2 ? ((ushort*)Data)[i] : Data[i];
                }
                // Narrowing casts drop the fraction, so writing 3.7 into a byte or short array
                // stores 3.
                set
                {
                    if ((uint)i >= (uint)Length) throw new IndexOutOfRangeException();
                    if (ElementSize == 8) ((double*)Data)[i] = value;
                    else if (ElementSize == 2) ((ushort*)Data)[i] = (ushort)value;
                    else Data[i] = (byte)value;
                }
            }

            /// <summary>
            /// Copies Length * ElementSize raw bytes into a new managed array that is independent
            /// of the block; for example, 3 doubles give 24 bytes.
            /// </summary>
            public byte[] ToBytes()
            {
                return Length == 0 ? new byte[0] : new Span<byte>(Data, Length * (int)ElementSize).ToArray();
            }

            /// <summary>
            /// A null array still yields a SafeArrayField object, one with descriptor zero, so
            /// after such an assignment the slot is never a null reference. The source type fixes
            /// the element size at 8, 2 or 1.
            /// </summary>
            public static implicit operator SafeArrayField(double[] source) { return new SafeArrayField(source, 8); }
            public static implicit operator SafeArrayField(short[] source) { return new SafeArrayField(source, 2); }
            public static implicit operator SafeArrayField(byte[] source) { return new SafeArrayField(source, 1); }
        }

        /// <summary>
        /// The field order here is the native layout, so fields can be added or moved only together
        /// with the native declaration. Most settings are a one-byte Enabled flag followed by its
        /// values, with the defaults the initializers give.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_ConvertingFlags
        {
            /// <summary>
            /// Calls CsC_GetConvertConfigVersion, so constructing flags loads the native library
            /// and throws DllNotFoundException if it cannot be found. Field initializers run before
            /// this body, so the other defaults are already set. outputFormat is a struct and gets
            /// its boundaryCheck here.
            /// </summary>
            public CsC_ConvertingFlags()
            {
                version = CsC_GetConvertConfigVersion();
                this.outputFormat.boundaryCheck = 4207853790u;
                this.outputFormat.typeCode = 0;
            }
            [MarshalAs(UnmanagedType.I4)]
            public int version;
            [MarshalAs(UnmanagedType.I4)]
            public CanvasClip canvasClip = CanvasClip.CanvasClipMaintainDimensions;

            [MarshalAs(UnmanagedType.U1)]
            public byte crop = CFunctions.kFalse;
            [MarshalAs(UnmanagedType.I4)]
            public int x;
            [MarshalAs(UnmanagedType.I4)]
            public int y;
            [MarshalAs(UnmanagedType.I4)]
            public int width;
            [MarshalAs(UnmanagedType.I4)]
            public int height;
            [MarshalAs(UnmanagedType.U1)]
            public byte scale = CFunctions.kFalse;
            [MarshalAs(UnmanagedType.R8)]
            public double scaleFactor = 0;

            [MarshalAs(UnmanagedType.I4)]
            public int destWidth = 0;
            [MarshalAs(UnmanagedType.I4)]
            public int destHeight = 0;

            public CsC_BitmapFormatRep outputFormat;

            [MarshalAs(UnmanagedType.I4)]
            public int outputColorSpace = 1;

            [MarshalAs(UnmanagedType.U1)]
            public byte exposureWarningMaskEnabled = kFalse;

            [MarshalAs(UnmanagedType.R4)]
            public float exposureWarningThresholdOver = 1.0f;

            [MarshalAs(UnmanagedType.R4)]
            public float exposureWarningThresholdUnder = 0.0f;

            [MarshalAs(UnmanagedType.U1)]
            public byte clipWarningMaskEnabled = kFalse;

            /// <summary>
            /// Starts at -1 rather than 0, unlike the other ints in this class.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int clipWarningCount = -1;

            [MarshalAs(UnmanagedType.U1)]
            public byte noiseModelEnabled = kFalse;

            /// <summary>
            /// noiseModelP1 and noiseModelP2 have no initializers, so they start at 0 while
            /// noiseModelEnabled is kFalse.
            /// </summary>
            [MarshalAs(UnmanagedType.R4)]
            public float noiseModelP1;

            [MarshalAs(UnmanagedType.R4)]
            public float noiseModelP2;

            [MarshalAs(UnmanagedType.U1)]
            public byte contrastEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float contrast = 0;
            [MarshalAs(UnmanagedType.U1)]
            public byte brightnessEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float brightness = 0;
            [MarshalAs(UnmanagedType.U1)]
            public byte saturationEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float saturation = 0;
            [MarshalAs(UnmanagedType.U1)]
            public byte exposureEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float exposure = 0;
            [MarshalAs(UnmanagedType.U1)]
            public byte gainEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float gain = 1;

            /// <summary>
            /// The level, color-balance and level-target groups have no initializers, so their
            /// Enabled bytes and all their values start at zero.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte blackLevelEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float blackLevelRed;
            [MarshalAs(UnmanagedType.R4)]
            public float blackLevelGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float blackLevelBlue;
            [MarshalAs(UnmanagedType.U1)]
            public byte midtoneLevelEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float midtoneLevelRed;
            [MarshalAs(UnmanagedType.R4)]
            public float midtoneLevelGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float midtoneLevelBlue;
            [MarshalAs(UnmanagedType.U1)]
            public byte whiteLevelEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteLevelRed;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteLevelGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteLevelBlue;
            [MarshalAs(UnmanagedType.U1)]
            public byte colorBalanceShadowEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceShadowRed;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceShadowGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceShadowBlue;
            [MarshalAs(UnmanagedType.U1)]
            public byte colorBalanceMidtoneEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceMidtoneRed;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceMidtoneGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceMidtoneBlue;
            [MarshalAs(UnmanagedType.U1)]
            public byte colorBalanceHighlightEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceHighlightRed;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceHighlightGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float colorBalanceHighlightBlue;

            [MarshalAs(UnmanagedType.U1)]
            public byte blackLevelTargetEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float blackLevelTargetRed;
            [MarshalAs(UnmanagedType.R4)]
            public float blackLevelTargetGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float blackLevelTargetBlue;
            [MarshalAs(UnmanagedType.U1)]
            public byte whiteLevelTargetEnabled;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteLevelTargetRed;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteLevelTargetGreen;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteLevelTargetBlue;

            [MarshalAs(UnmanagedType.U1)]
            public byte sharpeningEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float sharpeningAmount = 0;
            [MarshalAs(UnmanagedType.R4)]
            public float sharpeningRadius = 0.8f;
            [MarshalAs(UnmanagedType.R4)]
            public float sharpeningThreshold = 0;
            [MarshalAs(UnmanagedType.R4)]
            public float haloSuppressionAmount = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte noiseReductionEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float luminanceNoiseReductionAmount = 0;
            [MarshalAs(UnmanagedType.R4)]
            public float colorNoiseReductionAmount = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte noiseReductionSinglePixelEnabled = kFalse;
            [MarshalAs(UnmanagedType.U1)]
            public byte noiseReductionPerformanceOptimized = kFalse;

            [MarshalAs(UnmanagedType.U1)]
            public byte clarityEnabled = kFalse;
            [MarshalAs(UnmanagedType.I4)]
            public int clarityMethod = 0;
            [MarshalAs(UnmanagedType.R4)]
            public float clarityFactor = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte shadowRecoveryEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float shadowRecovery = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte highlightRecoveryEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float highlightRecovery = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte enableLinearPath = kFalse;

            /// <summary>
            /// Has no initializer, so it starts as the enum's zero value.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public LinearPathType linearPathType;

            [MarshalAs(UnmanagedType.U1)]
            public byte skipAfterDebayering = kFalse;

            [MarshalAs(UnmanagedType.I4)]
            public PolynomialTransformStage polynomialTransformStage = PolynomialTransformStage.None;

            [MarshalAs(UnmanagedType.U1)]
            public byte polynomialTransformNormalized = kFalse;

            [MarshalAs(UnmanagedType.R4)]
            public float polynomial_ax = 0;

            [MarshalAs(UnmanagedType.R4)]
            public float polynomial_bx = 0;

            [MarshalAs(UnmanagedType.R4)]
            public float polynomial_cx = 1;

            [MarshalAs(UnmanagedType.R4)]
            public float polynomial_ay = 0;

            [MarshalAs(UnmanagedType.R4)]
            public float polynomial_by = 0;

            [MarshalAs(UnmanagedType.R4)]
            public float polynomial_cy = 1;

            [MarshalAs(UnmanagedType.U1)]
            public byte aerialDehazingEnabled = kFalse;
            [MarshalAs(UnmanagedType.I4)]
            public int aerialDehazingAdaptivity = 2;
            [MarshalAs(UnmanagedType.R4)]
            public float aerialDehazingBlendingFactor = 1;
            [MarshalAs(UnmanagedType.R4)]
            public float aerialDehazingAmount = 0;

            [MarshalAs(UnmanagedType.I4)]
            public OrientationMode orientationMode = OrientationMode.rotateAuto;

            [MarshalAs(UnmanagedType.U1)]
            public byte whiteBalanceGainEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteBalanceGainRed = 0;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteBalanceGainGreen = 0;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteBalanceGainBlue = 0;
            [MarshalAs(UnmanagedType.I4)]
            public int whiteBalanceMode = 1;
            [MarshalAs(UnmanagedType.I4)]
            public int whiteBalanceTemperature = 5000;
            [MarshalAs(UnmanagedType.R4)]
            public float whiteBalanceTint = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte geometricCorrectionCompensationEnabled = kFalse;
            [MarshalAs(UnmanagedType.R4)]
            public float geometricCompensationPressure = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte geometricCorrectionEnabled = kFalse;
            [MarshalAs(UnmanagedType.I4)]
            public GeometricCorrectionMethod geometricCorrectionMethod = GeometricCorrectionMethod.Precise;
            /// <summary>
            /// Created up front with its own defaults, h included, unlike the SafeArrayField slots
            /// below, which start null.
            /// </summary>
            public CsC_GeometricCorrection geometricCorrection = new CsC_GeometricCorrection();

            [MarshalAs(UnmanagedType.U1)]
            public byte lightFalloffCorrectionEnabled = kFalse;

            [MarshalAs(UnmanagedType.U1)]
            public byte chromaticAberrationCorrectionEnabled = kFalse;

            [MarshalAs(UnmanagedType.R4)]
            public float purpleFringingSuppressionAmount = 0;

            [MarshalAs(UnmanagedType.U1)]
            public byte purpleFringingSuppressionEnabled = kFalse;

            [MarshalAs(UnmanagedType.U1)]
            public byte colorAntiAliasingEnabled = kFalse;

            [MarshalAs(UnmanagedType.U1)]
            public byte autoExposureEnabled = kFalse;

            [MarshalAs(UnmanagedType.U1)]
            public byte doRawBlackSubtract = kTrue;

            [MarshalAs(UnmanagedType.U1)]
            public byte doBlackClamp = kFalse;

            [MarshalAs(UnmanagedType.I4)]
            public int dualExposureOutput = 0;

            /// <summary>
            /// Each slot is one pointer-sized field in the native layout and holds the descriptor
            /// address, or zero. Assigning a double[], short[] or byte[] converts it implicitly and
            /// copies the data into a new native block.
            /// </summary>
            public SafeArrayField redCurve;
            public SafeArrayField greenCurve;
            public SafeArrayField blueCurve;
            public SafeArrayField lumaCurve;
            public SafeArrayField rgbCurve;
            
            public SafeArrayField filmCurveFileName;
            public SafeArrayField iccProfileFileName;
            public SafeArrayField gainMaskFileName;
            public SafeArrayField offsetMaskFileName;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Three doubles and no boundaryCheck, 24 bytes. CsC_ValueRangeInt below is the 12-byte int
        /// counterpart.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_ValueRange
        {
            [MarshalAs(UnmanagedType.R8)]
            public double MinValue;
            [MarshalAs(UnmanagedType.R8)]
            public double MaxValue;
            [MarshalAs(UnmanagedType.R8)]
            public double DefaultValue;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_ValueRangeInt
        {
            [MarshalAs(UnmanagedType.I4)]
            public int MinValue;
            [MarshalAs(UnmanagedType.I4)]
            public int MaxValue;
            [MarshalAs(UnmanagedType.I4)]
            public int DefaultValue;
        }
        /// <summary>
        /// All members are formatted classes laid out inline in this order. Padding follows a
        /// 12-byte int range where the next double range needs 8-byte alignment. ClarityMethod and
        /// AerialDehazingAdaptivity are the int-typed ranges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_ConvertingFlagesValueRange
        {
            public CsC_ValueRange Exposure;

            public CsC_ValueRange Contrast;

            public CsC_ValueRange Brightness;

            public CsC_ValueRange Saturation;

            public CsC_ValueRange ShadowRecovery;

            public CsC_ValueRange HighlightRecovery;

            public CsC_ValueRange BlackLevel;

            public CsC_ValueRange WhiteLevel;

            public CsC_ValueRange MidtoneLevel;

            public CsC_ValueRange CurveInOut;

            public CsC_ValueRangeInt ClarityMethod;
            public CsC_ValueRange ClarityFactor;

            public CsC_ValueRange SharpeningAmountRange;
            public CsC_ValueRange SharpeningRadiusRange;
            public CsC_ValueRange SharpeningThresholdRange;
            public CsC_ValueRange haloSuppressionAmountRange;

            public CsC_ValueRangeInt AerialDehazingAdaptivity;
            public CsC_ValueRange AerialDehazingAmountRange;
            public CsC_ValueRange AerialDehazingBlendingFactor;

            public CsC_ValueRange LuminanceNoiseReductionAmount;

            public CsC_ValueRange ColorNoiseReductionAmount;

            public CsC_ValueRange WhiteBalanceGain;

            public CsC_ValueRange GeometricCorrectionFocalLengthRange;
            public CsC_ValueRange GeometricCorrectionPixelPitchRange;
            public CsC_ValueRange GeometricCorrectionShiftRange;
            public CsC_ValueRange GeometricCorrectionPolinomRange;
            public CsC_ValueRange GeometricCorrectionAffinityRange;

            public CsC_ValueRange PurpleFringingSuppressionAmountRange;
        }
        /// <summary>
        /// Signed numerator and unsigned denominator. The type sits inline as the GPS altitude and
        /// as the three IMU angles.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_Rational
        {
            [MarshalAs(UnmanagedType.I4)]
            public int Numerator;
            [MarshalAs(UnmanagedType.U4)]
            public uint Denumerator;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Four doubles followed by boundaryCheck, filled as the [Out] argument of
        /// CsC_PickWhiteBalanceGain.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_Color
        {
            [MarshalAs(UnmanagedType.R8)]
            public System.Double Red;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double Green;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double Blue;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double Alpha;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_Point2D
        {
            [MarshalAs(UnmanagedType.R8)]
            public System.Double x;
            [MarshalAs(UnmanagedType.R8)]
            public System.Double y;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// HasDate and IsGpsTime are one-byte flags that start at 0. Layout: HasDate at 0, Year at
        /// 4, Month at 8, Day at 12, Hours at 16, Minutes at 20, Seconds at 24, IsGpsTime at 32 and
        /// boundaryCheck at 36, for 40 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_GpsDateTimeComponents
        {
            [MarshalAs(UnmanagedType.U1, SizeConst=1)]
            public System.Byte HasDate = 0;
            [MarshalAs(UnmanagedType.U4, SizeConst=1)]
            public System.UInt32 Year;
            [MarshalAs(UnmanagedType.U4, SizeConst=1)]
            public System.UInt32 Month;
            [MarshalAs(UnmanagedType.U4, SizeConst=1)]
            public System.UInt32 Day;
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 Hours;
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 Minutes;
            [MarshalAs(UnmanagedType.R8, SizeConst=1)]
            public System.Double Seconds;
            [MarshalAs(UnmanagedType.U1, SizeConst=1)]
            public System.Byte IsGpsTime = 0;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Both nested objects are created by initializers and sit inline in the native layout,
        /// ahead of and behind the latitude and longitude fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_GpsData
        {
            public CsC_GpsDateTimeComponents GpsDateTimeStamp = new CsC_GpsDateTimeComponents();
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 LatitudeDegrees;
            [MarshalAs(UnmanagedType.R8, SizeConst=1)]
            public System.Double LatitudeMinutes;
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 LatitudeSign;
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 LongitudeDegrees;
            [MarshalAs(UnmanagedType.R8, SizeConst=1)]
            public System.Double LongitudeMinutes;
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 LongitudeSign;
            public CsC_Rational AltitudeMeters = new CsC_Rational();
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Carries only a native pointer and boundaryCheck. CsC_GetRawHistogramData fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_RawHistogramData
        {
            /// <summary>
            /// Data containing the histogram values. Use CsC_FreeNativeMemory to free the memory containing the histogram data.
            /// </summary>
            [MarshalAs(UnmanagedType.SysUInt, SizeConst=1)]
            public System.IntPtr data;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_String
        {
            [MarshalAs(UnmanagedType.SysUInt, SizeConst=1)]
            public System.IntPtr data;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Three inline CsC_Rational values, then YawRef as an int, then boundaryCheck.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_ImuData
        {
            public CsC_Rational Pitch = new CsC_Rational();
            public CsC_Rational Roll = new CsC_Rational();
            public CsC_Rational Yaw = new CsC_Rational();
            [MarshalAs(UnmanagedType.I4, SizeConst=1)]
            public System.Int32 YawRef;
            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Lets native code ask managed code for memory. allocate holds a function pointer to a
        /// managed callback that creates and pins a byte array of the requested size, and the
        /// static methods hand those arrays back after the call. Per-instance bookkeeping lives in
        /// the static gAllocHandles table rather than in fields, since every instance field is part
        /// of the layout native code sees; static fields and nested types take no room in it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_Allocator : System.IDisposable
        {
            /// <summary>
            /// Keeps the callback delegate reachable. The function pointer in allocate does not
            /// keep it alive by itself, so without this reference the garbage collector could
            /// reclaim it while native code still holds the pointer.
            /// </summary>
            private struct AllocHandle
            {
                public AllocateFunc func;
                public List<AllocatedBuffer> buffers;
            }
            /// <summary>
            /// Shared by all instances and keyed by object reference, so every access takes a lock
            /// on it. An entry lives from the constructor until ReleaseAllocator or Dispose, and
            /// until then it keeps both the allocator and its pinned arrays reachable.
            /// </summary>
            static private Dictionary<CsC_Allocator, AllocHandle> gAllocHandles = new Dictionary<CsC_Allocator, AllocHandle>();

            /// <summary>
            /// Receives the byte count native code asks for and returns the address of the pinned
            /// array.
            /// </summary>
            public delegate System.IntPtr AllocateFunc(uint bytes);
            [MarshalAs(UnmanagedType.SysUInt, SizeConst=1)]
            public System.IntPtr allocate;
            /// <summary>
            /// Address of the most recently allocated buffer. It is reset to zero whenever the
            /// buffers are released.
            /// </summary>
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr mBufferPtr;
            /// <summary>
            /// Nothing in this class sets mUsesNativeMemory, the four mNativeReference fields or
            /// the four mNativeMemSize fields beyond their zero defaults.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public byte mUsesNativeMemory;
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr mNativeReference0;
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr mNativeReference1;
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr mNativeReference2;
            [MarshalAs(UnmanagedType.SysUInt)]
            public System.IntPtr mNativeReference3;
            [MarshalAs(UnmanagedType.I8)]
            public System.Int64 mNativeMemSize0;
            [MarshalAs(UnmanagedType.I8)]
            public System.Int64 mNativeMemSize1;
            [MarshalAs(UnmanagedType.I8)]
            public System.Int64 mNativeMemSize2;
            [MarshalAs(UnmanagedType.I8)]
            public System.Int64 mNativeMemSize3;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
            
            /// <summary>
            /// Pairs the array with its pinning handle so both can be released together: the array
            /// reference keeps the object alive, and the handle keeps it from moving.
            /// </summary>
            private struct AllocatedBuffer
            {
                public byte[] buffer;
                public System.Runtime.InteropServices.GCHandle handle;
            };

            /// <summary>
            /// allocFunction lets the caller supply each array. If it is null, or returns null, a
            /// new zeroed byte[size] is used.
            /// </summary>
            public CsC_Allocator(Func<UInt32, byte[]> allocFunction = null)
            {
                // Each native request pins another array and appends it, so a call that allocates
                // twice leaves two entries. The lookup gAllocHandles[this] throws
                // KeyNotFoundException if native code calls after the allocator was released.
                AllocateFunc delFunc = delegate(UInt32 size)
                {
                    var buffer = allocFunction?.Invoke(size) ?? new byte[size];
                    var hndl = System.Runtime.InteropServices.GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    mBufferPtr = hndl.AddrOfPinnedObject();
                    lock (gAllocHandles)
                    {
                        gAllocHandles[this].buffers.Add(new AllocatedBuffer { handle = hndl, buffer = buffer });
                    }
                    return mBufferPtr;
                };

                // The entry is added before allocate is set, so the table already holds the
                // delegate by the time native code can get a pointer to it.
                lock (gAllocHandles)
                {
                    gAllocHandles.Add(this, new AllocHandle { func = delFunc, buffers = new List<AllocatedBuffer>() });
                }
                allocate = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(delFunc);
            }

            /// <summary>
            /// For calls that allocate exactly once: it unpins that array, empties the list and
            /// returns the array, leaving the allocator registered for reuse. More than one buffer
            /// throws SdkException, and with none, buffers[0] throws ArgumentOutOfRangeException.
            /// An allocator already released throws SdkException.
            /// </summary>
            public static byte[] GetAndReleaseBufferFor(CsC_Allocator allocator)
            {
                lock(gAllocHandles)
                {
                    if (!gAllocHandles.ContainsKey(allocator))
                    {
                        throw new SdkException("Internal ImageSDK Error: Cannot get buffer from CsC_Allocator that is unused!");
                    }
                    if (gAllocHandles[allocator].buffers.Count > 1)
                    {
                        throw new SdkException("Internal ImageSDK Error: The CsC_Allocator has allocated more than one buffer, from C context.\nBut used in C# as if it has only allocated a single buffer!");
                    }

                    //unpinning
                    var hndl = gAllocHandles[allocator].buffers[0];
                    // Clear below removes the entry, so ReleaseAllocator will not free the same
                    // handle a second time.
                    hndl.handle.Free();
                    //unbox & unpin
                    var buffer = gAllocHandles[allocator].buffers[0].buffer;
                    gAllocHandles[allocator].buffers.Clear();
                    allocator.mBufferPtr = IntPtr.Zero;
                    return buffer;
                }
            }

            /// <summary>
            /// Returns the array at the given allocation order without unpinning it, so the array
            /// stays pinned and listed until ReleaseAllocator. With two buffers, index 1 is the
            /// second request, and index 2 throws SdkException.
            /// </summary>
            public static byte[] GetBufferWithIndex(CsC_Allocator allocator, UInt32 index)
            {
                lock (gAllocHandles)
                {
                    if (!gAllocHandles.ContainsKey(allocator))
                    {
                        throw new SdkException("Internal ImageSDK Error: Cannot get buffer from CsC_Allocator that is unused!");
                    }
                    if (gAllocHandles[allocator].buffers.Count <= index)
                    {
                        throw new SdkException("Internal ImageSDK Error: The CsC_Allocator buffer index out of range");
                    }

                    //no unpinning
                    var hndl = gAllocHandles[allocator].buffers[(int)index];
                    //unbox
                    var buffer = hndl.buffer;
                    return buffer;
                }
            }

            /// <summary>
            /// Unpins every array, empties the list and removes the entry. Calling it again finds
            /// no entry and returns, so Dispose may run more than once. Arrays already handed out
            /// stay usable as ordinary managed arrays, but after this the table no longer holds the
            /// callback delegate, so native code must not call allocate again.
            /// </summary>
            public static void ReleaseAllocator(CsC_Allocator allocator)
            {
                lock (gAllocHandles)
                {
                    if (!gAllocHandles.ContainsKey(allocator))
                    {
                        return;
                    }
                    foreach (var hndl in gAllocHandles[allocator].buffers)
                    {
                        hndl.handle.Free();
                    }
                    gAllocHandles[allocator].buffers.Clear();
                    allocator.mBufferPtr = IntPtr.Zero;
                    gAllocHandles.Remove(allocator);
                }
            }

            /// <summary>
            /// No finalizer backs this up, so an allocator that is never disposed stays in
            /// gAllocHandles with its arrays pinned.
            /// </summary>
            public void Dispose()
            {
                ReleaseAllocator(this);
            }

        }
        /// <summary>
        /// Same opaque shape as ImageHandle: only native code fills mHandle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class IceMaskingHandle
        {
            private System.IntPtr mHandle;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Same opaque shape. One type serves metadata databases, objects and iterators alike, so
        /// the compiler cannot stop one kind being passed where another is expected.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class MetaDataHandle
        {
            private System.IntPtr mHandle;

            [MarshalAs(UnmanagedType.U4)]
            public uint boundaryCheck = 4207853790u;
        }
        /// <summary>
        /// Four UInt32 fields with no MarshalAs, laid out in order, with boundaryCheck last as in
        /// the other classes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public class CsC_Version
        {
            public UInt32 major;
            public UInt32 minor;
            public UInt32 build;
            public UInt32 boundaryCheck = 4207853790u;
        }
    }
}
