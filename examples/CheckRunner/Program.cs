/*
 * Parses the command line into check names, per-check settings and files, then finds the check
 * types in the assembly that holds DBCheck, creates and initializes the selected ones, and runs
 * every initialized check over each file in turn. All checks are created and initialized before
 * the first file is opened, so a check that fails to initialize ends the run with exit code 1 and
 * no output for any file. Usage errors return 2; otherwise the run returns 0 whatever the checks
 * report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.MSEC.BinScope.Plugins;

namespace CheckRunner
{
    /// <summary>
    /// Does the host's part for the checks: finds them in their assembly, initializes the chosen
    /// ones with their settings and runs each on each file.
    /// Usage: CheckRunner [--check NAME]... [--setting NAME:KEY=VALUE]... FILE...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> names = new List<string>();
            List<string> files = new List<string>();
            Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < args.Length; i++)
            {
                // An option needs a following value, so a trailing --check or --setting with
                // nothing after it falls through to the unknown-option branch.
                if (args[i] == "--check" && i + 1 < args.Length)
                {
                    names.Add(args[++i]);
                }
                else if (args[i] == "--setting" && i + 1 < args.Length)
                {
                    string setting = args[++i];
                    int colon = setting.IndexOf(':');
                    // The '=' is searched only after the colon, so the key runs from the colon to
                    // the first '=' after it and the value may itself hold ':' or '='. For
                    // DBCheck:level=3, colon is 7 and equals is 13, giving check DBCheck, key
                    // level and value 3.
                    int equals = setting.IndexOf('=', colon + 1);
                    // A colon below 1 rejects both a missing colon and an empty check name; an
                    // empty key, as in A:=v, is still accepted.
                    if (colon < 1 || equals < 0)
                    {
                        return Usage("a setting is NAME:KEY=VALUE: " + setting);
                    }
                    string check = setting.Substring(0, colon);
                    if (!settings.ContainsKey(check))
                    {
                        settings[check] = new Dictionary<string, string>();
                    }
                    // A repeated NAME:KEY pair keeps the last value given.
                    settings[check][setting.Substring(colon + 1, equals - colon - 1)] = setting.Substring(equals + 1);
                }
                else if (args[i].StartsWith("--", StringComparison.Ordinal))
                {
                    return Usage("unknown option " + args[i]);
                }
                else
                {
                    files.Add(args[i]);
                }
            }
            if (files.Count == 0)
            {
                return Usage("no file given");
            }

            Dictionary<string, Type> available = new Dictionary<string, Type>();
            // Candidates are the concrete ICheck types of DBCheck's assembly. When no --check is
            // given, only the types marked CheckOnByDefault directly on the class are kept. Types
            // are keyed by their simple type name, which is what --check and --setting must match.
            foreach (Type type in typeof(DBCheck).Assembly.GetTypes())
            {
                if (typeof(ICheck).IsAssignableFrom(type) && !type.IsAbstract &&
                    (names.Count > 0 || type.IsDefined(typeof(CheckOnByDefaultAttribute), false)))
                {
                    available[type.Name] = type;
                }
            }
            List<ICheck> checks = new List<ICheck>();
            // Named checks run in the order given, and a name given twice makes two instances.
            // Settings for a name that is not run are never read.
            foreach (string name in names.Count > 0 ? names : new List<string>(available.Keys))
            {
                if (!available.ContainsKey(name))
                {
                    return Usage("no check named " + name);
                }
                // Each check type needs a public parameterless constructor here.
                ICheck check = (ICheck)Activator.CreateInstance(available[name]);
                Dictionary<string, string> checkSettings;
                // A check with no settings still gets an empty dictionary rather than null.
                if (!settings.TryGetValue(name, out checkSettings))
                {
                    checkSettings = new Dictionary<string, string>();
                }
                bool initialized;
                try
                {
                    initialized = check.Initialize(checkSettings);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("{0} did not initialize: {1}", name, e.Message);
                    return 1;
                }
                if (!initialized)
                {
                    Console.Error.WriteLine("{0} did not initialize", name);
                    return 1;
                }
                checks.Add(check);
            }

            foreach (string file in files)
            {
                Console.WriteLine(file);
                // One BinaryInfo is built per file and handed to every check for that file.
                BinaryInfo item = new BinaryInfo(file);
                foreach (ICheck check in checks)
                {
                    DisplayNameAttribute[] displayNames = (DisplayNameAttribute[])check.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), false);
                    // The DisplayName attribute, when present, names the check in the output;
                    // otherwise its type name does.
                    string displayName = displayNames.Length > 0 ? displayNames[0].DisplayName : check.GetType().Name;
                    if (!check.CanCheck(item))
                    {
                        Console.WriteLine("  {0}: does not apply", displayName);
                        continue;
                    }
                    Dictionary<string, object> additionalInfo;
                    CheckResult result = check.Execute(item, out additionalInfo);
                    Console.WriteLine("  {0}: {1}", displayName, result);
                    // Extra details from Execute are printed indented under that check's result.
                    foreach (KeyValuePair<string, object> entry in additionalInfo)
                    {
                        Console.WriteLine("    {0}: {1}", entry.Key, entry.Value);
                    }
                }
            }
            return 0;
        }

        private static int Usage(string error)
        {
            Console.Error.WriteLine(error);
            Console.Error.WriteLine("usage: CheckRunner [--check NAME]... [--setting NAME:KEY=VALUE]... FILE...");
            return 2;
        }
    }
}
