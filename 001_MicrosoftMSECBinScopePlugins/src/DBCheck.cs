using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Globalization;
using ManagedMD;
using ManagedMD.Utils;
namespace Microsoft.MSEC.BinScope.Plugins
{
    /// <summary>
    /// Passes when the image is marked dynamic base and keeps its relocations. Windows CE 7.0+ GUI
    /// images can also pass by having a non-empty .reloc section.
    /// </summary>
    [DisplayName("/DYNAMICBASE check")]
    [Description("Verifies that the /DYNAMICBASE flag was used when linking the binary")]
    [CheckOnByDefault]
    public class DBCheck : ICheck
    {
        Version winCeVersion70 = new Version(7, 0);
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
            // Windows CE GUI images are checked only from OS version 7.0 onward. Other subsystems
            // are always checked.
            return ((File.Exists(item.Path) && item.PE.IsPEFile &&
                        !item.IsKernelMode &&        // what a waste of time
                        !item.IsXBox &&              // 360 FLASH loader doesn't care about this
                        !item.IsPureManaged &&       // pure managed code has no native stuff for the OS to really worry about..
                        (
                         item.Subsystem != SubsystemType.IMAGE_SUBSYSTEM_WINDOWS_CE_GUI || item.OSVersion >= winCeVersion70  // versions before 7.0 didn't support it at all...
                        )
                    ));
        }
        #endregion

        #region Execute

        /// <summary>
        /// Executes a /DYNAMICBASE Check on the target file.
        /// </summary>
        /// <param name="item">the file information</param>
        /// <param name="additionalInfo"></param>
        /// <returns>SUCCESS if it passes, FAILURE if it does not, PLUGINERROR if there is an error</returns>
        public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
        {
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

                        ImageFileHeader fileHeader = item.PE.FileHeader;
                        ushort characteristics = (ushort)fileHeader.GetField(ImageFileHeader.Fields.Characteristics);
                        // Dynamic base is counted only when the relocations are still present. A
                        // dynamic-base image with its relocations stripped fails with the
                        // RelocsStripped note.
                        if ((characteristics & (ushort)BinaryAnalysis.ImageFileCharacteristics.IMAGE_FILE_RELOCS_STRIPPED) == 0)
                        {
                            result = CheckResult.Success;
                            additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.ImageDB);
                        }
                        else
                        {
                            additionalInfo.Add(CommonChecksResources.Failure, CommonChecksResources.RelocsStripped);
                        }
                    }
                }
                else
                {
                    result = CheckResult.PluginError;
                    additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.NotPE);
                }
            }
            catch (Exception e)
            {
                result = CheckResult.PluginError;
                additionalInfo.Add(CommonChecksResources.Exception, e.Message);
            }

            //////////////////////////////////////////////////////////////////
            // Handle Windows CE by looking the other way.  But, in order to 
            // manually look the other way, we have to know the default behavior.
            // Manual reloc section check will tell us.  Note that all of the
            // above still applies ("did they set it in the optional header?").
            if (result == CheckResult.Failure)
            {
                // This fallback runs only after a plain Failure, never after a plugin error, and
                // only for Windows CE 7.0+ GUI images.
                if (item.Subsystem == SubsystemType.IMAGE_SUBSYSTEM_WINDOWS_CE_GUI && item.OSVersion >= winCeVersion70)
                {
                    // check for a .reloc section to make sure..
                    ManagedMD.PEFile peFile = item.PE;
                    ManagedMD.ImageSectionHeader[] sections = peFile.SectionHeaders;
                    if (null != sections)
                    {
                        foreach (ImageSectionHeader hdr in sections)
                        {
                            // Name of the section
                            string sectName = Encoding.ASCII.GetString(
                                Array.ConvertAll(
                                    (object[])hdr.GetField(ImageSectionHeader.Fields.Name),
                                    o => (byte)o))
                                    .Trim(new char[] { '\0' });

                            // Size of the section
                            UInt32 rawSectionSize = (UInt32)hdr.GetField(ImageSectionHeader.Fields.SizeOfRawData);

                            // The name comparison ignores case. A .reloc section with zero raw
                            // size does not count.
                            if (0 == String.Compare(sectName, ".reloc", true, CultureInfo.InvariantCulture) && rawSectionSize != 0)
                            {
                                result = CheckResult.Success;
                                additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.WinCEWithReloc);
                                break;
                            }
                        }
                    }
                }
            }

            if (result == CheckResult.Failure)
            {
                // The two resource strings are joined with no separator.
                additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.ImageNotDB + CommonChecksResources.WACKFailure);
            }



            return result;
        }
        #endregion
        #endregion
    }
}
