using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.MSEC.BinaryAnalysis;
using System.Web;

namespace Microsoft.MSEC.BinScope.Plugins
{
	/// <summary>
	/// Ensures that functions are not declared __declspec(safebuffers)
	/// </summary>
    [DisplayName("/GS function level checks - don't declare functions __declspec(safebuffers)")]
    [Description("Ensures that functions have not been declared __declspec(safebuffers)")]
    [CheckOnByDefault]
    public class GSFunctionSafeBuffersCheck : ICheck
	{
        /// <summary>
		/// Initializes the check.
		/// </summary>
		/// <param name="settings">Not used</param>
		/// <returns>true, if the check initialize successfully</returns>
		public bool Initialize(Dictionary<string, string> settings)
		{
			return true;
		}

		/// <summary>
		/// Determines whether the test can be performed on specified executable
		/// </summary>
		/// <param name="item">File to test</param>
		/// <returns>True, if we can</returns>
		public bool CanCheck(BinaryInfo item)
		{
			return	System.IO.File.Exists(item.Path) &&
					item.PE.IsPEFile &&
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
			CheckResult result = CheckResult.Pass;
			additionalInfo = new Dictionary<string, object>();

            List<string> problemFunctions = new List<string>();

			try
			{
                DebugInfo di = item.DI;

                foreach (Function function in di.GlobalFunctions)
                {
                    if (function.IsManaged)
                    {
                        continue;
                    }

                    // Managed functions are skipped above; any native function declared
                    // safebuffers fails the check.
                    if (function.IsSafeBuffers)
                    {
                        // The undecorated name is added even if it is null; it is then
                        // HTML-encoded with the others when the report is built.
                        problemFunctions.Add(function.UndecoratedName);
                        result = CheckResult.Fail;
                    }
                }
			}
			catch (DebugInfoException x)
			{
				result = CheckResult.UnableToVerify;
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}

            if (result == CheckResult.Fail)
            {
                int i = 1;
                foreach (string function in problemFunctions)
                {
                    StringBuilder sFound = new StringBuilder();
                    sFound.Append(HttpUtility.HtmlEncode(function)).Append(CommonChecksResources.WasDeclaredSafebuffers);

                    additionalInfo.Add(string.Format(CommonChecksResources.FunctionDeclaredSafebuffers, i++), sFound.ToString());
                }
            }

			return result;
		}
	}
}
