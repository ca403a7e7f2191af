using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.MSEC.BinaryAnalysis;
using System.IO;
using System.Web;

namespace Microsoft.MSEC.BinScope.Plugins
{
	/// <summary>
	/// Determines if file has rsa32 library linked into it
	/// </summary>
	[DisplayName("RSA32.lib check")]
    [CheckOnByDefault]
    [Description("Ensures RSA32.lib or RSA32k.lib are not statically linked into binaries")]
	public class RSA32Check : ICheck
	{
		/// <summary>
		/// Initializes the check.
		/// </summary>
		/// <param name="settings"> Not used</param>
		/// <returns>true - the check initialized succesfully</returns>
		public bool Initialize(Dictionary<string, string> settings)
		{
			return true;
		}

		/// <summary>
		/// Determines whether this test can be applied to particular file
		/// </summary>
		/// <param name="item"> file to check</param>
		/// <returns>true if the file is a PE file that is neither pure managed nor resource only</returns>
		public bool CanCheck(BinaryInfo item)
		{
			return File.Exists(item.Path) &&
				item.PE.IsPEFile &&
                !item.IsPureManaged &&
                !item.IsResourceOnly;
		}

		/// <summary>
		/// Execute the test
		/// </summary>
		/// <param name="item">item to test</param>
		/// <param name="additionalInfo">Additional info</param>
		/// <returns>Check result</returns>
		public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
		{
			CheckResult res = CheckResult.Pass;
			additionalInfo = new Dictionary<string, object>();

			try
			{
				DebugInfo di = item.DI;

				foreach (ObjectModule mod in di.ObjectModules)
				{
					// The match is on the suffix, ignoring case, so any library path ending in
					// rsa32.lib or rsa32k.lib matches. The first match stops the scan and only one
					// note is added.
					if (mod.Lib.EndsWith("rsa32.lib", StringComparison.OrdinalIgnoreCase) || mod.Lib.EndsWith("rsa32k.lib", StringComparison.OrdinalIgnoreCase))
					{
						res = CheckResult.Fail;
						additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.RSA32Present);
						break;
					}
				}
			}
			catch (DebugInfoException x)
			{
				// Only debug-info failures are caught here; any other exception propagates to the
				// caller.
				res = CheckResult.UnableToVerify;
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}
			return res;
		}
	}
}
