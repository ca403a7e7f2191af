/*
 * Provides the attributes that mark serializable classes and members, and a reflection-based XML
 * writer that reads them. WriteObject opens an element named by the object's contract or by the
 * caller. It then passes each public property to HandleProperty, which sends DataMember values on
 * to WriteProperty. WriteProperty recurses into WriteObject for nested contract objects, expands
 * generic lists into child elements, and writes other values as element text. Contracts marked
 * IsReference record a type-and-key string in a reference cache. That cache can be shared between
 * serializers and lasts across calls, so a repeated object is written as a short CyclicReference
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

namespace Microsoft.MSEC.Serialization
{
    /// <summary>
    /// Not inherited, and GetCustomAttributes honours that, so each subclass must declare its own
    /// DataContract to be written; the item subclasses do so.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class DataContractAttribute : Attribute
    {
        public DataContractAttribute() { }
        public string Name { get; set; }
        public bool IsReference { get; set; }
        public bool QuickAttackSurfaceAnalysis { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DataMemberAttribute : Attribute
    {
        public DataMemberAttribute() { }
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// Read only for contracts with IsReference, where exactly one member must set it and that
        /// member must be a string.
        /// </summary>
        public bool IsKey { get; set; }
        public bool NoAttackSurfaceAnalysis { get; set; }
    }

    public class DataContractSerializer
    {
        private Type rootObjectType;
        /// <summary>
        /// Only the keys matter; every value stored is null.
        /// </summary>
        private Dictionary<String, Object> ReferenceCache;
        /// <summary>
        /// Passing the same dictionary to several serializers makes all of them treat an
        /// already-written reference object as seen. Passing null gives this instance a private
        /// cache.
        /// </summary>
        public DataContractSerializer(Type type, Dictionary<String, Object> referenceCache)
        {
            rootObjectType = type;
            if (referenceCache == null)
            {
                ReferenceCache = new Dictionary<string, object>();
            }
            else
            {
                ReferenceCache = referenceCache;
            }
        }

        public DataContractSerializer(Type type)
            : this(type, null) { }

        public void WriteObject(XmlWriter writer, object graph)
        {
            WriteObject(writer, graph, null);
        }

        /// <summary>
        /// A non-null name replaces the contract name. WriteProperty uses this to name a nested
        /// object after the property that holds it.
        /// </summary>
        public void WriteObject(XmlWriter writer, object graph, string name)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }
            if (graph == null) { throw new ArgumentNullException("graph"); }

            DataContractAttribute[] dcAttributes = (DataContractAttribute[])graph.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);
            if (dcAttributes.Length == 0)
            {
                throw new ApplicationException("Can only serialize object with DataContract attribute");
            }
            if (name == null) {
                writer.WriteStartElement(dcAttributes[0].Name);
            }
            else {
                writer.WriteStartElement(name);
            }
            // Objects of this kind are identified by type plus key, so each one is written in full
            // only once per cache.
            if (dcAttributes[0].IsReference) // Cyclic References
            {
                PropertyInfo[] pis = graph.GetType().GetProperties();
                Object key = null;
                int keyCount = 0;
                // Scans every public property. It counts those marked IsKey and keeps the last key
                // value read; the string-type check happens after the value is read.
                foreach (PropertyInfo pi in pis)
                {
                    DataMemberAttribute[] dataMemberAttributes = (DataMemberAttribute[])pi.GetCustomAttributes(typeof(DataMemberAttribute), true);
                    if (dataMemberAttributes.Length != 0)
                    {
                        if (dataMemberAttributes[0].IsKey)
                        {
                            key = pi.GetValue(graph, null);
                            keyCount++;
                            if (pi.PropertyType != typeof(string))
                            {
                                throw new ApplicationException("When data member specify IsKey, property type must be string");
                            }
                        }
                    }
                }
                if (keyCount != 1)
                {
                    throw new ApplicationException("When data contract specify IsCyclic, one and only one member attribute must have IsKey property = true");
                }
                if (key == null)
                {
                    throw new ApplicationException("When data contract specify IsCyclic, key can't be null");
                }
                // Formatting a Type gives its full name, so a class N.Foo with key "a" yields
                // "N.Foo_a".
                string fullname = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_{1}", graph.GetType(), key.ToString());

                // Locked because the dictionary may be shared with other serializers.
                lock (ReferenceCache)
                {
                    // On a repeat, only the cache string and the short type name are written, then
                    // the element is closed; none of the properties are written.
                    if (ReferenceCache.ContainsKey(fullname))
                    {
                        writer.WriteStartElement("CyclicReference"); // Start CyclicReference
                        writer.WriteString(fullname);
                        writer.WriteEndElement(); // End of CyclicReference

                        writer.WriteStartElement("type");
                        writer.WriteString(graph.GetType().Name);
                        writer.WriteEndElement(); // End of type
                        writer.WriteEndElement(); // End of the root element.
                        return;
                    }
                    // Registered before the properties are written, so an object that refers back
                    // to itself is written as a CyclicReference rather than being expanded again.
                    ReferenceCache.Add(fullname, null);
                }
            }

            // GetProperties includes inherited public properties, so every Item subclass also
            // writes type, logTime and any suppression reasons. Apart from GUID, members appear in
            // whatever order reflection returns them.
            PropertyInfo[] properties = graph.GetType().GetProperties();
            //Handle GUID attribute first
            // Work around ZenLib limitation that requires type attribute must be specified as the first member in the class
            // Write "GUID before other properties". Reader will find GUID and read it first.
            foreach (PropertyInfo pi in properties) {
                if (pi.Name == "GUID") {
                    HandleProperty(writer, graph, pi);
                    break;
                }
            }
            foreach (PropertyInfo pi in properties) {
                // Skip GUID which is handled above.
                if (pi.Name == "GUID") {
                    continue;
                }
                HandleProperty(writer, graph, pi);
            }
            writer.WriteEndElement(); // End of the root element.
        }

        private void HandleProperty(XmlWriter writer, object graph, PropertyInfo pi)
        {
            // Properties without DataMember produce nothing, except the extension-data property
            // handled below.
            DataMemberAttribute[] dataMemberAttributes = (DataMemberAttribute[])pi.GetCustomAttributes(typeof(DataMemberAttribute), true);
            if (dataMemberAttributes.Length > 0)
            {
                object propVal = pi.GetGetMethod().Invoke(graph, null);
                // A required member that is null throws. An optional null is passed on, and
                // WriteProperty writes nothing for it.
                if (dataMemberAttributes[0].IsRequired && propVal == null)
                {
                    throw new ApplicationException("Required field " + pi.Name + " is not set");
                }
                WriteProperty(writer, propVal, dataMemberAttributes[0].Name);
            }
            else
            {
                // Recognised by the property type's simple name, not by an attribute.
                if (pi.PropertyType.Name == "ExtensionDataObject")
                {
                    ExtensionDataObject extensionData = (ExtensionDataObject)pi.GetGetMethod().Invoke(graph, null);
                    if (extensionData != null)
                    {
                        // Each entry becomes an element named by its key, with the value's
                        // ToString text written as CDATA.
                        foreach (KeyValuePair<string, object> entry in extensionData.dictionary)
                        {
                            writer.WriteStartElement(entry.Key);
                            writer.WriteCData(entry.Value.ToString());
                            writer.WriteEndElement();
                        }
                    }
                }
            }
        }

        private void WriteProperty(XmlWriter writer, object obj, string Name)
        {
            // Null produces no element at all; this is how optional members and null list entries
            // disappear from the output.
            if (obj == null) { return; }
            DataContractAttribute[] dcAttributes = (DataContractAttribute[])obj.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);
            // A value whose class carries DataContract is written as a nested element named after
            // the property.
            if (dcAttributes.Length != 0)
            {
                WriteObject(writer, obj, Name);
            }
            else
            {
                // Skip type information as well that we're getting off the generic type parameter.
                if (obj.GetType().FullName.StartsWith("System.Collections.Generic.List`1"))
                {
                    string itemName = null;
                    // This is quite whack, but we don't really want to define ListOfMyTypes with an attribute saying it should really
                    // be serialized as a "MyTypes" in a readable form, so we discover the type name this way instead.
                    Type[] typeParameters = obj.GetType().GetGenericArguments();
                    // Every entry is named after T's contract name, so List<Item> and List<Check>
                    // give item elements and List<Target> gives target elements. If T has no
                    // contract, itemName stays null and each entry falls back to its runtime type
                    // name, so a List<string> produces String elements.
                    if (typeParameters.Length == 1)
                    {
                        DataContractAttribute[] itemAttributes = (DataContractAttribute[])typeParameters[0].GetCustomAttributes(typeof(DataContractAttribute), true);
                        if (itemAttributes.Length == 1)
                        {
                            itemName = itemAttributes[0].Name;
                        }
                    }
                    writer.WriteStartElement(Name);
                    foreach (Object item in (System.Collections.IList)obj)
                    {
                        WriteProperty(writer, item, itemName);
                    }
                    writer.WriteEndElement();
                }
                else
                {
                    try
                    {
                        // The fallback name used for list entries whose element type has no
                        // contract.
                        if (Name == null)
                        {
                            Name = obj.GetType().Name;
                        }
                        writer.WriteStartElement(Name);
                        if (obj.GetType().IsEnum)
                        {
                            // Enums are written by member name; a combined or undefined value as
                            // Enum.Parse reads it back.
                            writer.WriteValue(obj.ToString());
                        }
                        else if (obj.GetType().IsValueType && obj.GetType().FullName == "System.Guid")
                        {
                            // Written in the Guid's default hyphenated ToString form.
                            writer.WriteString(obj.ToString());
                        }
                        else if (obj is XmlQualifiedName && ((XmlQualifiedName)obj).Namespace.Length != 0)
                        {
                            // A qualified name is written with a prefix for its namespace declared on
                            // its own element, because WriteValue needs one in scope.
                            writer.WriteAttributeString("xmlns", "q", null, ((XmlQualifiedName)obj).Namespace);
                            writer.WriteValue(obj);
                        }
                        else
                        {
                            // XmlWriter.WriteValue converts primitive values such as strings,
                            // numbers, booleans and DateTime to text. A type it cannot convert
                            // throws, and that exception is wrapped below.
                            writer.WriteValue(obj);
                        }
                        writer.WriteEndElement();
                    }
                    catch (Exception e)
                    {
                        // Any failure in this branch, including one raised by the writer calls,
                        // surfaces as ApplicationException with the original exception as its
                        // inner exception.
                        throw new ApplicationException("Not an supported data type", e);
                    }
                }
            }
        }
    }
}
