using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Web;
using Microsoft.MSEC.BinaryAnalysis;

namespace Microsoft.MSEC.BinScope.Plugins
{
	/// <summary>
	/// Determines if there are any visible global function pointers that can be overwritten using a global buffer overrun
	/// </summary>
    [Description("Checks if there are global function pointers that could be affected by buffer overruns in global buffers")]
    [DisplayName("Function Pointers Check")]
	public class FunctionPointersCheck: ICheck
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
		public CheckResult Execute(BinaryInfo item, out System.Collections.Generic.Dictionary<string, object> additionalInfo)
		{
			// Starts as Fail; only the final check on pass turns it into Pass, so the outcome
			// rests on pass alone unless debug info fails.
			CheckResult res = CheckResult.Fail;
            bool pass = true;
            additionalInfo = new Dictionary<string, object>();

			try
			{
				DebugInfo di = item.DI;

                IList<Variable> allGlobals = di.GlobalVariables;
                List<Variable> globalBuffers = new List<Variable>(); // contains all global buffers found
                List<Variable> globalFunctionPointers = new List<Variable>(); // contains all global function points found

                // Keeps only static, addressed, writable arrays of base type and pointers to
                // functions, sorted into two lists for the pairing below.
                foreach (Variable global in allGlobals)
                {
                    if (global.Type == null)
                    {
                        continue;
                    }
                    if (global.LocationType != LocationType.Static)
                    {
                        continue;
                    }
                    // A global with section, offset and RVA all zero has no placement, so its
                    // position cannot be compared with others.
                    if (global.AddressSection == 0 && global.AddressOffset == 0 && global.RVA == 0)
                    {
                        continue;
                    }
                    if (global.Type.SymbolTag != Dia2Lib.SymTagEnum.SymTagArrayType &&
                        global.Type.SymbolTag != Dia2Lib.SymTagEnum.SymTagPointerType)
                    {
                        continue;
                    }
                    // Segments is indexed by the symbol's section number; read-only data cannot be
                    // overrun, so such globals are dropped.
                    var section = di.Segments[global.AddressSection];
                    if (!section.Writable)
                    {
                        continue; // Should not be a readonly section
                    }

                    if (global.Type.SymbolTag == Dia2Lib.SymTagEnum.SymTagArrayType)
                    {
                        // Array of base type
                        if (global.Type.Type.SymbolTag == Dia2Lib.SymTagEnum.SymTagBaseType)
                        {
                            globalBuffers.Add(global);
                        }
                    }

                    if (global.Type.SymbolTag == Dia2Lib.SymTagEnum.SymTagPointerType)
                    {
                        // Pointer to function
                        if (global.Type.Type.SymbolTag == Dia2Lib.SymTagEnum.SymTagFunctionType)
                        {
                            // This one function pointer name is never reported, even when it sits
                            // in a writable section after a buffer.
                            if (global.Name == "__dyn_tls_init_callback")
                            {
                                continue;
                            }
                            globalFunctionPointers.Add(global);
                        }
                    }
                }

                // Either list being empty means no buffer/pointer pair can exist, so the check
                // passes with a note explaining why.
                if (globalFunctionPointers.Count == 0)
                {
                    additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.NoFP);
                    return CheckResult.Pass;
                }

                if (globalBuffers.Count == 0)
                {
                    additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.NoStaticBuffers);
                    return CheckResult.Pass;
                }

                // Numbers the result entries so each flagged pointer gets its own key in
                // additionalInfo; keys run 0, 1, 2 and so on.
                int TestCaseNumber = 0;
                // For each function pointer, check if there is a buffer that occurred BEFORE that pointer.
                foreach (Variable funcPtr in globalFunctionPointers)
                {
                    List<string> bufferNames = new List<string>();

                    foreach (Variable buffer in globalBuffers)
                    {
                        // Only a buffer at a lower RVA can run forward into the pointer. For
                        // example, a buffer at 0x3000 is flagged for a pointer at 0x3010, but a
                        // buffer at 0x3020 is not. Distance and buffer size are not considered.
                        if (buffer.RVA < funcPtr.RVA)
                        {
                            bufferNames.Add(buffer.Name);
                            pass = false;
                        }
                    }

                    if (bufferNames.Count > 0)
                    {
                        StringBuilder buffersOverflown = new StringBuilder();

                        // Symbol names are HTML-encoded because the text goes into the report as
                        // markup.
                        buffersOverflown.Append(CommonChecksResources.FunctionPointer)
                            .Append(HttpUtility.HtmlEncode(funcPtr.Name))
                            .Append(CommonChecksResources.CouldBeOverrun)
                            .Append(Environment.NewLine);

                        foreach (string name in bufferNames)
                        {
                            buffersOverflown.Append(HttpUtility.HtmlEncode(name)).Append(Environment.NewLine);
                        }

                        additionalInfo.Add(string.Format(CommonChecksResources.FunctionPointerFormat, TestCaseNumber++), buffersOverflown.ToString());
                    }
                }
			}
			catch (DebugInfoException x)
			{
				// Failing debug info gives UnableToVerify; clearing pass stops the final step from
				// turning it into Pass.
				pass = false;
				res = CheckResult.UnableToVerify;
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}

			if (pass)
			{
				res = CheckResult.Pass;
			}

			return res;
		}
	}
}
