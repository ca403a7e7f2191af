using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using System.Xml.Schema;
using Microsoft.MSEC.Serialization;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.MSEC.ZenLib.Properties;

namespace Microsoft.MSEC.ZenLib {
    /// <summary>
    /// Writes XML fragments straight into a caller's stream. No document-level state is kept
    /// between calls.
    /// </summary>
    public static class Logger {

        /// <summary>
        /// Encoding without a byte order mark. A BOM would otherwise be inserted in the middle of
        /// the file each time a fragment is appended.
        /// </summary>
        static Encoding encoding = new UTF8Encoding(false);

        /// <summary>
        /// Write the log object to the specific log stream, This should be used instead of other Log methods.
        /// </summary>
        /// <param name="logObject">a class that was converted from {@link YourSchemaProject1_0.xsd} </param>
        /// <param name="logStream">the target file stream where the log object to be dumped.</param>
        /// <param name="referenceCache">the cache of already written objects in the log.</param>
        public static void Log(Object logObject, Stream logStream,
            Dictionary<String, Object> referenceCache) {

            if (logObject == null) {
                throw new ArgumentNullException("logObject");
            }
            if (logStream == null) {
                throw new ArgumentNullException("logStream");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = encoding;
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            // CloseOutput is false, so disposing the writer leaves the caller's stream open for
            // later entries.
            settings.CloseOutput = false;
            using (XmlWriter writer = XmlWriter.Create(logStream, settings)) {
                Log(logObject, writer, referenceCache);
            }
        }

        /// <summary>
        /// Write the inner xml of a particular object into a log file and flush.
        /// </summary>
        /// <param name="logObject">a class that was converted from {@link YourSchemaProject1_0.xsd} </param>
        /// <param name="file">The file should be logged to</param>
        public static void Log(Object logObject, FileInfo logFile) {
            if (logObject == null) {
                throw new ArgumentNullException("logObject");
            }
            if (logFile == null) {
                throw new ArgumentNullException("logFile");
            }

            //create a directory
            DirectoryInfo dir = logFile.Directory;
            if (dir != null && !dir.Exists) {
                dir.Create();
            }

            // FileMode.Create replaces any existing file, so the file holds only this one object.
            using (FileStream fs = new FileStream(logFile.FullName, FileMode.Create)) {
                Log(logObject, fs);
            }
        }

        /// <summary>
        /// Write the inner xml of a particular object into a log file and flush.
        /// </summary>
        /// <param name="logObject">a class that was converted from {@link YourSchemaProject1_0.xsd} </param>
        /// <param name="logStream">The stream to which the message should be logged</param>
        public static void Log(Object logObject, Stream logStream) {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = encoding;
            settings.Indent = true;
            settings.CloseOutput = false;
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(logStream, settings)) {
                Log(logObject, writer);
            }
        }

