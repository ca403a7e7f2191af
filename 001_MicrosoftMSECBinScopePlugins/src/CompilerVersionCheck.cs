/*
 * Checks the debug info of a native PE image and fails it if any C, C++, Cvtres or MASM object
 * module was built by a toolset older than a fixed minimum. Initialize turns the settings into an
 * allow-list of libraries keyed by file name and language, and Execute consults that list before
 * applying the minimums. CanCheck filters out missing, non-PE, pure managed and resource-only
 * files. Execute collects one message per old module and reports them together as one HTML-encoded
 * entry under the Exception key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using ManagedMD;
using Microsoft.MSEC.BinaryAnalysis;
using Microsoft.MSEC.BinScope.Plugins;
using System.Web;
namespace Microsoft.MSEC.BinScope.Plugins
{
    [DisplayName("Compiler version check")]
    [Description("Verifies that the latest required compiler was used to build the binary")]
    [CheckOnByDefault]
    public class CompilerVersionCheck : ICheck
    {
        /// <summary>
        /// Allow-list built by Initialize: the key is a lowercased "libfile,language" and the value
        /// is the lowest compiler version at which a module from that library is exempt.
        /// </summary>
        Dictionary<string, Version> skipList;

        #region ICheck Members

        /// <summary>
        /// Execute reads skipList, so Initialize must run first. A null settings map leaves the
        /// allow-list empty, and any value that Version cannot parse aborts with an
        /// ApplicationException carrying the parse error.
        /// </summary>
        public bool Initialize(Dictionary<string, string> settings)
        {
            skipList = new Dictionary<string, Version>();

            if (settings == null) return true;

            try
            {
                foreach (KeyValuePair<string, string> librarySettings in settings)
                {
                    // Keys are stored as given, but lookups use a lowercased key with the default
                    // case-sensitive comparer, so only lowercase keys in settings can match.
                    skipList.Add(librarySettings.Key, new Version(librarySettings.Value));
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Unable to parse the lib version allow-list: " + e.Message);
            }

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
        /// Executes an Compiler Version Check on the target file.
        /// </summary>
        /// <param name="item">the file information</param>
        /// <param name="additionalInfo">details about the modules that were built with an old compiler or linker</param>
        /// <returns>SUCCESS if it passes, FAILURE if it does not, PLUGINERROR if there is an error</returns>
        public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
        {
            bool bResult = true;
            CheckResult result = CheckResult.Success;
            // The minimums are rebuilt on each call, and a module fails when its version is lower:
            // for example, 16.0.40219.1 is below 16.10.30716.24 because its minor part 0 is less
            // than 10.
            Version minCompilerBuild = new Version("16.10.30716.24");
            Version minLinkerBuild = new Version("10.10.30716.24");
            // Xbox images get lower minimums for both the compiler and the linker.
            if (item.IsXBox)
            {
                minCompilerBuild = new Version("16.0.11886.0");
                minLinkerBuild = new Version("10.0.11886.0");
            }
            additionalInfo = new Dictionary<string, object>();
            StringBuilder extendedExceptionInfo = new StringBuilder();

            try
            {
                // Get the Debug Info, if present.
                DebugInfo di = item.DI;   // may throw!

                // Run through all the module infos.
                foreach (ObjectModule objMod in di.ObjectModules)
                {
                    // Only modules that came from a library can be exempted; all others go
                    // straight to the version tests.
                    if (!string.IsNullOrEmpty(objMod.Lib))
                    {
                        // Check if the library is in the skiplist.
                        string libKey = (Path.GetFileName(objMod.Lib) + "," + objMod.Language).ToLowerInvariant();
                        // For a module from C:\libs\Foo.LIB the key starts with "foo.lib,"
                        // followed by the lowercased language, which is how allow-list entries
                        // must be written.
                        if (skipList.ContainsKey(libKey))
                        {
                            Version version = skipList[libKey];
                            // An allow-listed module is skipped only when it meets the listed
                            // version; an older one still faces the normal minimums.
                            if (objMod.CompilerVersion >= version) continue;
                        }
                    }
                    // C and C++ modules fail if either the back-end or the front-end version is
                    // below the compiler minimum; other languages are never reported here.
                    if ((objMod.Language == Language.C || objMod.Language == Language.CPlusPlus) &&
                             (objMod.CompilerVersion < minCompilerBuild || objMod.CompilerFrontEndVersion < minCompilerBuild))
                    {
                        bResult = false;
                        extendedExceptionInfo.Append(string.Format(CommonChecksResources.CompilerVersionMessage,
                                                                       objMod,
                                                                       objMod.Language,
                                                                       objMod.CompilerVersion,
                                                                       objMod.CompilerFrontEndVersion,
                                                                       Environment.NewLine));

                    }
                    else if ((objMod.Language == Language.Cvtres || objMod.Language == Language.Masm) &&
                             objMod.CompilerVersion < minLinkerBuild)
                    {
                        // Cvtres and MASM modules are held to the linker minimum, and only
                        // CompilerVersion is tested for them.
                        bResult = false;
                        extendedExceptionInfo.Append(string.Format(CommonChecksResources.CompilerVersionMessage,
                                                                       objMod,
                                                                       objMod.Language,
                                                                       objMod.CompilerVersion,
                                                                       objMod.CompilerFrontEndVersion,
                                                                       Environment.NewLine));

                    }
                }
            }
            catch (DebugInfoException die)
            {
                // Only DebugInfoException is caught here; any other exception leaves Execute.
                result = CheckResult.PluginError;
                additionalInfo.Add(CommonChecksResources.Exception, die.Message);
            }

            // A version failure overrides an earlier PluginError. Both entries use the Exception
            // key, so if both occur, the version failure follows the earlier message.
            if (!bResult)
            {
                result = CheckResult.Failure;
                String s = String.Format(CommonChecksResources.CompilerLinkerMinimumVersion,
                                              minCompilerBuild,
                                              minLinkerBuild);
                object earlier;
                additionalInfo.TryGetValue(CommonChecksResources.Exception, out earlier);
                // Only the module list is HTML-encoded; the minimum-version line is inserted
                // exactly as formatted.
                additionalInfo[CommonChecksResources.Exception] = (earlier == null ? "" : earlier + Environment.NewLine) + s + Environment.NewLine + HttpUtility.HtmlEncode(extendedExceptionInfo.ToString());
            }
            return result;
        }
        #endregion
        #endregion
    }
}
