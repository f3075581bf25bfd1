using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GARTARO.ImageSdk
{
   /// <summary>
   /// An ImageTag object or struct containing value, (data) size and type information.
   /// Which is associated with an EXIF tag from an image file.
   /// </summary>
   public struct ImageTag
   {
      internal CInterface.CFunctions.ImageHandle mHandle;
      internal UInt16 mTagId;
      internal UInt16 mType;
      internal UInt32 mCount;
      internal UInt32 mValue;
      internal UInt32 mBytes;
      internal TagType mTagType;
      /// <summary>
      /// Caches the fetched payload; being a struct, a copy made before the first fetch does not
      /// share the cache.
      /// </summary>
      private byte[] dataCache;

      /// <summary>
      /// The image tag's ExifId as an unsigned integer
      /// </summary>
      public UInt16 TagId { get { return mTagId; } }
      /// <summary>
      /// The image tag's type as an ImageTagType enumerator <see cref="ImageTagType"/>
      /// </summary>
      public ImageTagType Type { get { return (ImageTagType)mType; } }
      /// <summary>
      /// The total number of entries of type ImageTag.type in the buffer 
      /// </summary>
      public UInt32 Count { get { return mCount; } }
      /// <summary>
      /// The total number of bytes in the buffer
      /// </summary>
      public UInt32 ByteSize { get { return mBytes; } }

      /// <summary>
      /// Attempts to return buffer data of the image tag
      /// </summary>
      public byte[] Data
      {
         get
         {
            // An empty tag has no payload, so null is returned rather than an empty array.
            if (mBytes == 0)
               return null;

            if (dataCache != null)
               return dataCache;

            byte[] _data = new byte[(int)mBytes];

            // The buffer is pinned so the native call can write into its fixed address; the
            // cleanup frees the pin even when the fetch throws.
            var bufferHandle = GCHandle.Alloc(_data, GCHandleType.Pinned);
            using (new ScopedCleanup(() => { bufferHandle.Free(); }))
            {
               switch (mTagType)
               {
                  // Exif and Tiff tags share the same native getter; only capture tags use
                  // another.
                  case TagType.Exif:
                  case TagType.Tiff:
                     Sdk.ThrowIfError(CInterface.CFunctions.CsC_GetTiffTagData(this.mHandle, mTagId, bufferHandle.AddrOfPinnedObject(), mBytes));
                     break;
                  case TagType.CaptureTag:
                     Sdk.ThrowIfError(CInterface.CFunctions.CsC_GetCaptureTagData(this.mHandle, mTagId, bufferHandle.AddrOfPinnedObject(), mBytes));
                     break;
                  default:
                     throw new System.ArgumentOutOfRangeException("The ImageTag's TagType is not supported! Valid tag types are Tiff, Exif and IxdeVik tags");
               }

               // Cached only after a successful fetch, so a failed read is retried next time.
               dataCache = _data;
            }
            return _data;
         }
      }

      /// <summary>
      /// Converts the image tags buffer into a C# string
      /// </summary>
      public string StringValue
      {
         get
         {
            // ASCII and BYTE payloads both become strings, with trailing NUL padding trimmed;
            // other types give null.
            if (mType == (int)ImageTagType.ifdASCII)
               return Encoding.ASCII.GetString(Data).TrimEnd('\0');
            if (mType == (int)ImageTagType.ifdBYTE)
               return Encoding.UTF8.GetString(Data).TrimEnd('\0');
            return null;
         }
      }

      /// <summary>
      /// Converts the image tag buffer into a C# Int
      /// </summary>
      public Int32 IntValue { get { return unchecked((Int32)this.mValue); } }

      /// <summary>
      /// Converts the image tag buffer into a C# unsigned Int
      /// </summary>
      public UInt32 UIntValue { get { return Convert.ToUInt32(this.mValue); } }

      /// <summary>
      /// Converts the image tag buffer into a C# double
      /// </summary>
      public Double DoubleValue
      {
         get
         {
            switch (this.Type)
            {
               case ImageTagType.ifdRATIONAL:
                  // Reads the payload as numerator then denominator in machine byte order; a zero
                  // denominator gives infinity or NaN, not an exception.
                  return 1.0 * this.URationalValue.Item1 / this.URationalValue.Item2;
               case ImageTagType.ifdSRATIONAL:
                  return 1.0 * this.RationalValue.Item1 / this.RationalValue.Item2;
               case ImageTagType.ifdDOUBLE:
                  // DOUBLE reads the 8-byte payload; FLOAT reinterprets the 32-bit inline value.
                  return BitConverter.ToDouble(this.Data, 0);
               case ImageTagType.ifdFLOAT:
                  return BitConverter.ToSingle(BitConverter.GetBytes(this.mValue), 0);
            }
            throw new System.TypeAccessException(string.Format("Could not convert image tag ({0}) to a double type!", this.Type));
         }
      }

      /// <summary>
      /// Converts the image tag buffer into a (signed) numerator and denominator pair
      /// </summary>
      public (Int32, Int32) RationalValue { get { return (BitConverter.ToInt32(this.Data, 0), BitConverter.ToInt32(this.Data, 4)); } }

      /// <summary>
      /// Converts the image tag buffer into a (unsigned) numerator and denominator pair
      /// </summary>
      public (UInt32, UInt32) URationalValue { get { return (BitConverter.ToUInt32(this.Data, 0), BitConverter.ToUInt32(this.Data, 4)); } }
      /// <summary>
      /// Converts the image tag value into a string
      /// </summary>
      public override string ToString()
      {
         switch ((ImageTagType)this.mType)
         {
            case ImageTagType.ifdASCII:
               return this.StringValue;
            case ImageTagType.ifdBYTE:
            case ImageTagType.ifdSHORT:
            case ImageTagType.ifdLONG:
               return this.UIntValue.ToString();
            case ImageTagType.ifdSBYTE:
            case ImageTagType.ifdSSHORT:
            case ImageTagType.ifdSLONG:
               return this.IntValue.ToString();
            case ImageTagType.ifdFLOAT:
            case ImageTagType.ifdDOUBLE:
               return this.DoubleValue.ToString();
            case ImageTagType.ifdRATIONAL:
               // Rationals print as "numerator / denominator" without being reduced or divided.
               return string.Format("{0} / {1}", this.URationalValue.Item1, this.URationalValue.Item2);
            case ImageTagType.ifdSRATIONAL:
               return string.Format("{0} / {1}", this.RationalValue.Item1, this.RationalValue.Item2);
            case ImageTagType.ifdUNDEFINED:
               // UNDEFINED payloads are opaque, so a fixed text is returned instead of data.
               return "Tag type is Undefined";
         }
         throw new Exception(string.Format("Unsupported ImageTag type: {0}, cannot not convert ToString()", this.mType));
      }

      /// <summary>
      /// Converts an ImageTag struct to C# byte object
      /// </summary>
      /// <exception cref="System.Exception">An Exception is thrown if the ImageTag type is not byte</exception>
      public static explicit operator byte(ImageTag tag)
      {
         if (tag.Type != ImageTagType.ifdBYTE)
            throw new Exception("Image tag type is not a BYTE type");
         // Convert throws when the value exceeds 255.
         return Convert.ToByte(tag.IntValue);
      }

      /// <summary>
      /// Converts an ImageTag struct to C# Int object
      /// </summary>
      /// <exception cref="System.Exception">An Exception is thrown if the ImageTag type is not a int32</exception>
      public static explicit operator int(ImageTag p)
      {
         // Accepts signed 16- and 32-bit tags only; unsigned types are refused even when small.
         if (p.Type != ImageTagType.ifdSLONG && p.Type != ImageTagType.ifdSSHORT)
            throw new Exception("Image tag type is not a 32 bit integer (LONG) type");
         return p.IntValue;
      }

      /// <summary>
      /// Converts an ImageTag struct to C# unsigned Int object
      /// </summary>
      /// <exception cref="System.Exception">An Exception is thrown if the ImageTag type is not a int32</exception>
      public static explicit operator uint(ImageTag p)
      {
         if (p.Type != ImageTagType.ifdLONG && p.Type != ImageTagType.ifdSHORT)
            throw new Exception("Image tag type is not a 32 bit unsigned integer (ULONG) type");
         return p.UIntValue;
      }

      /// <summary>
      /// Converts an ImageTag struct to C# double
      /// </summary>
      /// /// <exception cref="System.Exception">An Exception is thrown ifthe ImageTag type is not a double type</exception>
      public static explicit operator double(ImageTag p)
      {
         if (p.Type != ImageTagType.ifdDOUBLE && p.Type != ImageTagType.ifdFLOAT)
            throw new Exception("Image tag type is not a double type");
         return p.DoubleValue;
      }

      /// <summary>
      /// Converts an ImageTag struct to C# string
      /// </summary>
      /// <exception cref="System.Exception">An Exception is thrown if the ImageTag type is not a c# string (ifdASCII)</exception>
      public static explicit operator string(ImageTag p)
      {
         if (p.Type != ImageTagType.ifdASCII)
            throw new Exception("Image tag type is not a string (ASCII) type");
         return p.StringValue;
      }
   }
}
