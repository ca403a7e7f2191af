using System;
using Microsoft.MSEC.BinaryAnalysis;            // ObjectModules
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Web;
using ManagedMD;
namespace Microsoft.MSEC.BinScope.Plugins
{
    /// <summary>
    /// Fails when a Microsoft-compiled C/C++ module that contains functions was built below /W3 or
    /// disables any warning in the required list below. Missing debug or compiland information is
    /// reported as a plugin error instead.
    /// </summary>
    [DisplayName("Compiler warning check")]
    [Description("Ensures that the compiler warnings are configured to catch the most common code defects (/W3 or more) and that security-critical warnings are not disabled")]
    [CheckOnByDefault]
    public class CompilerWarningsCheck : ICheck
    {
        bool m_bVerbose = false;
        /// <summary>
        /// Disabling any of these warning numbers fails the module, whatever its warning level.
        /// </summary>
        static List<int> sdlRequiredWarnings = new List<int>(new int[]
            { // Warnings that SDL requires to be enabled
                4018,
                4055,
                4100,
                4146,
                4242,
                4244,
                4245,
                4267,
                4302,
                4308,
                4389,
                4509,
                4510,
                4512,
                4532,
                4533,
                4610,
                4611,
                4700,
                4701,
                4703,
                4789,
                4995,
                4996,
             });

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
            return ((File.Exists(item.Path) &&
                     item.PE.IsPEFile &&
                     !item.IsPureManaged &&
                     !item.IsResourceOnly));
        }
        #endregion

        #region Execute

