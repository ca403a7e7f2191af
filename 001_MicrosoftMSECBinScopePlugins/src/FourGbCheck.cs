using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using ManagedMD;
using ManagedMD.Utils;

namespace Microsoft.MSEC.BinScope.Plugins
{
    /// <summary>
    /// Passes only for 64-bit user-mode images that are marked dynamic base and whose preferred
    /// ImageBase lies above the 32-bit range.
    /// </summary>
    [DisplayName(">4GB Base Address check")]
    [Description("Verifies that the base address is >4Gb, allowing for better ASLR")]
    public class FourGbCheck : ICheck
    {

        #region ICheck Members

        public bool Initialize(Dictionary<string, string> settings)
        {
            return true;
        }

        #region CanCheck

        /// <summary>
        /// Determines whether or not the file can be checked by this plugin
        /// </summary>
        /// <returns>TRUE if the file can be checked, FALSE otherwise</returns>
        /// 
        /// <param name="item"></param>
        public bool CanCheck(BinaryInfo item)
        {
            // Only 64-bit images can carry a base above 4GB, so 32-bit, resource-only and
            // kernel-mode images are never offered to this check.
            return ((File.Exists(item.Path) && 
                     item.PE.IsPEFile &&
                     item.PE.Is64Bit &&
                     !item.IsResourceOnly &&
                     !item.IsManagedResourceOnly &&
                     !item.IsKernelMode));
        }
        #endregion

        #region Execute

        /// <summary>
        /// Executes an FourGB Check on the target file.
        /// </summary>
        /// <param name="item">the file information</param>
        /// <param name="additionalInfo"></param>
        /// <returns>SUCCESS if it passes, FAILURE if it does not, PLUGINERROR if there is an error</returns>
        public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
        {
            // Starting at Failure means an image without the dynamic-base bit falls through to the
            // general failure message below without any branch setting it.
            CheckResult result = CheckResult.Failure;
            additionalInfo = new Dictionary<string, object>();

            try
            {
                ImageOptionalHeader opt = item.PE.OptionalHeader;
                if (opt != null)
                {

                    // if IMAGE_DLLCHARACTERISTICS_DYNAMIC_BASE is set, do the "worth check"
                    ushort dllCharacteristics = (ushort)opt.GetField(ImageOptionalHeader.Fields.DllCharacteristics);
                    if ((dllCharacteristics & (ushort)BinaryAnalysis.DLLCharacteristic.IMAGE_DLLCHARACTERISTICS_DYNAMIC_BASE) != 0)
                    {

                        additionalInfo.Add("Information", "Image is marked as Dynamic Base compatible");

                        UInt64 baseAddress = (UInt64)opt.GetField(ImageOptionalHeader.Fields.ImageBase);
                        // Any ImageBase of 0x100000000 or more passes. 0xFFFFFFFF, the largest
                        // 32-bit value, still fails.
                        if (baseAddress > (UInt64)UInt32.MaxValue)
                        {
                            result = CheckResult.Success;
                            additionalInfo.Add("BaseAddress", "The base address is 0x" + String.Format("{0:X}", baseAddress) + " (PASS)");
                        }
                        else
                        {
                            result = CheckResult.Failure;
                            // The "&lt;" is an HTML escape that stays in the text, so the report
                            // is expected to render the message as HTML.
                            additionalInfo.Add("BaseAddress", "The base address is 0x" + String.Format("{0:X}", baseAddress) + ", which is &lt;4Gb (FAIL)");
                        }
                    }
                }
                else
                {
                    // A missing optional header is reported as an error rather than a failure, so
                    // the shared message below is not appended.
                    result = CheckResult.PluginError;
                    additionalInfo.Add("Information", "Not a Windows PE file (Optional Header is missing)");
                }
            }
            catch (Exception e)
            {
                result = CheckResult.PluginError;
                additionalInfo.Add("Exception", e.Message);
            }

            // This covers both a low base address and a missing dynamic-base bit, because either
            // path leaves the result at Failure.
            if (result == CheckResult.Failure)
            {
                additionalInfo.Add("General", "Low base address or image is not marked as Dynamic Base compatible");
            }
            return result;
        }
        #endregion
        #endregion

    }
}
