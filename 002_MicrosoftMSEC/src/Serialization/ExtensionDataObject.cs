/*
 * Holds extra values keyed by element name; the serializer writes each entry as a CDATA element.
 */
using System.Collections.Generic;
using Microsoft.MSEC.Serialization;
using System.Xml.Schema;
using System.Diagnostics.CodeAnalysis;



namespace Microsoft.MSEC.Serialization
{
    public class ExtensionDataObject
    {

        public Dictionary<string, object> dictionary = new Dictionary<string, object>();
    }
}