        /// <summary>
        /// Executes an Compiler Warning Check on the target file.
        /// </summary>
        /// <param name="item">the file information</param>
        /// <param name="additionalInfo"></param>
        /// <returns>SUCCESS if it passes, FAILURE if it does not, PLUGINERROR if there is an error</returns>
        public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
        {
            bool bFoundUndercompiled = false;
            bool bFoundInsufficientDebugInfo = false;
            bool bFoundInsufficientCompilandInfo = false;
            CheckResult result = CheckResult.Success;
            additionalInfo = new Dictionary<string, object>();
            StringBuilder noWarningOrOptimInfo = new StringBuilder();
            StringBuilder noDebugInfo = new StringBuilder();
            StringBuilder noCompilandInfo = new StringBuilder();
            List<SectionContrib> secContribs = null;

            try
            {
                DebugInfo di = item.DI;   // Will throw if there was an error

                foreach (ObjectModule objMod in di.ObjectModules)
                {
                    if (objMod.Language == Language.Import)
                    {
                        // the import library exists, but it doesn't have the right debug info to let us figure out its stuff.
                        // only grab the section contribs if we have an import library, of course.
                        if (secContribs == null)
                        {
                            // Section contributions are fetched once, on the first import module,
                            // and reused for every later import module.
                            secContribs = di.SectionContribs;
                        }

                        bool foundExecutableBlock = false;

                        // see if it's got any executable code or not..
                        foreach (SectionContrib sc in secContribs)
                        {
                            // An import module counts as missing debug info only when it
                            // contributes executable code. Data-only import modules are skipped
                            // silently.
                            if ((sc.Executable) && (sc.CompilandSymIndexId == objMod.SymIndexId))
                            {
                                foundExecutableBlock = true;
                                break;
                            }
                        }

                        if (foundExecutableBlock)
                        {
                            noDebugInfo.Append(objMod.ToString()).Append(Environment.NewLine);
                            bFoundInsufficientDebugInfo = true;
                        }
                        continue;
                    }

                    if (objMod.Language != Language.C &&
                        objMod.Language != Language.CPlusPlus)
                    {
                        if (this.m_bVerbose)
                            Console.WriteLine("[CompilerWarningsCheck] Skipping " + objMod + ": language is not interesting (" + objMod.Language + ")");
                        continue;
                    }

                    // The comparison is exact and case-sensitive, so any other compiler string
                    // skips the module.
                    if (objMod.Compiler != "Microsoft (R) Optimizing Compiler")
                    {
                        if (this.m_bVerbose)
                            Console.WriteLine("[CompilerWarningsCheck] Skipping " + objMod + ": not a MS C compiler (" + objMod.Compiler + "/" + objMod.Language + ")");
                        continue;
                    }

                    if (objMod.Functions.Count == 0)
                    {
                        if (this.m_bVerbose)
                            Console.WriteLine("[CompilerWarningsCheck] Skipping " + objMod + ": it may or may not have a bad warning config, but doesn't seem to have code");
                        continue;
                    }
                    int? warningLevel = objMod.WarningLevel;

                    // A module with no recorded warning level raises the compiland-info flag and is
                    // listed by name in that message.
                    if (warningLevel == null)
                    {
                        // Could happen on a fixupped Debug build
                        noCompilandInfo.Append(objMod.ToString()).Append(Environment.NewLine);
                        bFoundInsufficientCompilandInfo = true;
                        continue;
                    }

                    bool hasDisabledSDLWarnings = false;
                    StringBuilder disabledWarnings = new StringBuilder(" [Explicitly disabled warnings:");

                    // Look for SDL-Required warnings

                    foreach (int warningCode in objMod.DisabledWarnings)
                    {
                        if (CompilerWarningsCheck.sdlRequiredWarnings.Contains(warningCode))
                        {
                            hasDisabledSDLWarnings = true;
                            disabledWarnings = disabledWarnings.Append(warningCode);
                            disabledWarnings = disabledWarnings.Append(";");
                        }
                    }
                    // The bracketed list is built for every module but appended to the report only
                    // when a required warning was disabled.
                    disabledWarnings = disabledWarnings.Append("] ");

                    if ((warningLevel >= 3) && (hasDisabledSDLWarnings == false))
                    {
                        if (this.m_bVerbose)
                            Console.WriteLine("[CompilerWarningsCheck] " + objMod + " module is interesting, is compiled at /W3 or /W4 and doesn't disable any must-fix warning (OK)");
                    }
                    else
                    {
                        bFoundUndercompiled = true;
                        noWarningOrOptimInfo.Append(objMod.ToString());

                        if (hasDisabledSDLWarnings)
                        {
                            noWarningOrOptimInfo.Append(disabledWarnings);
                        }
                        // A warning level of 3 or 4 with disabled required warnings reports only
                        // the disabled list. A level below 3 adds the effective-level note as
                        // well.
                        if (warningLevel < 3)
                        {
                            noWarningOrOptimInfo.Append("[effective warning level: " + objMod.WarningLevel + " (should be 3 or 4)]");
                        }
                        noWarningOrOptimInfo.Append(Environment.NewLine);
                    }
                }
            }
            catch (DebugInfoException die)
            {
                // Setting the undercompiled flag here is outweighed by PluginError, because the
                // failure branch below requires the result not to be PluginError.
                bFoundUndercompiled = true;
                result = CheckResult.PluginError;
                additionalInfo.Add(CommonChecksResources.Exception, die.Message);
            }

            // The order of these branches matters. Missing debug info outranks missing compiland
            // info, and both outrank a warning-level failure, so only one message is ever added.
            if (bFoundInsufficientDebugInfo)
            {
                result = CheckResult.PluginError;   // we want this to fail, but not to bring down the store submittal, so we say "plugin error".  BS reports treat this as a ! (i.e. bad), though.
                additionalInfo.Add(
                    CommonChecksResources.Information,
                    String.Format(CommonChecksResources.InsufficientDebugInfo,
                                  Environment.NewLine,
                                  HttpUtility.HtmlEncode(noDebugInfo.ToString())));
            }
            else if (bFoundInsufficientCompilandInfo)
            {
                result = CheckResult.PluginError;  // we want this to fail, but not to bring down the store submittal, so we say "plugin error".  BS reports treat this as a ! (i.e. bad), though.
                additionalInfo.Add(
                        CommonChecksResources.Information,
                        String.Format(CommonChecksResources.InsufficientCompilandInfo,
                                      Environment.NewLine,
                                      HttpUtility.HtmlEncode(noCompilandInfo.ToString())));
            }
            else if (bFoundUndercompiled && result != CheckResult.PluginError)
            {
                result = CheckResult.Failure;
                additionalInfo.Add(CommonChecksResources.ModulesWithInsufficientWarningLevel, HttpUtility.HtmlEncode(noWarningOrOptimInfo.ToString()));
            }

            return result;
        }
        #endregion
        #endregion
    }
}
