using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace HPGraphicsAnalytics.Utils.Smbios
{
    /// <summary>
    /// Keeps the serialization constructor below so the exception can cross serialization
    /// boundaries.
    /// </summary>
    [Serializable]
    public class SmbiosException : Exception
    {
        /// <summary>
        /// Maps each status code to its localized message; codes that are not listed fall back to
        /// the enum name.
        /// </summary>
        static readonly Dictionary<SmbiosStatus, string> ErrorCodeMessageDictionary = new Dictionary<SmbiosStatus, string>
        {
            {SmbiosStatus.GENERAL_ERROR_CODE, SmbiosExceptionResource.GeneralErrorCode},
            {SmbiosStatus.INITIALIZE_TABLES_ERROR_CODE, SmbiosExceptionResource.InitializeTablesErrorCode},
            {SmbiosStatus.TABLE_NULL_REFERENCE, SmbiosExceptionResource.TableNullReference},
            {SmbiosStatus.OFFSET_OUT_OF_BOUNDS, SmbiosExceptionResource.OffsetOutOfBounds},
            {SmbiosStatus.EMPTY_TABLES, SmbiosExceptionResource.EmptyTables}
        };

        /// <summary>
        /// Gets or sets the _errorCode.
        /// </summary>
        public SmbiosStatus ErrorCode { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmbiosException"/> class.
        /// </summary>
        public SmbiosException()
        {
            // Constructors that take no code report the general error code.
            ErrorCode = SmbiosStatus.GENERAL_ERROR_CODE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmbiosException"/> class.
        /// </summary>
        /// <param name="message"></param>
        public SmbiosException(string message)
            : base(message)
        {
            ErrorCode = SmbiosStatus.GENERAL_ERROR_CODE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmbiosException"/> class.
        /// </summary>
        /// <param name="code"></param>
        public SmbiosException(SmbiosStatus code)
            : base(BuildErrorMessage(code))
        {
            ErrorCode = code;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmbiosException"/> class.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="innerException"></param>
        public SmbiosException(SmbiosStatus code, Exception innerException)
            : base(BuildErrorMessage(code), innerException)
        {
            ErrorCode = code;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmbiosException"/> class.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>
        public SmbiosException(SmbiosStatus code, string message)
            : base(message)
        {
            ErrorCode = code;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmbiosException"/> class.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public SmbiosException(SmbiosStatus code, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = code;
        }

        /// <summary>
        /// Smbios Exception protected constructor needed for serialization
        /// </summary>
        protected SmbiosException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Builds the message from the code alone, so that the resource lookup happens only when no
        /// message is given.
        /// </summary>
        private static string BuildErrorMessage(SmbiosStatus smbiosStatus)
        {
            if (!ErrorCodeMessageDictionary.ContainsKey(smbiosStatus))
            {
                // Falls back to the enum name, for example "EMPTY_TABLES", when no resource string
                // is mapped.
                return smbiosStatus.ToString();
            }
            return ErrorCodeMessageDictionary[smbiosStatus];
        }
    }
}
