/*
 * Fails a native, user-mode PE image when its import table lies inside a section marked
 * executable. CanCheck screens out missing, non-PE, pure managed and kernel-mode files. Execute
 * reads the import data directory's address and size from the optional header and tests them
 * against the address range of each executable section. A section that contains the whole table
 * adds its name to the Failure entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using ManagedMD;
using ManagedMD.Utils;
namespace Microsoft.MSEC.BinScope.Plugins
{
    [DisplayName("Executable Imports Section check")]
    [Description("Ensures that the imports section is not executable")]
    public class ExecutableImportsCheck : ICheck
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
            // Resource-only images are not excluded here, so they are scanned too.
            return ((File.Exists(item.Path) &&
                     item.PE.IsPEFile &&
                     !item.IsPureManaged &&
                     !item.IsKernelMode));
        }
        #endregion

        #region Execute

        /// <summary>
        /// Executes an Imports Executable Check on the target file.
        /// </summary>
        /// <param name="item">the file information</param>
        /// <param name="additionalInfo"></param>
        /// <returns>SUCCESS if it passes, FAILURE if it does not, PLUGINERROR if there is an error</returns>
        public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
        {
            // Because the result starts at Success, an image with no optional header or no import
            // directory passes without adding any entry.
            CheckResult result = CheckResult.Success;
            additionalInfo = new Dictionary<string, object>();

            try
            {
                ImageOptionalHeader opt = item.PE.OptionalHeader;
                if (opt != null)
                {


                    SafePointer importPointer = (SafePointer)item.PE.OptionalHeader.DirectoryEntries[(int)ImageDataDirectories.Import].GetField(ImageDataDirectory.Fields.Address);
                    int importAddress = (int)importPointer.Address;

                    UInt32 size = (UInt32)item.PE.OptionalHeader.DirectoryEntries[(int)ImageDataDirectories.Import].GetField(ImageDataDirectory.Fields.Size);
                    // A zero import address means the image declares no import table, so no
                    // sections are scanned.
                    if (importAddress != 0)
                    {
                        // Check to see if the Import address is in a section that is executable
                        ImageSectionHeader[] sections = item.PE.SectionHeaders;
                        if (null != sections)
                        {
                            foreach (ImageSectionHeader hdr in sections)
                            {
                                // section characteristics
                                UInt32 sectionFlags = (UInt32)hdr.GetField(ImageSectionHeader.Fields.Characteristics);
                                if ((sectionFlags & 0x20000000) == 0x20000000) // section_MEM_EXECUTE is set
                                {
                                    UInt32 rawSectionSize = (UInt32)hdr.GetField(ImageSectionHeader.Fields.SizeOfRawData);
                                    UInt32 virtualAddress = (UInt32)hdr.GetField(ImageSectionHeader.Fields.VirtualAddress);

                                    // The table must fit wholly inside the section's raw extent.
                                    // For example, a section at 0x1000 with raw size 0x2000 ends
                                    // at 0x3000, so an import table at 0x1800 of size 0x100,
                                    // ending at 0x1900, lies inside it and fails the check.
                                    if ((virtualAddress <= (UInt32)importAddress) && ((virtualAddress + rawSectionSize) >= (UInt32)(importAddress + (int)size)))
                                    {
                                        result = CheckResult.Failure;
                                        // The section name comes back as boxed bytes, so each one
                                        // is cast to byte, decoded as ASCII and stripped of NUL
                                        // padding.
                                        string sectName = Encoding.ASCII.GetString(
                                                Array.ConvertAll(
                                                    (object[])hdr.GetField(ImageSectionHeader.Fields.Name),
                                                    o => (byte)o))
                                                    .Trim(new char[] { '\0' });
                                        additionalInfo.Add(CommonChecksResources.Failure, CommonChecksResources.ImportTableExecutable + sectName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the casts of header fields, becomes
                // PluginError with its message.
                result = CheckResult.PluginError;
                additionalInfo.Add(CommonChecksResources.Exception, e.Message);
            }

            if (result == CheckResult.Failure)
            {
                // Failures also carry the shared WACK note, added once after the scan.
                additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.WACKFailure);
            }
            return result;
        }
        #endregion
        #endregion
    }
}
