using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web;
using Microsoft.MSEC.BinaryAnalysis;

namespace Microsoft.MSEC.BinScope.Plugins
{
	/// <summary>
	/// Determines status of /GS buffer overrun protection
	/// </summary>
    [CheckOnByDefault]
    [Description("Ensures that /GS buffer overrun protection was used where applicable")]
    [DisplayName("/GS check")]
	public class GSCheck: ICheck
	{
		/// <summary>
		/// Verbose output
		/// </summary>
		private bool m_bVerbose = false;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="settings">Not used</param>
		/// <returns>true, if the check initialize successfully</returns>
		public bool Initialize(Dictionary<string, string> settings)
		{
			return true;
		}

		/// <summary>
		/// Determines whether the test can be performed against the specified file
		/// </summary>
		/// <param name="item">File to test</param>
		/// <returns>True if we can perform this test</returns>
		public bool CanCheck(BinaryInfo item)
		{
			return	System.IO.File.Exists(item.Path) &&
					item.PE.IsPEFile && 
					!item.IsXBox &&
                    !item.IsPureManaged &&
                    !item.IsResourceOnly;
		}

		/// <summary>
		/// Execute the test
		/// </summary>
		/// <param name="item">file to test</param>
		/// <param name="additionalInfo">Additional info</param>
		/// <returns>Check result</returns>
		public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
		{
            // res tracks whether any C/C++ module lacks /GS; badDebugInfo tracks MASM modules
            // whose symbols cannot show /GS.
            bool res = true;
            bool badDebugInfo = false;
			CheckResult result = CheckResult.Pass;
			additionalInfo = new Dictionary<string, object>();
			
			// Get lists of modules which failed the check
			StringBuilder message = new StringBuilder();
            StringBuilder debugSymbolsSummary = new StringBuilder();
			try
			{
				DebugInfo di = item.DI;
                // Section contributions are fetched lazily, only once a MASM module appears, and
                // the list is reused for every later MASM module.
                List<SectionContrib> sectionContribs = null;
				foreach (ObjectModule module in di.ObjectModules)
				{
					// Get the module language/compiler
					if (module.Language == Language.Masm) // module was compiled with MASM, handled specially
					{
                        if (sectionContribs == null)
                        {
                            sectionContribs = di.SectionContribs;
                        }

                        bool requiredCookie = false;
                        foreach (var contrib in sectionContribs)
                        {
                            // A MASM module that contributes executable code would need a cookie,
                            // but its symbols carry no /GS flag, so it is listed as having
                            // incomplete debug info.
                            if (contrib.Executable && contrib.CompilandSymIndexId == module.SymIndexId)
                            {
                                requiredCookie = true;
                                break;
                            }
                        }
                        if (requiredCookie)
                        {
                            debugSymbolsSummary.Append(module.ToString()).Append(Environment.NewLine);
                            badDebugInfo = true; // incomplete debug symbols
                        }
					}
                    else if (module.Language != Language.C && module.Language != Language.CXX)
					{
						if (m_bVerbose) Console.WriteLine("[GSCheck] Skipping " + module + ": language is not interesting (" + module.Language + ")");
					}
					else if (module.Compiler != "Microsoft (R) Optimizing Compiler")
					{
						if (m_bVerbose) Console.WriteLine("[GSCheck] Skipping " + module + ": not a MS C compiler (" + module.Compiler + "/" + module.Language + ")");
					}
					else if (module.HasSecurityChecks.GetValueOrDefault())
					{
					}
					else
					{
						if (module.Functions.Count == 0)
						{
							// Don't generate false positives for modules without code in it
							if (m_bVerbose) Console.WriteLine("[GSCheck] Skipping " + module + ": not marked as /GS, but doesn't seem to have code");
						}
						else
						{
							res = false;
							message.Append(module.ToString()).Append(Environment.NewLine);
						}
					}
				}
			}
			catch (DebugInfoException x)
			{
				res = false;
				result = CheckResult.UnableToVerify;
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}
			// Incomplete debug info takes precedence: the result is UnableToVerify even when C/C++
			// modules without /GS were also found, and that module list is then not reported.
			if (badDebugInfo)
			{
				result = CheckResult.UnableToVerify;
                additionalInfo.Add(CommonChecksResources.Information, string.Format(CommonChecksResources.InsufficientDebugInfo, Environment.NewLine, HttpUtility.HtmlEncode(debugSymbolsSummary.ToString())));
			}
			else if ((!res) && (result != CheckResult.UnableToVerify))
			{
				result = CheckResult.Fail;
				additionalInfo.Add(CommonChecksResources.ModulesWithoutGS, HttpUtility.HtmlEncode(message.ToString()));
			}
			return result;
		}
	}
}
