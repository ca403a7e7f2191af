using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.MSEC.BinaryAnalysis;
using System.Web;

namespace Microsoft.MSEC.BinScope.Plugins
{
	/// <summary>
	/// Ensures that functions with /GS checks have not been built with optimizations disabled
	/// </summary>
    [CheckOnByDefault]
    [DisplayName("/GS function level checks - don't disable optimizations")]
    [Description("Ensures that functions have not been built with #pragma optimize( , off )")]
	public class GSFunctionOptimizeCheck : ICheck
	{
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
		/// Determines whether the test can be performed for the specified file
		/// </summary>
		/// <param name="item">File to test</param>
		/// <returns>True if we can perform the test</returns>
		public bool CanCheck(BinaryInfo item)
		{
			return	System.IO.File.Exists(item.Path) &&
					item.PE.IsPEFile && 
                    !item.IsPureManaged &&
                    !item.IsResourceOnly &&
					!item.IsXBox;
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
                    // Flags /GS functions whose locals were not reordered. Functions with alloca,
                    // naked functions and variadic functions, whose undecorated name ends in
                    // ",...)", are excluded.
                    if (function.HasSecurityChecks &&
                        function.NoStackOrdering &&
                        !function.HasAlloca &&
                        !function.IsNaked &&
                        ((function.UndecoratedName == null) || (!function.UndecoratedName.EndsWith(",...)", StringComparison.Ordinal))))
                    {
                        // __declspec(naked) also disables /GS checks && stack reordering
                        if (function.UndecoratedName != null)
                            problemFunctions.Add(function.UndecoratedName);
                        else if (function.Name != null)
                            problemFunctions.Add(function.Name);
                        // A function with neither an undecorated nor a plain name still sets Fail
                        // but adds no entry to the list.
                        result = CheckResult.Fail;
                    }
                }
			}
			catch (DebugInfoException x)
			{
				result = CheckResult.UnableToVerify;
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}

            // Details are written only on Fail, and each function gets a key numbered from 1.
            if (result == CheckResult.Fail)
            {
                int i = 1;
                foreach (string function in problemFunctions)
                {
                    StringBuilder sFound = new StringBuilder();
                    sFound.Append(HttpUtility.HtmlEncode(function)).Append(CommonChecksResources.NoStackReordering);

                    additionalInfo.Add(string.Format(CommonChecksResources.NonOptimizedFunctions, i++), sFound.ToString());
                }
            }

			return result;
		}
	}
}
