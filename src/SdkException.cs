/**
 * @addtogroup ImageSdkCs
 * @{
 * @file
 * @brief C# managed exceptions.
 * @}
 */

using System;

namespace GARTARO.ImageSdk
{
    /**
     * @addtogroup ImageSdkCs
     * @{
     */

    /// <summary>
    /// Thrown by the Image Processing Sdk when an internal error occurs.
    /// </summary>
    public class SdkException : Exception
    {
        /// <summary>
        /// The error code of the exception. \image_sdk_status_enumeration
        /// </summary>
        public int Code { get; }

        /// <summary>
        /// The SdkException represents an internal error in the ImageSdk.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SdkException(string message) : base(message)
        {
            // A message-only exception always carries code 1.
            Code = 1;
        }

        /// <summary>
        /// The SdkException represents an internal error in the ImageSdk.
        /// </summary>
        /// <param name="code">The \ref Status error code.</param>
        /// <param name="message">The error message.</param>
        public SdkException(int code, string message) : base(message)
        {
            // The code is not validated. ThrowIfError passes the native status straight through,
            // or 15 when the error state changed under it.
            Code = code;
        }

        /// <summary>
        /// This replaces the base Exception.ToString. Its output carries only the message and code,
        /// without type name, stack trace or inner exception.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} (Error code: {1})", Message, this.Code);
        }
    }

    /// <summary>
    /// Thrown by the Image Processing SDK when an the C# layer made an invalid parameter call towards the C layer.
    /// </summary>
    public class InvalidParameterException : SdkException
    {
        /// <summary>
        /// Thrown by the Image Processing SDK when an invalid parameter was passed to the C layer.
        /// </summary>
        /// <param name="msg">The error message.</param>
        public InvalidParameterException(string msg) : base(4, msg)
        {
        }
    }

    /// <summary>
    /// Thrown by the Image Processing SDK when an sensor profile is not defined for this selector.
    /// </summary>
    public class TagNotFoundException : SdkException
    {
        /// <summary>
        /// Thrown by the Image Processing SDK when an sensor profile is not defined for this selector.
        /// </summary>
        /// <param name="msg">The error message.</param>
        public TagNotFoundException(string msg) : base(14, msg)
        {
        }
    }


    /// <summary>
    /// Thrown by the Image Processing SDK there is an inconsistency between the native and C# boundary.
    /// </summary>
    public class AbiBoundaryInconsistencyException : SdkException
    {
        /// <summary>
        /// Thrown by the Image Processing SDK there is an inconsistency between the native and C# boundary.
        /// </summary>
        /// <param name="msg">The error message.</param>
        public AbiBoundaryInconsistencyException(string msg) : base(16, msg)
        {
        }
    }

    /** @} */
}
