/*
 * Extends RunSettings with a version string and a WSDL file name, both marked required and both
 * null until set.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "settings")]
    public class SoapScumRunSettings : RunSettings
    {
        private string fclversion;
        private string wsdlfile;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SoapScumRunSettings() { }

        /// <summary>
        /// The same "FCLVersion" element as in RpcRunSettings, but required here rather than
        /// optional.
        /// </summary>
        [DataMember(Name = "FCLVersion", IsRequired = true)]
        public string FCLVersion
        {
            get { return fclversion; }
            set { fclversion = value; }
        }

        [DataMember(Name = "wsdlfile", IsRequired = true)]
        public string WsdlFile
        {
            get { return wsdlfile; }
            set { wsdlfile = value; }
        }
    }
}
