/*
 * One HTTP message: a required list of SoapScumHttpHeader entries plus an optional body, method
 * and status code.
 */
namespace Microsoft.MSEC.DataContract
{
    using System.Collections.Generic;
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "httpmessage")]
    public class SoapScumHttpMessage : IExtensibleDataObject
    {
        /// <summary>
        /// Not initialized, so Headers is null on a new object even though it is marked required;
        /// callers must assign a list before adding headers.
        /// </summary>
        private List<SoapScumHttpHeader> headers;

        [DataMember(Name = "headers", IsRequired = true)]
        public List<SoapScumHttpHeader> Headers
        {
            get { return headers; }
            set { headers = value; }
        }

        private string body;

        [DataMember(Name = "body", IsRequired = false)]
        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        private string method;

        [DataMember(Name = "method", IsRequired = false)]
        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// An int that reads 0 when unset, so 0 stands both for no code and for a literal zero.
        /// </summary>
        private int code;

        [DataMember(Name = "code", IsRequired = false)]
        public int Code
        {
            get { return code; }
            set { code = value; }
        }

        private ExtensionDataObject extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataObjectValue; }
            set { extensionDataObjectValue = value; }
        }
    }
}
