namespace Microsoft.MSEC.ZenLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using Microsoft.MSEC.DataContract;
    using Microsoft.MSEC.Serialization;
    using RED = Microsoft.MSEC.DataContract.RED;

    /// <summary>
    /// Reads a red file into memory as RedContract objects. All DataContract types that inherit from IExtensible
    /// interface will have their ExtensionDataObject set with any unknown elements in the xml.
    /// </summary>
    public class Reader
    {
        /// <summary>
        /// Keys take the form "TypeFullName_keyValue", e.g. "Ns.Item_7". Entries are cleared at the
        /// start of every GetRed, and every access locks on the dictionary itself.
        /// </summary>
        private static Dictionary<string, object> ReferenceCache = new Dictionary<string, object>();

        /// <summary>
        /// This holds the custom user defined additional red types assemblies provided by the users.
        /// </summary>
        private static readonly object synchLockForAdditionalRedTypes = new object();
        /// <summary>
        /// Null means no contract types are loaded. LoadDataContractsAssembly replaces the whole
        /// list, and GetType reads it under the same lock.
        /// </summary>
        private static List<Type> AdditionalREDTypes = null;

        /// <summary>
        /// This holds the unResolveTypeNames specific to a read operation.
        /// </summary>
        private static readonly object synchLockForUnResolvedTypes = new object();
        /// <summary>
        /// Type names that failed to resolve during the current read, so they are not searched for
        /// again. GetRed clears them.
        /// </summary>
        private static List<string> unresolveTypeNames = new List<string>();

        /// <summary>
        /// Recursively reads a red item into memory and calls back to resolve instance types.
        /// </summary>
        /// <param name="reader">The XML reader to parse.</param>
        /// <param name="instance">The object to read into.</param>
        /// <returns>Returns the full item with all attributes read.</returns>
        private static object ReadObject(XmlReader reader, object instance)
        {
            // Depth of the element being filled. Meeting that depth again means its end tag has
            // been reached, and reading stops there.
            int currentDepth = reader.Depth;

            PropertyInfo[] properties = instance.GetType().GetProperties();
            // Only DataMember properties are read, keyed by the attribute's Name, so the XML
            // element name must equal that Name rather than the property name. Two members with
            // the same Name make Add throw.
            Dictionary<string, PropertyInfo> keys = new Dictionary<string, PropertyInfo>();

            foreach (PropertyInfo property in properties)
            {
                // Hash all the datamembers keys since the read order will be unknown.
                DataMemberAttribute[] attributes = (DataMemberAttribute[])property.GetCustomAttributes(typeof(DataMemberAttribute), true);
                if (attributes.Length > 0)
                {
                    keys.Add(attributes[0].Name, property);
                }
            }

            try
            {
                // Set when ReadInnerXml has already moved the reader onto the next node. That node
                // is then examined without another Read, which would otherwise skip it.
                bool hasContent = false;

                while (hasContent || reader.Read())
                {
                    hasContent = false;

                    if (currentDepth == reader.Depth)
                    {
                        return HandleCyclicReference(instance);
                    }

                    switch (reader.NodeType)
                    {
                        // Only element nodes are acted on. Text, comments and the end tags of
                        // children are passed over.
                        case XmlNodeType.Element:
                            // Elements with no matching DataMember are kept as extension data
                            // instead of failing the read.
                            if (keys.ContainsKey(reader.Name))
                            {
                                PropertyInfo property = keys[reader.Name];

                                // Handle scenarios where value types, string and qualified name properties have to be read.
                                if (property.PropertyType.IsValueType || property.PropertyType == typeof(string) || property.PropertyType.IsEnum || property.PropertyType == typeof(XmlQualifiedName))
                                {
                                    // Steps from the start tag onto its text content before the
                                    // value is read.
                                    reader.Read();
                                    // Nullable<T> is a generic value type and is handled in the
                                    // branch below. Every other scalar is read here.
                                    if (!property.PropertyType.IsGenericType)
                                    {
                                        if (property.PropertyType.IsEnum)
                                        {
                                            // Enums are stored by member name. Enum.Parse is
                                            // case-sensitive and throws on an unknown name.
                                            property.SetValue(instance, Enum.Parse(property.PropertyType, reader.ReadContentAsString()), null);
                                        }
                                        else if ((property.PropertyType == typeof(string)) && (reader.NodeType == XmlNodeType.Whitespace))
                                        {
                                            // An element holding only whitespace reads as an empty
                                            // string, not as the whitespace text.
                                            property.SetValue(instance, string.Empty, null);
                                        }
                                        else
                                        {
                                            // ReadContentAs converts the text by XML rules, so a
                                            // bool accepts "true", "false", "1" or "0".
                                            property.SetValue(instance, reader.ReadContentAs(property.PropertyType, null), null);
                                        }
                                    }
                                    else if (property.PropertyType.FullName.StartsWith("System.Nullable`1"))
                                    {
                                        // Any conversion failure is swallowed, so a bad value
                                        // leaves the nullable member as it was and the read goes
                                        // on.
                                        try
                                        {
                                            // Guids and enums are read from their text, the other value types through ReadContentAs.
                                            if (property.PropertyType.GetGenericArguments()[0].FullName == "System.Guid")
                                            {
                                                property.SetValue(instance, new Guid(reader.ReadContentAsString()), null);

                                            }
                                            else if (property.PropertyType.GetGenericArguments()[0].IsEnum)
                                            {
                                                // Enums are written by member name, as in the non-nullable case above.
                                                property.SetValue(instance, Enum.Parse(property.PropertyType.GetGenericArguments()[0], reader.ReadContentAsString()), null);
                                            }
                                            else
                                            {
                                                property.SetValue(instance, reader.ReadContentAs(property.PropertyType.GetGenericArguments()[0], null), null);
                                            }

                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // An IsKey member on an IsReference contract caches this
                                    // instance the moment the key is read, before its remaining
                                    // members. The cached entry is this same object and is filled
                                    // in later. The first object registered under a key is kept.
                                    DataMemberAttribute[] dataMemberAttributes = (DataMemberAttribute[])property.GetCustomAttributes(typeof(DataMemberAttribute), true);
                                    if ((dataMemberAttributes.Length > 0) && (dataMemberAttributes[0].IsKey == true))
                                    {
                                        DataContractAttribute[] attributes = (DataContractAttribute[])instance.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);
                                        if ((attributes.Length > 0) && (attributes[0].IsReference == true))
                                        {
                                            // For type Ns.Item with key value 7 the key is
                                            // "Ns.Item_7".
                                            string key = string.Format("{0}_{1}", instance.GetType().FullName, property.GetValue(instance, null).ToString());
                                            if (GlobalCyclicCacheContainsKey(key) == false)
                                            {
                                                AddGlobalCyclicCache(key, instance);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Complex members reuse an existing value, for example one set
                                    // up by a constructor, and a new one is created only when the
                                    // member is null.
                                    object instanceValue = property.GetValue(instance, null);
                                    if (instanceValue == null)
                                    {
                                        // Both calls need a public parameterless constructor, and
                                        // a type without one throws here.
                                        if (property.PropertyType.Name == "List`1")
                                        {
                                            instanceValue = Activator.CreateInstance(property.PropertyType, null);
                                        }
                                        else
                                        {
                                            instanceValue = Activator.CreateInstance(property.PropertyType);
                                        }
                                        // A failed set is ignored and the element is still read,
                                        // so the reader stays in step with the XML.
                                        try
                                        {
                                            property.SetValue(instance, instanceValue, null);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                    // Generic lists are read child by child. Each child must be
                                    // named after the item contract's Name, or after the plain
                                    // type name for value types and strings, so a List<string>
                                    // expects <String> children. Other children are skipped.
                                    if (instanceValue is IList && instanceValue.GetType().IsGenericType)
                                    {
                                        Type listType = instanceValue.GetType().GetGenericArguments()[0];
                                        DataContractAttribute[] attributes = (DataContractAttribute[])listType.GetCustomAttributes(typeof(DataContractAttribute), true);

                                        string elementName = listType.Name;
                                        if (attributes.Length > 0)
                                        {
                                            elementName = attributes[0].Name;
                                        }
                                        else if (!(listType.IsValueType || listType == typeof(string)))
                                        {
                                            // A list of classes without DataContract has no
                                            // element name to match, so it cannot be read.
                                            throw new ApplicationException("This is not a supported data type");
                                        }

                                        // ReadSubtree keeps the loop inside this member. Disposing
                                        // it leaves the outer reader on the member's end tag,
                                        // which the outer loop then reads past.
                                        using (XmlReader subTree = reader.ReadSubtree())
                                        {
                                            while (subTree.Read())
                                            {
                                                if ((subTree.NodeType == XmlNodeType.Element) && (subTree.Name == elementName))
                                                {
                                                    if (listType.IsValueType)
                                                    {
                                                        (instanceValue as IList).Add(subTree.ReadElementContentAsObject());
                                                    }
                                                    else if (listType == typeof(string))
                                                    {
                                                        (instanceValue as IList).Add(subTree.ReadElementContentAsString());
                                                    }
                                                    else
                                                    {
                                                        (instanceValue as IList).Add(GetObject(subTree, listType));

                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A nested contract is read in place. A different object
                                        // comes back when the reference cache resolved it, and
                                        // that object then replaces the member.
                                        object value = ReadObject(reader, instanceValue);
                                        if (value != instanceValue)
                                        {
                                            property.SetValue(instance, value, null);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Handle unknown schema elements by stuffing them into the ExtensionDataObject.
                                ExtensionDataObject extensionData = (instance as IExtensibleDataObject).ExtensionData;
                                if (extensionData == null)
                                {
                                    (instance as IExtensibleDataObject).ExtensionData = new ExtensionDataObject();
                                }

                                // The name must be taken before ReadInnerXml, which moves the
                                // reader past this element.
                                string nodeName = reader.Name;
                                string nodeText = reader.ReadInnerXml();

                                // Content that is wholly one CDATA section is stored unwrapped.
                                // The 9 characters of "<![CDATA[" and the 3 of "]]>" are cut, so
                                // "<![CDATA[x]]>" (13 characters) becomes "x".
                                if (nodeText != null && nodeText.StartsWith("<![CDATA[") && nodeText.EndsWith("]]>"))
                                {
                                    nodeText = nodeText.Substring(9, nodeText.Length - 12);
                                }

                                // We have to do this because ReadInnerXML reads the end ele too.
                                if (string.IsNullOrEmpty(reader.Name) == false)
                                {
                                    // A named node here is the next sibling or the parent's end
                                    // tag, and it is handled on the next pass, so the parent's end
                                    // tag still ends the loop. Unnamed nodes such as whitespace
                                    // fall back to Read.
                                    hasContent = true;
                                }

                                (instance as IExtensibleDataObject).ExtensionData.dictionary.TryAdd(nodeName, nodeText);
                            }

                            break;
                    }
                }
            }
            catch (XmlException exception)
            {
                // Only the end-of-file error, recognised by its message text, ends the read
                // quietly with what has been filled so far. Any other XML error is rethrown.
                if (exception.Message.StartsWith("Unexpected end of file has occurred") == false)
                {
                    throw exception;
                }
            }

            // The instance may be swapped for one already cached under the same reference key.
            return HandleCyclicReference(instance);
        }

        /// <summary>
        /// A class may refer to an instance of itself or to an instance of a class inside itself, this causes 
        /// recursion when de serializing an xml that to fetch instance. To avoid this we cache each read instance 
        /// and cross check for reference when read is complete.
        /// </summary>
        /// <param name="instance">The instance that is read and is to checked for a cyclic reference.</param>
        /// <returns>A corrected instance if a cyclic reference is detected else the same instance is returned.</returns>
        private static object HandleCyclicReference(object instance)
        {
            // Any exception in here, such as an IsReference contract that is not an Item, leaves
            // the instance as it was read.
            try
            {
                DataContractAttribute[] attributes = (DataContractAttribute[])instance.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);
                if ((attributes.Length > 0) && (attributes[0].IsReference == true))
                {
                    // A CyclicReference entry in the extension data holds the cache key of an
                    // object read earlier, e.g. "Ns.Item_7", and that object is returned instead.
                    object cyclicReference = ((Item)instance).ExtensionData == null ? null : ((Item)instance).ExtensionData.dictionary["CyclicReference"];
                    if ((cyclicReference != null) && GlobalCyclicCacheContainsKey(cyclicReference.ToString()))
                    {
                        instance = GetGlobalCyclicCacheItem(cyclicReference.ToString());
                    }
                    else
                    {
                        // Otherwise the first IsKey member decides, and the loop stops there
                        // either way. For the first object with a given key the lookup finds the
                        // object itself, because ReadObject cached it while reading.
                        PropertyInfo[] properties = instance.GetType().GetProperties();
                        foreach (PropertyInfo property in properties)
                        {
                            DataMemberAttribute[] dataMemberAttributes = (DataMemberAttribute[])property.GetCustomAttributes(typeof(DataMemberAttribute), true);
                            if ((dataMemberAttributes.Length > 0) && (dataMemberAttributes[0].IsKey == true))
                            {
                                string key = string.Format("{0}_{1}", instance.GetType(), property.GetValue(instance, null).ToString());
                                if (GlobalCyclicCacheContainsKey(key) == false)
                                {
                                    break;
                                }
                                else
                                {
                                    instance = GetGlobalCyclicCacheItem(key);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return instance;
        }

        /// <summary>
        /// Creates an instance of a type, calls back in ReadObject.
        /// </summary>
        /// <param name="reader">The XML reader to parse.</param>
        /// <param name="type">The type to create an instance of.</param>
        /// <returns>A type read from the XML.</returns>
        private static object GetObject(XmlReader reader, Type type)
        {
            // A contract without a parameterless constructor is filled from the XML alone.
            return ReadObject(reader, type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type));
        }

        /// <summary>
        /// Internally, the system can figure out the type from the subtree when using standard DataContractSerialzier. However, we need to do an initial pass
        /// to gather the custom array settings and contracts.
        /// </summary>
        /// <typeparam name="T">The type we expect to read.</typeparam>
        /// <param name="reader">The reader to read from.</param>
        /// <returns>An instance of T read from the xml.</returns>
        public static T GetObject<T>(XmlReader reader)
        {
            // T needs a public parameterless constructor. The reader must sit on the element that
            // holds T's members, and reading stops at that element's end tag.
            T instance = (T)ReadObject(reader, Activator.CreateInstance(typeof(T)));

            return instance;
        }

        /// <summary>
        /// Takes a list of full assembly names in the target directory that have data contracts in them.
        /// Searches the entire directory instead of one assembly at a time to catch assemblies that 
        /// reference other libraries.
        /// </summary>
        /// <param name="contracts">A list of contracts decorated with the DataContract, null if you just want to clear the list.</param>
        public static void LoadDataContractsAssembly(List<string> contracts)
        {
            // The list is built while the lock is held, so GetType waits until the new list is
            // complete.
            lock (synchLockForAdditionalRedTypes)
            {
                // Null or empty clears the list, after which GetType finds nothing.
                if ((contracts == null) || (contracts.Count == 0))
                {
                    AdditionalREDTypes = null;
                    return;
                }

                // Each call replaces, rather than extends, the types from earlier calls.
                AdditionalREDTypes = new List<Type>();

                foreach (string contract in contracts)
                {
                    // A name that fails to load, or an assembly whose types cannot all be listed,
                    // is skipped without error.
                    try
                    {
                        // Load the additional user defined C# assemblies with the DataContracts.
                        Assembly typeAssembly = Assembly.Load(contract);
                        foreach (Type type in typeAssembly.GetTypes())
                        {
                            try
                            {
                                if (type.GetCustomAttributes(typeof(DataContractAttribute), true).Length > 0)
                                {
                                    if (!AdditionalREDTypes.Contains(type))
                                    {
                                        AdditionalREDTypes.Add(type);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A type may not exist in the current appDomain (for example when you look up a zen library specific data contract type) 
        /// going for an assembly qualified name would fix that, but would also require the zen libraries to have a hard dependency 
        /// on the assemblies. Look for contracts in the unresolveTypeNames, we cache types we don't find in the appdomain, so we 
        /// dont scan every time.
        /// </summary>
        /// <typeparam name="T">The instance type.</typeparam>
        /// <param name="reader">The reader to secondary read from.</param>
        /// <param name="baseObject">The object we're deserializing base on a type that tells us what to look for.</param>
        /// <returns>The deserialized instance, or baseObject if we didn't find one.</returns>
        public static T GetInstance<T>(XmlReader reader, T baseObject)
        {
            // Only objects with a Type property can be specialised. Its value names the concrete
            // contract to read.
            PropertyInfo property = baseObject.GetType().GetProperty("Type");
            if (property == null)
            {
                return baseObject;
            }

            string instanceTypeName = property.GetValue(baseObject, null).ToString();
            // A name without a dot is taken as a type in the RED namespace, so "Foo" becomes
            // "Microsoft.MSEC.DataContract.Foo". A dotted name is used as given.
            if (instanceTypeName.IndexOf(".") == -1)
            {
                instanceTypeName = string.Format("{0}.{1}", typeof(RED).Namespace, instanceTypeName);
            }

            Type type;

            // A name that already failed during this read returns at once, with no further search.
            lock (synchLockForUnResolvedTypes)
            {
                if (unresolveTypeNames.Contains(instanceTypeName))
                {
                    return baseObject;
                }
            }

            // The name comes from the file: it is looked up in this library and the contract assemblies only,
            // and read only as a type of the member it replaces.
            type = typeof(Reader).Assembly.GetType(instanceTypeName, false);

            // Lookup order is this library first, then the loaded contract types, then a full
            // rescan.
            if (type == null)
            {
                type = GetType(instanceTypeName);
            }

            if (type == null)
            {
                // This replaces the contract types loaded from settings with every contract
                // assembly under the library's folder and all its subfolders.
                LoadDataContractsAssembly(GetContactAssemblies(SearchOption.AllDirectories));
                type = GetType(instanceTypeName);
            }

            // A type that is found but is not assignable to T is treated as unresolved and
            // remembered as such.
            if (type != null && typeof(T).IsAssignableFrom(type))
            {
                // The whole element is read again into a new object, so the reader must be on that
                // element. Values in baseObject are not carried over.
                return (T)GetObject(reader, type);
            }

            lock (synchLockForUnResolvedTypes)
            {
                ////Add it to our unresolveTypeNames so we don't look for it in the assembly again.
                unresolveTypeNames.Add(instanceTypeName);
            }

            return baseObject;
        }

        /// <summary>
        /// Looks for an instance of a type by full name.
        /// </summary>
        /// <param name="instanceTypeName">Full type name to look for in the assemblies.</param>
        /// <returns>The system.type, or null if not found.</returns>
        private static Type GetType(string instanceTypeName)
        {
            // Returns the first loaded contract whose full name matches exactly, case included.
            lock (synchLockForAdditionalRedTypes)
            {
                if ((AdditionalREDTypes != null) && (AdditionalREDTypes.Count > 0))
                {
                    foreach (Type type in AdditionalREDTypes)
                    {
                        if (type.FullName == instanceTypeName)
                        {
                            return type;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// De serializes an xml item back to its original object
        /// </summary>
        /// <param name="xmlReader">xmlreader to deserialize.</param>
        /// <returns>an item corresponding to the xml</returns>
        public static Item GetItem(XmlReader xmlReader)
        {
            // Any failure returns null rather than throwing. ReadOuterXml consumes the element, so
            // the caller's reader ends up past it.
            try
            {
                // Read the item Xml loaded in the current xml reader
                string itemXmlString = xmlReader.ReadOuterXml();
                // The item XML is kept as a string so that two new readers can each start at its
                // root: one for the base Item, one for the concrete type.
                Item item = null;

                // Pick up the base item and its properties, 
                using (XmlReader subReader = XmlReader.Create(new StringReader(itemXmlString)))
                {
                    // Moves onto the root element so that ReadObject takes its depth as the
                    // starting point.
                    subReader.Read();
                    item = (Item)GetObject(subReader, typeof(Item));
                }

                // Pick up the type specific information for this item from the XML
                using (XmlReader subReader = XmlReader.Create(new StringReader(itemXmlString)))
                {
                    subReader.Read();
                    return Reader.GetInstance(subReader, item);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a red from a string that contains red xml
        /// </summary>
        /// <param name="xml">Xml string to get the XML from</param>
        /// <returns>A red</returns>
        /// <exception cref="RedException">Thrown when there are issues in the RED xml</exception>
        public static RED GetRedFromXml(string xml)
        {
            return GetRed(new StringXmlReaderWrapper(xml));
        }

        /// <summary>
        /// Gets a red from a file name for a red
        /// </summary>
        /// <param name="fileName">The filename to load the red from</param>
        /// <returns>A red file</returns>
        /// <exception cref="RedException">Thrown when there are issues in the RED xml</exception>
        public static RED GetRed(string fileName)
        {
            return GetRed(new FileXmlReaderWrapper(fileName));
        }

        /// <summary>
        /// Get the red from a stream. Used if you want to perform your own acquistion of the file.
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        /// <returns>A red</returns>
        /// <exception cref="RedException">Thrown when there are issues in the RED xml</exception>
        public static RED GetRedFromStream<T>(T stream) where T : Stream, ICloneable
        {
            return GetRed(new StreamXmlReaderWrapper<T>(stream));
        }

        /// <summary>
        /// Reads the source three times: first the RED structure, then the contract assemblies
        /// named in settings, then settings, items and summaries replaced by their concrete types.
        /// The wrapper must return a new reader from the start on every call.
        /// </summary>
        private static RED GetRed(IXmlReaderWrapper xmlReaderWrapper)
        {
            RED red;

            lock (synchLockForUnResolvedTypes)
            {
                // Unresolved names from an earlier read are dropped, because a new file may name
                // assemblies that resolve them.
                unresolveTypeNames.Clear();
            }

            // Reference items are cached for one read, so a later file gets its own.
            lock (ReferenceCache)
            {
                ReferenceCache.Clear();
            }
            
            try
            {
                // We are reading into a dc, make sure the mode is read
                RED.Mode = REDMode.Read;
                // Get th reader and start reading.
                using (XmlReader xmlReader = xmlReaderWrapper.GetXmlReader())
                {
                    // First, verify that the root element is in fact a RED file
                    VerifyRED(xmlReaderWrapper.SourceName, xmlReader);

                    // Second, populate most of the red structure, skipping over the items and its child attributes.
                    red = GetObject<RED>(xmlReader);
                }

                // Once the file is open, first crawl for the contract assemblies so we can decorate items.
                using (XmlReader xmlReadAssemblies = xmlReaderWrapper.GetXmlReader())
                {
                    // Only a source with a settings element loads contract assemblies. Without
                    // one, the types from any earlier call are left in place.
                    if (xmlReadAssemblies.ReadToFollowing("settings"))
                    {
                        List<string> assemblyNames = new List<string>();
                        XmlDocument doc = new XmlDocument();
                        // The subtree starts at settings, so the XPath below is rooted there.
                        doc.Load(xmlReadAssemblies.ReadSubtree());
                        XmlNode assemblies = doc.SelectSingleNode("settings/contractAssemblies");
                        // With no assemblies listed, every .dll and .exe beside the library that
                        // contains a data contract is used.
                        if ((assemblies == null) || (assemblies.ChildNodes.Count == 0))
                        {
                            assemblyNames = GetContactAssemblies(SearchOption.TopDirectoryOnly);
                        }
                        else 
                        {
                            // Names come from String children, e.g.
                            // <contractAssemblies><String>Some.Assembly</String></contractAssemblies>,
                            // and are loaded by display name.
                            foreach (XmlNode node in assemblies.SelectNodes("String"))
                            {
                                assemblyNames.Add(node.InnerText);
                            }
                        }

                        LoadDataContractsAssembly(assemblyNames);
                    }
                }

                // Next, open another reader, decorate the run settings base type and all the items with their child attribute data
                try
                {
                    using (XmlReader xmlReader = xmlReaderWrapper.GetXmlReader())
                    {
                        if (xmlReader.ReadToFollowing("settings"))
                        {
                            // RunSettings is replaced by the subtype named in its Type, when that
                            // subtype resolves.
                            red.RunSettings = GetInstance<RunSettings>(xmlReader, red.RunSettings);
                        }

                        // Items are matched by position: the n-th item element replaces
                        // red.Items[n], so the first pass must have produced one entry per item
                        // element, in the same order.
                        if (red.Items.Count > 0 && xmlReader.ReadToFollowing("items"))
                        {
                            // Hold the root depth and cannot simply look for ReadEnd since we want to wait for the end of the citems
                            int rootDepth = xmlReader.Depth;

                            int index = 0;
                            // Loop until we reach the end of the items element (down to the root's depth), pick up items not a part of the current settings addins list.
                            while (xmlReader.Read())
                            {
                                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "item")
                                {
                                    red.Items[index] = Reader.GetInstance(xmlReader, red.Items[index]);
                                    index++;
                                }

                                // Check when to stop.
                                if (xmlReader.Depth == rootDepth)
                                {
                                    // Only the items end tag is at this depth, because each item
                                    // is read to its own end tag.
                                    break;
                                }
                            }
                        }

                        if (xmlReader.ReadToFollowing("summaries"))
                        {
                            red.Summaries = Reader.GetInstance(xmlReader, red.Summaries);
                        }
                    }
                }
                catch (XmlException exception)
                {
                    // Only end of file is tolerated here, and the RED read so far is returned.
                    if (exception.Message.StartsWith("Unexpected end of file has occurred", StringComparison.CurrentCulture) == false)
                    {
                        throw;
                    }
                }
            }
            finally
            {
                // Runs even when the read throws, so the mode is Write after every GetRed.
                RED.Mode = REDMode.Write;
            }

            return red;
        }

        /// <summary>
        /// A method that loads
        /// all available assemblies to find items that inherit
        /// from Item so we can perform XML deserialthe object's values.
        /// </summary>
        /// <param name="searchOption">SearchOption enum value that determines whether to search all directories or only the top directory.</param>
        /// <returns>A list of assemblies with contracts</returns>
        public static List<string> GetContactAssemblies(SearchOption searchOption)
        {
            // To track which assemblies we've found with data contracts in them.
            List<string> contractAssemblies = new List<string>();

            // Obtain a directory listing and search for our RED assemblies
            string path = Assembly.GetAssembly(typeof(RED)).Location;
            // Searches the folder of the assembly holding RED for .dll and then .exe files, either
            // in that folder alone or in all its subfolders.
            ArrayList assembliesList = new ArrayList();
            assembliesList.AddRange(new FileInfo(path).Directory.GetFiles("*.dll", searchOption));
            assembliesList.AddRange(new FileInfo(path).Directory.GetFiles("*.exe", searchOption));

            foreach (FileInfo assemblyFile in assembliesList)
            {
                try
                {
                    // LoadFrom loads each candidate into the process even when it holds no
                    // contract. Files that fail to load, or whose types cannot be listed, are
                    // skipped.
                    Assembly assembly = Assembly.LoadFrom(assemblyFile.FullName);
                    foreach (Type type in assembly.GetTypes())
                    {
                        try
                        {
                            // One contract type is enough. The assembly's display name is recorded
                            // once and the scan moves on to the next file.
                            if (type.GetCustomAttributes(typeof(DataContractAttribute), true).Length > 0 && !contractAssemblies.Contains(assembly.FullName))
                            {
                                // Found a data contract attribute, add the user configured assembly to the contractAssemblies list
                                contractAssemblies.Add(assembly.FullName);

                                // Once we add the assembly, break the loop for the current assembly and continue with the next assembly.
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {                            
                }
            }

            return contractAssemblies;
        }

        /// <summary>
        /// Checks if the RED element representing the root node is present in the xml file, raises an exception if the xml file does not contain RED element.
        /// </summary>
        /// <param name="fileName">Name of file.</param>
        /// <param name="reader">XmlReader object.</param>
        public static void VerifyRED(string fileName, XmlReader reader)
        {
            // Only the first element counts, and it must be named exactly RED. On success the
            // reader is left on that element for GetObject<RED>.
            bool verified = false;

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "RED")
                        {
                            verified = true;
                            break;
                        }

                        // Stops at the first element even when it is not RED.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any read error before the first element, such as malformed XML, is reported as
                // not being XML.
                throw new ApplicationException(string.Format("{0} is not in xml format", fileName));
            }

            if (!verified)
            {
                throw new ApplicationException(string.Format("{0} is not in RED format", fileName));
            }
        }

        /// <summary>
        /// Adds a new alias to the global cyclic cache
        /// </summary>
        /// <param name="key">the key to cache.</param>
        /// <param name="value">the value to cache.</param>
        private static void AddGlobalCyclicCache(string key, object value)
        {
            // The first value stored under a key is kept, and later adds are ignored.
            lock (ReferenceCache)
            {
                ReferenceCache.TryAdd(key, value);
            }
        }

        /// <summary>
        /// Check whether the cache contains the key.
        /// </summary>
        /// <param name="key">the key to check.</param>
        /// <returns>true if the key exists in cache.</returns>
        private static bool GlobalCyclicCacheContainsKey(string key)
        {
            bool status = false;

            lock (ReferenceCache)
            {
                status = ReferenceCache.ContainsKey(key);
            }

            return status;
        }

        /// <summary>
        /// To get the value with the specified key
        /// </summary>
        /// <param name="key">the key whose value is to be returned.</param>
        /// <returns>the value associated with the specified key.</returns>
        private static object GetGlobalCyclicCacheItem(string key)
        {
            object item;
            lock (ReferenceCache)
            {
                // Throws KeyNotFoundException for a missing key, so callers test ContainsKey
                // first.
                item = ReferenceCache[key];
            }

            return item;
        }

        /// <summary>
        /// Represents an XML reader that gets it data from a file.
        /// </summary>
        private class FileXmlReaderWrapper : IXmlReaderWrapper
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Reader.FileXmlReaderWrapper"/> class.
            /// </summary>
            /// <param name="fileName">The name of the file.</param>
            public FileXmlReaderWrapper(string fileName)
            {
                this.SourceName = fileName;
            }

            /// <summary>
            /// Gets the name the source (which, for file instances, is the source file) from which this wrapper is getting it's Xml data from.
            /// </summary>
            /// <value>The source of the information in the <see cref="Reader.IXmlReaderWrapper"/>.</value>
            public string SourceName
            {
                get; private set;
            }

            /// <summary>
            /// Gets the XML reader.
            /// </summary>
            /// <returns>An XMLReader to read the contents from.</returns>
            public XmlReader GetXmlReader()
            {
                // Each call opens the file again, so every pass starts from the beginning.
                return XmlReader.Create(SourceName);
            }
        }

        /// <summary>
        /// Represents an XML reader that reads its data from a string holding Xml.
        /// </summary>
        private class StringXmlReaderWrapper : IXmlReaderWrapper
        {
            private readonly string _xml;

            /// <summary>
            /// Initializes a new instance of the <see cref="Reader.StringXmlReaderWrapper"/> class.
            /// </summary>
            /// <param name="xml">The Xml to read in this XML reader wrapper.</param>
            public StringXmlReaderWrapper(string xml)
            {
                _xml = xml;
            }

            /// <summary>
            /// Gets the name the source (which, for string instances, is <code>StringXmlReader</code>)
            /// from which this wrapper is getting it's Xml data from.
            /// </summary>
            /// <value>The source of the information in the <see cref="Reader.IXmlReaderWrapper"/>.</value>
            public string SourceName { get { return "StringXmlReader"; } }

            /// <summary>
            /// Gets the XML reader.
            /// </summary>
            /// <returns>An XMLReader to read the contents from.</returns>
            [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
                Justification = "Not possible. The return type of this method is the IDisposable.")]
            public XmlReader GetXmlReader()
            {
                // Each call builds a new stream from the string, so every pass starts at the
                // beginning. Disposing the reader closes that stream.
                var settings = new XmlReaderSettings {CloseInput = true};
                return XmlReader.Create(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_xml)),settings);
            }
        }

        /// <summary>
        /// Represents an XML reader that gets its contents from a stream.
        /// </summary>
        /// <typeparam name="T">The type of stream.</typeparam>
        private class StreamXmlReaderWrapper<T> : IXmlReaderWrapper where T : Stream, ICloneable
        {
            private readonly T _stream;

            /// <summary>
            /// Initializes a new instance of the <see cref="Reader.StreamXmlReaderWrapper{T}"/> class.
            /// </summary>
            /// <param name="stream">The stream to read, must implement the <see cref="T:System.ICloneable"/> interface.</param>
            public StreamXmlReaderWrapper(T stream)
            {
                _stream = stream;
            }

            /// <summary>
            /// Gets the name the source (which, for stream instances, is <code>StreamXmlReader</code>) 
            /// from which this wrapper is getting it's Xml data from.
            /// </summary>
            /// <value>The source of the information in the <see cref="Reader.IXmlReaderWrapper"/>.</value>
            public string SourceName { get { return "StreamXmlReader"; } }

            /// <summary>
            /// Gets the XML reader.
            /// </summary>
            /// <returns>An XMLReader to read the contents from.</returns>
            public XmlReader GetXmlReader()
            {
                T stream = _stream;
                // Each pass reads its own clone, three per GetRed, and disposing the reader closes
                // that clone.
                return XmlReader.Create((Stream)stream.Clone(), new XmlReaderSettings { CloseInput = true });
            }
        }

        /// <summary>
        /// Defines an interface used by the GetRed method.
        /// </summary>
        private interface IXmlReaderWrapper
        {
            /// <summary>
            /// Gets the name the source of the XML from which this wrapper is getting contents from.
            /// </summary>
            /// <value>The name of the source the XML will be read from.</value>
            string SourceName { get; }

            /// <summary>
            /// Gets the XML reader.
            /// </summary>
            /// <returns>An XMLReader to read the contents from.</returns>
            XmlReader GetXmlReader();
        }
    }
}
