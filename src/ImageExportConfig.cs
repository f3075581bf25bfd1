/*
 * Translates the managed export settings for tiff, jpeg and jp2 output into the native interop
 * structures, and one native common config back into managed form. ImageExportCommonConfig holds
 * the settings the three formats share; each format class owns one, and its convert first calls
 * the common convert and then adds its own fields. Each convert pins managed buffers (the ICC
 * profile, the GeoTiff value arrays and the GeoTiff field array) and hands their GCHandles back
 * through garbageHandler. The native pointers in the result stay valid only while those handles
 * are held, so the caller must keep them until the native call returns and then free them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using GARTARO.ImageSdk.CInterface;
using GARTARO.ImageSdk.GeneratedC;
using static GARTARO.ImageSdk.CInterface.CFunctions;

namespace GARTARO.ImageSdk
{
    /// <summary>
    /// The common image export config class, only useful for exporting to tiff/jpeg/jp2 and their common attribut contained.
    /// </summary>
    public class ImageExportCommonConfig
    {
        /// <summary>
        /// Whether include Exif in the output file.
        /// </summary>
        public bool includeExif = true;
        /// <summary>
        /// Whether include GPS position in the output file.
        /// </summary>
        public bool includeGps = true;
        /// <summary>
        /// Whether include XMP in the output file.
        /// </summary>
        public bool includeXmp = true;
        public bool includeIptc = true;
        public bool generateNewPreview = false;
        public bool includePreview = true;
        public bool includeMetricCalibration = true;
        public DistortionParamType includeDistortionParameters = DistortionParamType.none;
        /// <summary>
        /// Passed through unchanged in both directions, with no range check.
        /// </summary>
        public int xmpSize = 16384;
        public BitDepth outputBitDepth = BitDepth.Unknown;
        public double overWriteOutputFocalLength = 0;
        /// <summary>
        /// An empty array means no profile: convert then sends a size of zero and leaves the native
        /// pointer at its default.
        /// </summary>
        public byte[] iccProfileData = new byte[0];
        public OrientationMode rotateBitmapImage = OrientationMode.rotate0degrees;
        /// <summary>
        /// When null, convert sends a count of zero and a null pointer; Revert always replaces it
        /// with a new array sized by the native count.
        /// </summary>
        public GeoTiffField[] geoTiffFieldList;

        /// <summary>
        /// Each native flag becomes true for any value other than kFalse, not only for kTrue.
        /// </summary>
        internal bool Revert(CsC_ImageExportCommonConfig cfg)
        {
            includeExif = cfg.includeExif != kFalse;
            includeGps = cfg.includeGps != kFalse;
            includeXmp = cfg.includeXmp != kFalse;
            includeIptc = cfg.includeIptc != kFalse;
            generateNewPreview = cfg.generateNewPreview != kFalse;
            includePreview = cfg.includePreview != kFalse;

            // Only pix4d is recognised; any other native value, known or not, falls back to none.
            switch (cfg.includeDistortionParameters)
            {
                case (int)CsC_DistortionParamType.pix4d:
                    includeDistortionParameters = DistortionParamType.pix4d;
                    break;
                default:
                    includeDistortionParameters = DistortionParamType.none;
                    break;
            }

            includeMetricCalibration = cfg.includeMetricCalibration != kFalse;

            // Cast without a range check, so an unknown native value becomes an undefined BitDepth
            // value; the same holds for rotateBitmapImage below.
            outputBitDepth = (BitDepth)cfg.outputBitDepth;

            overWriteOutputFocalLength = cfg.overWriteOutputFocalLength;

            rotateBitmapImage = (OrientationMode)cfg.rotateBitmapImage;

            xmpSize = cfg.xmpSize;

            // When the native size is zero or negative, the array already held is kept, so a
            // previous profile survives a Revert.
            if (cfg.iccProfileSize > 0)
            {
                iccProfileData = new byte[cfg.iccProfileSize];
                Marshal.Copy(cfg.iccProfileData, iccProfileData, 0, cfg.iccProfileSize);
            }

            geoTiffFieldList = new GeoTiffField[cfg.geoTiffFieldCount];

            // The stride is the marshalled size of one native field; entry i is read at the list
            // base plus i times this size, so with a size of 40 the third entry sits 80 bytes in.
            int geoTiffFieldSize = Marshal.SizeOf(typeof(CsC_GeoTiffField));

            for (int i = 0; i < cfg.geoTiffFieldCount; i++)
            {
                CsC_GeoTiffField item = (CsC_GeoTiffField)Marshal.PtrToStructure(
                    cfg.geoTiffFieldList + (i * geoTiffFieldSize),
                    typeof(CsC_GeoTiffField));
                // revert is called on the array element itself, so the struct fills in place;
                // copying it to a local first would leave the array entries at their defaults.
                geoTiffFieldList[i].revert(item);
            }
            return true;
        }

        /// <summary>
        /// The returned handles cover every pinned buffer, including those of each GeoTiff field,
        /// so a single list frees everything the result points to.
        /// </summary>
        internal CsC_ImageExportCommonConfig convert(out List<GCHandle> garbageHandler)
        {
            garbageHandler = new List<GCHandle>();

            var result = new CsC_ImageExportCommonConfig();

            result.includeExif = this.includeExif ? kTrue : kFalse;
            result.includeGps = this.includeGps ? kTrue : kFalse;
            result.includeXmp = this.includeXmp ? kTrue : kFalse;
            result.includeIptc = this.includeIptc ? kTrue : kFalse;
            result.generateNewPreview = this.generateNewPreview ? kTrue : kFalse;
            result.includePreview = this.includePreview ? kTrue : kFalse;

            switch (this.includeDistortionParameters)
            {
                case DistortionParamType.pix4d:
                    result.includeDistortionParameters = (int)CsC_DistortionParamType.pix4d;
                    break;
                default:
                    result.includeDistortionParameters = (int)CsC_DistortionParamType.none;
                    break;
            }

            result.includeMetricCalibration = this.includeMetricCalibration ? kTrue : kFalse;
            // Enum values are cast straight through, so the managed and native numbering must
            // match.
            result.outputBitDepth = (uint)this.outputBitDepth;
            result.overWriteOutputFocalLength = this.overWriteOutputFocalLength;
            result.rotateBitmapImage = (int)this.rotateBitmapImage;

            result.xmpSize = this.xmpSize;

            result.iccProfileSize = this.iccProfileData.Length;
            // With an empty profile no handle is made and the native pointer keeps its zero
            // default.
            if (result.iccProfileSize > 0)
            {
                GCHandle handle = GCHandle.Alloc(this.iccProfileData, GCHandleType.Pinned);
                result.iccProfileData = handle.AddrOfPinnedObject();
                garbageHandler.Add(handle);
            }

            if (this.geoTiffFieldList != null)
            {
                List<CsC_GeoTiffField> rawList = new List<CsC_GeoTiffField>();
                foreach (GeoTiffField item in geoTiffFieldList)
                {
                    // Each field pins its own value buffer; those handles join the outer list so
                    // the data pointers inside the field array remain valid.
                    var field = item.convert(out List<GCHandle> list);
                    rawList.Add(field);
                    garbageHandler.AddRange(list);
                }

                // An empty field array sends no pointer and keeps the count at the struct's zero
                // default, the same as a null list.
                if (rawList.Count > 0)
                {
                    // ToArray makes a fresh copy of the native structs, and that copy is what gets
                    // pinned and pointed to.
                    GCHandle handle = GCHandle.Alloc(rawList.ToArray(), GCHandleType.Pinned);
                    result.geoTiffFieldList = handle.AddrOfPinnedObject();
                    result.geoTiffFieldCount = (UInt32)rawList.Count;
                    garbageHandler.Add(handle);
                }
            }
            else
            {
                result.geoTiffFieldCount = 0;
                result.geoTiffFieldList = IntPtr.Zero;
            }

            return result;
        }
    }

    /// <summary>
    /// Tiff file export configuration.
    /// </summary>
    public class TiffConfig
    {
        /// <summary>
        /// Common configuration for multiple image exporting
        /// </summary>
        public ImageExportCommonConfig commonConfig;
        /// <summary>
        /// True if you wish to export as one tiff file for multiple head image setup.
        /// </summary>
        public bool writeMetaDataForMultiHeadImage = false;
        /// <summary>
        /// Set size of each tile for tile based tiff.
        /// </summary>
        public TiffTileSize tileSize = TiffTileSize.noTiling;
        /// <summary>
        /// Set compression scheme for Tiff export.
        /// </summary>
        public TiffCompressionScheme compression = TiffCompressionScheme.None;

        /// <summary>
        /// Constructor for tiff config export.
        /// </summary>
        public TiffConfig()
        {
            // Each format constructor creates a default common config, because convert
            // dereferences it unconditionally and would throw on null.
            commonConfig = new ImageExportCommonConfig();
        }

        /// <summary>
        /// All handles come from the common convert; the tiff-specific fields are plain values and
        /// pin nothing.
        /// </summary>
        internal CsC_TiffConfig convert(out List<GCHandle> garbageHandler) {
            var result = new CsC_TiffConfig();
            result.commonConfig = commonConfig.convert(out garbageHandler);
            result.writeMetaDataForMultiHeadImage =
                writeMetaDataForMultiHeadImage ? kTrue : kFalse;
            // Compression is cast directly, unlike tileSize, which is mapped case by case.
            result.compression = (CsC_TiffCompressionScheme)this.compression;

            switch (this.tileSize)
            {
                case TiffTileSize.tileSize256:
                    result.tileSize = CsC_TiffTileSize.tileSize256;
                    break;
                case TiffTileSize.tileSize512:
                    result.tileSize = CsC_TiffTileSize.tileSize512;
                    break;
                case TiffTileSize.tileSize1024:
                    result.tileSize = CsC_TiffTileSize.tileSize1024;
                    break;
                case TiffTileSize.tileSize2048:
                    result.tileSize = CsC_TiffTileSize.tileSize2048;
                    break;
                // Any tile size not listed, including noTiling itself, becomes noTiling.
                default:
                    result.tileSize = CsC_TiffTileSize.noTiling;
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Jpeg file export configuration.
    /// </summary>
    public class JpegConfig
    {
        /// <summary>
        /// Color space of the jpeg output, default to 1 = YCbCr
        /// </summary>
        public int colorSpace = 1;
        /// <summary>
        /// Quality of the jpeg ouput, values between 0 to 100
        /// </summary>
        public int quality = 80;
        /// <summary>
        /// Common configuration for multiple image exporting
        /// </summary>
        public ImageExportCommonConfig commonConfig;
        /// <summary>
        /// Constructor of the jpeg export config
        /// </summary>
        public JpegConfig()
        {
            commonConfig = new ImageExportCommonConfig();
        }

        /// <summary>
        /// colorSpace and quality are copied as they are; no clamping to the 0 to 100 quality range
        /// happens here.
        /// </summary>
        internal CsC_JpegConfig convert(out List<GCHandle> garbageHandler)
        {
            CsC_JpegConfig result = new CsC_JpegConfig();
            result.commonConfig = commonConfig.convert(out garbageHandler);
            result.colorSpace = colorSpace;
            result.quality = quality;
            return result;
        }

    }

    /// <summary>
    /// Jp2k file export configuration.
    /// </summary>
    public class Jp2Config
    {
        /// <summary>
        /// Common configuration for multiple image exporting
        /// </summary>
        public ImageExportCommonConfig commonConfig;
        /// <summary>
        /// Quality level of the Jp2k export, current available options : Lossless/ High/ Medium/ Low
        /// </summary>
        public Jp2ConfigQuality quality = Jp2ConfigQuality.Medium;
        /// <summary>
        /// Constructor of the jp2 export config
        /// </summary>
        public Jp2Config()
        {
            commonConfig = new ImageExportCommonConfig();
        }

        internal CsC_Jp2Config convert(out List<GCHandle> garbageHandler)
        {
            var result = new CsC_Jp2Config();
            result.commonConfig = commonConfig.convert(out garbageHandler);
            // Each known quality level maps to its native counterpart by name rather than by
            // number.
            switch (quality)
            {
                case Jp2ConfigQuality.LossLess:
                    result.quality = CsC_Jp2Quality.Lossless;
                    break;
                case Jp2ConfigQuality.High:
                    result.quality = CsC_Jp2Quality.High;
                    break;
                case Jp2ConfigQuality.Medium:
                    result.quality = CsC_Jp2Quality.Medium;
                    break;
                case Jp2ConfigQuality.Low:
                    result.quality = CsC_Jp2Quality.Low;
                    break;
                // An unlisted level leaves result.quality at the zero default of the native enum.
                default:
                    break;
            }
            return result;
        }

    }
}
