/*
 * Holds one iteration of a check: the required iteration number, the service, port and operation
 * names, the message text, the HTTP request and response as SoapScumHttpMessage objects, and a
 * timeout flag. Every member except Iteration is optional.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "detail")]
    public class SoapScumCheckDetail : IExtensibleDataObject
    {
        private int iteration;
        private string service;
        private string port;
        private string operation;
        private string message;
        /// <summary>
        /// Request and response share the SoapScumHttpMessage type, so both carry the optional
        /// Method and Code fields, and nothing here requires either one to be set.
        /// </summary>
        private SoapScumHttpMessage httpRequest;
        private SoapScumHttpMessage httpResponse;
        /// <summary>
        /// Defaults to false, so a detail that never sets it reads as no timeout.
        /// </summary>
        private bool timeout;
        private ExtensionDataObject extensionDataObjectValue;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SoapScumCheckDetail() { }

        /// <summary>
        /// Not marked DataMember; it exists to satisfy IExtensibleDataObject.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataObjectValue; }
            set { extensionDataObjectValue = value; }
        }

        /// <summary>
        /// A signed int, unlike the uint iteration in RpcCheckDetail.
        /// </summary>
        [DataMember(Name = "iteration", IsRequired = true)]
        public int Iteration
        {
            get { return iteration; }
            set { iteration = value; }
        }

        [DataMember(Name = "service", IsRequired = false)]
        public string Service
        {
            get { return service; }
            set { service = value; }
        }

        [DataMember(Name = "port", IsRequired = false)]
        public string Port
        {
            get { return port; }
            set { port = value; }
        }

        [DataMember(Name = "operation", IsRequired = false)]
        public string Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        [DataMember(Name = "message", IsRequired = false)]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        [DataMember(Name = "httpRequest", IsRequired = false)]
        public SoapScumHttpMessage HttpRequest
        {
            get { return httpRequest; }
            set { httpRequest = value; }
        }

        [DataMember(Name = "httpResponse", IsRequired = false)]
        public SoapScumHttpMessage HttpResponse
        {
            get { return httpResponse; }
            set { httpResponse = value; }
        }

        [DataMember(Name = "timeout", IsRequired = false)]
        public bool Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
    }
}