        /// <summary>
        /// Write the inner xml of a particular object into a string and return it to caller.
        /// </summary>
        /// <param name="record">a class that was converted from {@link YourSchemaProject1_0.xsd} </param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times",
            Justification =
                "CloseOutput is set to false for the XmlTextWriter, so it will not close the memory stream here.")]
        public static String GetLog(Object logObject) {
            // Unlike the stream overloads, this one keeps the XML declaration and does not indent
            // the output.
            using (MemoryStream mem = new MemoryStream()) {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = encoding;
                settings.CloseOutput = false;
                using (XmlWriter writer = XmlWriter.Create(mem, settings)) {
                    Log(logObject, writer);
                }

                // GetBuffer returns the whole internal buffer, which can be longer than the data.
                // Only mem.Length bytes are decoded.
                byte[] output = mem.GetBuffer();
                return Encoding.UTF8.GetString(output, 0, (int)mem.Length);
            }
        }

        private static void Log(Object logObject, XmlWriter xmlWriter) {
            Log(logObject, xmlWriter, null);
        }

        private static void Log(Object logObject, XmlWriter xmlWriter,
            Dictionary<String, Object> referenceCache) {
            // The serializer is built from the runtime type of the object, so a derived instance
            // is written with its own contract.
            DataContractSerializer serializer =
                new DataContractSerializer(logObject.GetType(), referenceCache);
            serializer.WriteObject(xmlWriter, logObject);
            xmlWriter.Flush();
        }

        /// <summary>
        /// Each write is flushed at once, so raw tags stay in order with entries written through
        /// XmlWriter.
        /// </summary>
        private static void WriteStringIntoStream(string stringToWrite, Stream streamTarget) {
            byte[] buffer = encoding.GetBytes(stringToWrite);
            streamTarget.Write(buffer, 0, buffer.Length);
            streamTarget.Flush();
        }

        /// <summary>
        /// This function writes an entry with open and close tag. 
        /// Use <see cref="System.Xml.XmlWriter"/> instead of this method.
        /// </summary>
        /// <param name="tag">Tag name</param>
        /// <param name="logContent">all the contents in the middle of open and close tag</param>
        /// <param name="stream">The stream to which the entry should be logged</param>
        [Obsolete("Use System.Xml.XmlWriter instead.")]
        public static void WriteEntry(String tag, String logContent, Stream stream) {
            // Neither the tag nor the content is escaped. Both must already be valid XML text.
            string entryString = String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{0}>", tag, logContent);
            WriteStringIntoStream(entryString, stream);
        }

        /// <summary>
        /// Write the open tag inot log
        /// Use <see cref="System.Xml.XmlWriter"/> instead of this method.
        /// </summary>
        /// <param name="tag">Tag name</param>
        /// <param name="stream">The stream to which the open tag should be written></param>
        [Obsolete("Use System.Xml.XmlWriter instead.")]
        public static void OpenTag(String tag, Stream stream) {
            string openTag = "<" + tag + ">";
            WriteStringIntoStream(openTag, stream);
        }

        /// <summary>
        /// Write the close tag into log
        /// Use <see cref="System.Xml.XmlWriter"/> instead of this method.
        /// </summary>
        /// <param name="tag">Tag name</param>
        /// <param name="stream">The stream to which the close tag should be written></param>
        [Obsolete("Use System.Xml.XmlWriter instead.")]
        public static void CloseTag(String tag, Stream stream) {
            string openTag = "</" + tag + ">";
            WriteStringIntoStream(openTag, stream);
        }

        /// <summary>
        /// Write a section with a specified type name and write section 
        /// with a specified name property and value
        /// </summary>
        /// <param name="stream">The stream to which the section should be written</param>
        /// <param name="typeName">The type of the section to be written</param>
        /// <param name="properties">A set of key-value pairs to serialize to the log</param>
        public static void WriteSection(Stream stream, string typeName, 
                                        params System.Collections.DictionaryEntry[] properties) {

            // Maps the name of each required data member to whether a value for it has been
            // supplied.
            System.Collections.Hashtable propList = new System.Collections.Hashtable();

            // Type.GetType returns null for a name it cannot resolve. Resolution needs an
            // assembly-qualified name unless the type is in the calling assembly or mscorlib.
            foreach (PropertyInfo myField in (Type.GetType(typeName)).GetProperties())
            {
                System.Collections.IEnumerator myEnumerator = myField.GetCustomAttributes(typeof(DataMemberAttribute), true).GetEnumerator();

                while (myEnumerator.MoveNext())
                {
                    if (((DataMemberAttribute)myEnumerator.Current).IsRequired)
                    {
                        // If two required members share the same Name, Hashtable.Add throws.
                        propList.Add(((DataMemberAttribute)myEnumerator.Current).Name, false);
                    }
                }
            }
            // Get the section name.
            DataContractAttribute[] dataContractArr = (DataContractAttribute[])Type.GetType(typeName).GetCustomAttributes(typeof(DataContractAttribute), true);

            if (dataContractArr.Length > 0)
            {
                // The element name comes from the first DataContract attribute found.
                WriteSection(stream, dataContractArr[0].Name, propList, properties);
            }
            else
            {
                throw new ApplicationException("Missing DataContract");
            }
        }
        /// <summary>
        /// write section with a hashtable of property and a set of Key-Value pairs Hashtable will get the value of the keys and 
        /// check IsRequired and throw exception if true
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="sectionName"></param>
        /// <param name="hashtable"></param>
        /// <param name="properties"></param>
        private static void WriteSection(Stream stream, string sectionName, System.Collections.Hashtable hashtable, params System.Collections.DictionaryEntry[] properties) {

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = false;
            settings.Encoding = encoding;
            using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
                writer.WriteStartElement(sectionName);

                if (properties != null) {
                    foreach (System.Collections.DictionaryEntry entry in properties) {
                        // Marks a key as supplied. Keys that are not required members are simply
                        // added as true.
                        hashtable[entry.Key] = true;
                        writer.WriteStartElement(entry.Key.ToString());
                        // A null value makes ToString throw, which leaves the element unfinished.
                        writer.WriteString(entry.Value.ToString());
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();

                // The check runs after the section has been written. A missing required property
                // therefore throws even though the element is already in the stream.
                if (hashtable.ContainsValue(false)) {
                    throw new ApplicationException("Missing complusory property");
                }
            }
        }
    }
}
