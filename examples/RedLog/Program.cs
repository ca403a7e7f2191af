/*
 * Writes a small RED log into the directory given as the only argument through LogHelper, then
 * reads the file it created back with Reader.GetRed and prints each item's type with a key. The
 * write keeps a fixed order: run settings first, four items between OpenItems and CloseItems, then
 * summaries with an end time, then Close, and only after that is the file read. Exits 2 on a wrong
 * argument count and 0 otherwise.
 */
using System;
using Microsoft.MSEC.DataContract;
using Microsoft.MSEC.ZenLib;

namespace RedLog
{
    /// <summary>
    /// The RED library's example: writes a RED log into a directory as a tool would, then reads it
    /// back and prints each item's type and key.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RedLog DIRECTORY");
                return 2;
            }

            // The path returned here is kept for the read-back below.
            string path = LogHelper.Create("RedLog", args[0], true);
            LogHelper.Serialize(new RunSettings { ToolName = "RedLog", ToolVersion = "1.0" });
            LogHelper.OpenItems();
            LogHelper.Serialize(new Check { IssueClass = "Vulnerable Binary", IssueType = "nx", Key = "app.exe", Result = "PASS" });
            LogHelper.Serialize(new AttackSurface { Key = "app.exe", Category = AttackSurfaceCategory.Binary.ToString() });
            LogHelper.Serialize(new RpcCheck { IssueClass = "Fuzzing", IssueType = "rpc", Key = "IRemote::Open", RpcCheckDetail = new RpcCheckDetail { Iteration = 12 } });
            LogHelper.Serialize(new NullNamedPipes { Key = "\\\\.\\pipe\\app", Action = "Restrict the pipe's ACL" });
            // The count is written out by hand and matches the four Serialize calls above.
            LogHelper.Print("Wrote {0} items", 4);
            LogHelper.CloseItems();
            Summaries summaries = new Summaries();
            summaries.EndTime = DateTime.Now;
            LogHelper.Serialize(summaries);
            LogHelper.Close();

            LogHelper.PrintBreak('-');
            Console.WriteLine("Read back {0}:", path);
            RED red = Reader.GetRed(path);
            foreach (Item item in red.Items)
            {
                Check check = item as Check;
                AttackSurface surface = item as AttackSurface;
                // Checks and attack surfaces show their Key; any other item is cast to GenericLog
                // and shows its Message instead.
                string key = check != null ? check.Key : surface != null ? surface.Key : ((GenericLog)item).Message;
                Console.WriteLine("{0}: {1}", item.GetType().Name, key);
            }
            return 0;
        }
    }
}
