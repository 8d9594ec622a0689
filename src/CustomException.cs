/*
 * Exception types that carry an error code and a description; the business-layer and data-layer
 * subclasses set both from their constructors.
 */
using System;

namespace QUADARIO.Security
{
    /// <summary>
    /// Neither constructor passes these values to the base Exception, so Message keeps its default
    /// text and only the two properties hold them.
    /// </summary>
    public class CustomException : Exception
    {
        public virtual string ErrorCode { get; set; }

        public virtual string ErrorDescription { get; set; }
    }

    public class BusinessLayerException : CustomException
    {
        public BusinessLayerException(string errorCode, string errorDescription)
        {
            this.ErrorCode = errorCode;
            this.ErrorDescription = errorDescription;
        }
    }

    public class DataLayerException : CustomException
    {
        public DataLayerException(string errorCode, string errorDescription)
        {
            this.ErrorCode = errorCode;
            this.ErrorDescription = errorDescription;
        }
    }
}
