using System;
using System.IO;
using Microsoft.MSEC.DataContract;
using System.Globalization;

namespace Microsoft.MSEC.ZenLib
{
    /// <summary>
    /// Holds one shared log stream for the whole process, so only one log can be open at a time.
    /// Create must run before Print, Trace, OpenItems or Serialize can write to the file.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// These boxed bools are the open/closed flags, each guarded by its own lock object. True
        /// means that no log, or no items element, is currently open.
        /// </summary>
        private static object isClosed = true;
        private static object itemsClosed = true;
        private static readonly object isClosedLock = new object();
        private static readonly object itemsClosedLock = new object();
        private static bool _tracing;
        private static Stream _red;
        private static string styleSheetPath = null;

        /// <summary>
        /// create a file with toolName, path and additional information(timestamp, version number, etc...)
        /// </summary>
        /// <param name="toolName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string CreateFile(string toolName, string path, bool tracing)
        {
            // Creating the file, writing the header and setting the open flag all happen under one
            // lock, so a concurrent Print sees either no log or a log that already has its header.
            lock (isClosedLock)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                // A log still open is finished before the next one takes its place.
                Close();

                //if it is a directory, generate a file.
                FileStream fs = null;
                // With a tool name, path is a directory and a unique file name is generated.
                // Without one, path is the file itself.
                if (!String.IsNullOrEmpty(toolName))
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // The name is built from the tool name, the machine name and the UTC time to
                    // the second. For tool "scan" on machine "HOST" the name is
                    // "scan-HOST-yy_MM_dd_HH_mm_ss.xml" with the time filled in.
                    string timestamp = toolName + "-" + System.Environment.MachineName + "-" + DateTime.UtcNow.ToString("yy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);
                    uint appendNumber = 0;
                    string filename = timestamp + ".xml";
                    // Two runs within the same second produce the same name. A collision is
                    // retried with a suffix, giving "...-1.xml", then "...-2.xml", and so on.
                    while (fs == null)
                    {
                        try
                        {
                            // CreateNew throws instead of overwriting, so an existing log is never
                            // replaced.
                            fs = new FileStream(Path.Combine(path, filename), FileMode.CreateNew, FileAccess.Write);
                        }
                        //if file is already exist, increase the number
                        catch (IOException)
                        {
                            // Only the "already exists" failure leads to a retry. Any other
                            // IOException propagates to the caller.
                            if (File.Exists(Path.Combine(path, filename)))
                            {
                                filename = timestamp + "-" + (++appendNumber).ToString(CultureInfo.InvariantCulture) + ".xml";
                                fs = null;
                            }
                            else
                                throw;
                        }
                    }
                }
                else
                {
                    // FileMode.Create truncates an existing file at this path.
                    fs = new FileStream(path, FileMode.Create, FileAccess.Write);  //Create opens a file
                }
                _red = fs;
                _tracing = tracing;

                // If xslt exists, emit XSLT information
                emitXSLT(_red);

                Logger.OpenTag("RED", _red);
                Logger.WriteEntry("version", new RED().Version, _red);
                // The log is marked open only after the header is written, so trace entries can
                // never come before the root tag.
                isClosed = false;

                // The path of the created file is returned. Any other stream type is reported only
                // by a fixed label.
                if (_red is FileStream)
                {
                    return ((FileStream)_red).Name;
                }
                else
                {
                    return "Compressed Stream";
                }
            }
        }

        /// <summary>
        /// Create the frame of RED log file, open RED, items tag.
        /// </summary>
        /// <param name="path">file path or directory path</param>
        public static void Create(string path)
        {
            // A null tool name makes CreateFile treat path as the file name, not a directory.
            CreateFile(null, path, false);
        }

        /// <summary>
        /// Create an xml file for RED with a specific tool name in logDirectory and add file start tags
        /// </summary>
        /// <param name="toolName">Name of tool</param>
        /// <param name="logDirectory">The directory where the log file will be created</param>
        public static void Create(string toolName, string logDirectory)
        {
            Create(toolName, logDirectory, false);
        }

        /// <summary>
        /// Returns the full path of the new log file. Throws if toolName is null or empty, or if
        /// logDirectory is null.
        /// </summary>
        public static string Create(string toolName, string logDirectory, bool tracing)
        {
            if (String.IsNullOrEmpty(toolName))
                throw new ArgumentNullException("toolName");

            if (logDirectory == null)
                throw new ArgumentNullException("logDirectory");

            return CreateFile(toolName, logDirectory, tracing);
        }

        /// <summary>
        /// Only affects logs created after this call. A null value turns off the stylesheet line.
        /// </summary>
        public static void SetXSLT(string xslt)
        {
            styleSheetPath = xslt;
        }

        static void emitXSLT(Stream fs)
        {
            if (styleSheetPath != null)
            {
                // The writer is flushed but not disposed, because disposing it would also close
                // the log stream that the rest of the file is written to.
                StreamWriter writer = new StreamWriter(fs);
                writer.WriteLine(String.Format(CultureInfo.InvariantCulture,
                                              "<?xml-stylesheet type=\"text/xsl\" href=\"{0}\"?>", styleSheetPath));

                writer.Flush();
            }
        }

        /// <summary>
        /// Wrapper around Console.Out.WriteLine, it also logs the message as a generic type in log file.
        /// </summary>
        /// <param name="message"></param>
        public static void Print(string message)
        {
            Print(true, message);
        }

        public static void Print(String format, params object[] args)
        {
            Print(true, format, args);
        }

        public static void Print(bool traceable, string message)
        {
            Print(traceable, "{0}", message);
        }

        /// <summary>
        /// The console always gets the message. The log gets it only when tracing is on, the
        /// message is traceable, and both the log and the items element are open.
        /// </summary>
        public static void Print(bool traceable, String format, params object[] args)
        {
            lock (isClosedLock)
            {
                Console.Out.WriteLine(format, args);
                lock (itemsClosedLock)
                {
                    if (_tracing)
                    {
                        if (traceable && _red != null && _red.CanWrite && !(bool)itemsClosed && !(bool)isClosed)
                        {
                            GenericLog ZenMessage = new GenericLog();
                            // The log text is formatted with the invariant culture, while the
                            // console line uses the current culture. The two can differ for
                            // numbers and dates.
                            ZenMessage.Message = String.Format(CultureInfo.InvariantCulture, format, args);
                            Logger.Log(ZenMessage, _red);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wrapper around Console.Out.WriteLine, it will only log the message as a generic type in log file when tracing set to true.
        /// </summary>
        /// <param name="message"></param>
        public static void Error(String format, params object[] args)
        {
            lock (isClosedLock)
            {
                Console.Error.WriteLine(format, args);
                lock (itemsClosedLock)
                {
                    if (_tracing && _red != null && _red.CanWrite && !(bool)itemsClosed && !(bool)isClosed)
                    {
                        GenericLog ZenMessage = new GenericLog();
                        ZenMessage.Message = String.Format(format, args);
                        Logger.Log(ZenMessage, _red);
                    }
                }
            }
        }

        /// <summary>
        /// This Function only does tracing, it doesn't print.
        /// </summary>
        /// <param name="message"></param>
        public static void Trace(String message)
        {
            Trace("{0}", message);
        }

        /// <summary>
        /// This Function only does tracing, it doesn't print.
        /// </summary>
        /// <param name="message"></param>
        public static void Trace(String format, params object[] args)
        {
            lock (isClosedLock)
            {
                lock (itemsClosedLock)
                {
                    if (_tracing && _red != null && _red.CanWrite && !(bool)itemsClosed && !(bool)isClosed)
                    {
                        GenericLog ZenMessage = new GenericLog();
                        ZenMessage.Type = "Tracing";
                        ZenMessage.Message = String.Format(CultureInfo.InvariantCulture, format, args);
                        Logger.Log(ZenMessage, _red);
                    }
                }
            }
        }

        /// <summary>
        /// Print a certain character in one line to make sure break is seperated within one line.
        /// </summary>
        /// <param name="character"></param>
        public static void PrintBreak(char character)
        {
            // Falls back to 80 columns when there is no console window, for example when output is
            // redirected.
            int length = 80;
            try { length = Console.WindowWidth; }
            catch (IOException) { /* if Console.WindowWidth is not supported, print 80 char */ }
            // One character less than the width, so the line does not wrap onto an extra blank
            // line.
            String lines = new String(character, length - 1);
            Console.Out.WriteLine(lines);
        }
        /// <summary>
        /// Open items tag
        /// </summary>
        public static void OpenItems()
        {
            lock (isClosedLock)
            {
                lock (itemsClosedLock)
                {
                    //if the stream has not been closed
                    if (_red != null && _red.CanWrite && !(bool)isClosed)
                    {
                        // if items are already open, they shouldn't be open twice
                        if ((bool)itemsClosed)
                        {
                            // Calling OpenItems again while items is already open writes no second
                            // tag.
                            Logger.OpenTag("items", _red);
                        }

                        itemsClosed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Close items tag, this is useful when people want to make their log file more organized.(add as header and footer)
        /// </summary>
        public static void CloseItems()
        {
            lock (isClosedLock)
            {
                lock (itemsClosedLock)
                {
                    //if the stream has not been closed
                    if (_red != null && _red.CanWrite && !(bool)isClosed)
                    {
                        // if items are not closed yet, you can close it
                        if (!(bool)itemsClosed)
                        {
                            // The flag is set only when the closing tag is actually written.
                            Logger.CloseTag("items", _red);
                            itemsClosed = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Write the inner xml of a particular object into a log file and flush.
        /// </summary>
        /// <param name="zenMessage">a class that was converted from {@link YourSchemaProject1_0.xsd} </param>
        public static void Serialize(Object zenMessage)
        {
            //while closing CloseItems, closing RED stream and Initializing; only one thread is being used
            lock (isClosedLock)
            {
                // When no log is open the object is silently dropped and no exception is thrown.
                if (!(bool)isClosed)
                {
                    if (_red == null)
                    {
                        throw new Exception("Log file uninitialized");
                    }

                    Logger.Log(zenMessage, _red);
                    // Flushing after each object keeps entries on disk if the process ends without
                    // calling Close.
                    _red.Flush();
                }
            }
        }

        /// <summary>
        /// Close all tags and then write closing RED in the log file, close the stream.
        /// </summary>
        public static void Close()
        {
            lock (isClosedLock)
            {
                // A second Close, or a Close with no log open, does nothing.
                if (_red != null && _red.CanWrite && !(bool)isClosed)
                {
                    //close items tag and write into log file
                    lock (itemsClosedLock)
                    {
                        // An items element that is still open is closed before the root, so the
                        // file ends well-formed, and the next log opens its own.
                        if (!(bool)itemsClosed)
                        {
                            Logger.CloseTag("items", _red);
                            itemsClosed = true;
                        }
                    }

                    Logger.CloseTag("RED", _red);
                    _red.Close();
                    isClosed = true;
                }
            }
        }
    }
}
