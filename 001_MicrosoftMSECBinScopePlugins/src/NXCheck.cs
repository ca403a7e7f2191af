using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.MSEC.BinaryAnalysis;
using ManagedMD;
using ManagedMD.Utils;

namespace Microsoft.MSEC.BinScope.Plugins
{
	/// <summary>
	/// Determines if a module is NX Compatible
	/// </summary>
	[Description("Verifies that /NXCOMPAT linker flag was used")]
	[DisplayName("NXCOMPAT check")]
    [CheckOnByDefault]
	public class NXCheck : ICheck
	{
        /// <summary>
        /// Windows CE GUI images are checked only from OS version 7.0 up.
        /// </summary>
        private Version winCeVersion70 = new Version(7, 0);

		/// <summary>
		/// Initializes the check.
		/// </summary>
		/// <param name="settings">Not used.</param>
		/// <returns>true, if the check initialize successfully.</returns>
		public bool Initialize(Dictionary<string, string> settings)
		{
			return true;
		}

		/// <summary>
		/// Determines whether the check can be applied to the specified item.
		/// </summary>
		/// <param name="item">The file to check.</param>
		/// <returns>True, if the check can be applied.</returns>
		public bool CanCheck(BinaryInfo item)
		{
			// Kernel-mode, Xbox, resource-only and AMD64 images are excluded, so the NX flag is
			// examined only for other machines.
			return	File.Exists(item.Path) &&
					item.PE.IsPEFile && 
					!item.IsResourceOnly &&
                    !item.IsManagedResourceOnly &&
					!item.IsKernelMode &&
					!item.IsXBox &&
                    (item.Subsystem != SubsystemType.WinCEGui || item.OSVersion >= winCeVersion70) && // if we don't have OS Version, we will run the check
                    item.Machine != MachineType.AMD64
				   ;
		}

		/// <summary>
		/// Executes the check.
		/// </summary>
		/// <param name="item">The file to check.</param>
		/// <param name="additionalInfo">Additional info.</param>
		/// <returns>Check result</returns>
		public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
		{
			CheckResult res = CheckResult.Fail;
			additionalInfo = new Dictionary<string, object>();

			try
			{
				ImageOptionalHeader oh = item.PE.OptionalHeader;
				if (oh != null)
				{
					ushort DllCharacteristics = (ushort)oh.GetField(ImageOptionalHeader.Fields.DllCharacteristics);
					// Passes only when the NxCompat bit is set in DllCharacteristics; any other
					// readable header falls through to Fail.
					if ((DllCharacteristics & (ushort)ImageOptionalHeader.DllCharacteristics.NxCompat) != 0)
					{
						res = CheckResult.Pass;
						additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.ImageNX);
					}
				}
				else
				{
					res = CheckResult.UnableToVerify;
					additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.NotPE);
				}
			}
			catch (Exception x)
			{
				res = CheckResult.UnableToVerify;
				// Unlike the debug-info checks, this catches every exception, so a malformed
				// header gives UnableToVerify rather than an unhandled error.
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}

			if (res == CheckResult.Fail)
			{
				additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.ImageNoNX + CommonChecksResources.WACKFailure);
			}

			return res;
		}
	}
}
