/*
 * Lists attack surface categories: members take implicit values 0 through 14, and Unknown is fixed
 * at 100.
 */
namespace Microsoft.MSEC.DataContract
{
    public enum AttackSurfaceCategory
    {
        /// <summary>
        /// Members are numbered by position, so inserting one shifts the value of every later
        /// member except Unknown.
        /// </summary>
        Clsid,
        Process,
        RPCInterface,
        Binary,
        Registry,
        IID,
        Moniker,
        OperatingSystem,
        Tool,
        ToolConfiguration,
        FileRegistration,
        RuntimeObject,
        External,
        COM,
        File,
        Unknown = 100
    }
}
