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
	/// Determines if a module is /GS-friendly
	/// </summary>
    [DisplayName("GS-friendly initialization check")]
    [CheckOnByDefault]
    [Description("Ensures the module is loaded in a way that enables /GS protection to work properly")]
    public class GSFriendlyInitCheck : ICheck
	{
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
			return File.Exists(item.Path) &&
					item.PE.IsPEFile &&
                    !item.IsPureManaged &&
                    !item.IsResourceOnly;
		}

		/// <summary>
		/// Executes the check.
		/// </summary>
		/// <param name="item">The file to check.</param>
		/// <param name="additionalInfo">Additional info.</param>
		/// <returns>Check result</returns>
		public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
		{
			// Starts as Fail; the outcome is Fail only when the check routine is present without
			// any init routine.
			CheckResult res = CheckResult.Fail;
			bool hasInit = false;
			bool hasChk = false;
            bool hasFunctions = false;
			additionalInfo = new Dictionary<string, object>();

			DebugInfo di = null;
			try
			{
				di = item.DI;
				foreach (Function f in di.GlobalFunctions)
				{
					hasFunctions = true;
					switch (f.Name)
					{
						case "__security_check_cookie":
							hasChk = true;
							break;
						case "__security_init_cookie":
							hasInit = true;
							break;
						case "_GsDriverEntry":
							hasInit = true;
							break;
						case "GsDriverEntry":
							hasInit = true;
							break;
						case "_GsDrvEnableDriver":
							hasInit = true;
							break;
						case "GsDrvEnableDriver":
							hasInit = true;
							break;
						default:
							break;
					}
				}
			}
			catch (DebugInfoException x)
			{
				// Failing debug info clears hasInit so the later hasInit test cannot override
				// UnableToVerify with Pass.
				hasInit = false;
				res = CheckResult.UnableToVerify;
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}
			if ((!hasChk) && (!hasInit) && (res != CheckResult.UnableToVerify))
			{
				// With no global functions, executable section contributions decide whether there
				// is any code to protect.
				if (!hasFunctions)
                {
                    // If we don't have any functions, maybe the module doesn't have any code so the check is not relevant
					bool hasExecutableCode=false;
					try 
					{
						// di is set here because the earlier di.GlobalFunctions enumeration
						// completed.
						foreach (SectionContrib contrib in di.SectionContribs) 
						{
							if (contrib.Executable) 
								hasExecutableCode = true; 
						}
					} 
					catch (DebugInfoException x) 
					{
						res = CheckResult.UnableToVerify;
						additionalInfo.Add(CommonChecksResources.Exception, x.Message);
					}
					// An image with no executable contributions found is reported as Pass,
					// unless the debug information could not be read.
					if (!hasExecutableCode && res != CheckResult.UnableToVerify) 
					{
						res = CheckResult.Pass;
						additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.NoExecutableCode);
					}
					return res;
				}
                // We have some code but no __security_init_cookie or __security_check_cookie - we might or might not have a /GS failure
				additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.NoCheckOrInit);
				// Code with neither routine cannot be judged, so it passes with an informational
				// note instead of failing.
				res = CheckResult.Pass;
			}
			if (hasInit)
			{
				res = CheckResult.Pass;
			}

			return res;
		}
	}
}
