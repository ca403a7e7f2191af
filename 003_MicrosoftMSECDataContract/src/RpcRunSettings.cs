/*
 * Extends RunSettings with four optional strings: a version string plus the protseq, endpoint and
 * computer values. Each of them is null until set.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "settings")]
    public class RpcRunSettings : RunSettings
    {
        private string fclversion;
        private string protseq;
        private string endpoint;
        private string computer;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RpcRunSettings() { }

        /// <summary>
        /// The element name "FCLVersion" is capitalized, unlike the other lower-case names.
        /// SoapScumRunSettings uses the same name but marks it required.
        /// </summary>
        [DataMember(Name = "FCLVersion", IsRequired = false)]
        public string FCLVersion
        {
            get { return fclversion; }
            set { fclversion = value; }
        }

        [DataMember(Name = "protseq", IsRequired = false)]
        public string Protseq
        {
            get { return protseq; }
            set { protseq = value; }
        }

        [DataMember(Name = "endpoint", IsRequired = false)]
        public string Endpoint
        {
            get { return endpoint; }
            set { endpoint = value; }
        }

        [DataMember(Name = "computer", IsRequired = false)]
        public string Computer
        {
            get { return computer; }
            set { computer = value; }
        }
    }
}
