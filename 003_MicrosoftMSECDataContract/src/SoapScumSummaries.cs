using System.Collections.Generic;
using System.Xml;

namespace Microsoft.MSEC.DataContract
{
   /// <summary>
   /// Summary of a SOAP fuzzing run, holding one entry per fuzzed operation.
   /// </summary>
   [Microsoft.MSEC.Serialization.DataContract(Name = "summaries")]
   public class SoapScumSummaries : FuzzingSummaries
   {
      /// <summary>
      /// Construct the object
      /// </summary>
      public SoapScumSummaries()
         : base()
      {
      }

      /// <summary>
      /// The contained list of operations
      /// </summary>
      [Microsoft.MSEC.Serialization.DataMember(Name = "operations", IsRequired=true)]
      public List<OperationSummary> Operations
      {
         get { return operations; }
         set { operations = value; }
      }
      /// <summary>
      /// Nothing here initializes this field, so Operations stays null until it is set or
      /// deserialized.
      /// </summary>
      private List<OperationSummary> operations;

      /// <summary>
      /// Describes the summary results for fuzzing of a SOAP Operation
      /// </summary>
      [Microsoft.MSEC.Serialization.DataContract(Name = "operation")]
      public class OperationSummary : Microsoft.MSEC.Serialization.IExtensibleDataObject
      {
         /// <summary>
         /// Backer object for extended data
         /// </summary>
         private Microsoft.MSEC.Serialization.ExtensionDataObject extensionDataObjectValue;

         /// <summary>
         /// Gets or sets the extended data stored in this object
         /// </summary>
         public Microsoft.MSEC.Serialization.ExtensionDataObject ExtensionData
         {
            // This stores members the contract does not declare, so data from a newer schema
            // survives being read and written back.
            get
            {
               return extensionDataObjectValue;
            }
            set
            {
               extensionDataObjectValue = value;
            }
         }

         /// <summary>
         /// Gets or sets the number of fuzz iterations executed on the operation
         /// </summary>
         [Microsoft.MSEC.Serialization.DataMember(Name = "iterations", IsRequired = true)]
         public uint Iterations
         {
            get { return iterations; }
            set { iterations = value; }
         }
         /// <summary>
         /// Being unsigned, the count cannot go negative. It tops out at 4294967295 and wraps
         /// around if incremented past that.
         /// </summary>
         private uint iterations;

         /// <summary>
         /// Gets or sets the qualified name of the operation
         /// </summary>
         [Microsoft.MSEC.Serialization.DataMember(Name = "name", IsRequired = true)]
         public XmlQualifiedName Name
         {
            get { return name; }
            set { name = value; }
         }
         /// <summary>
         /// This holds both a namespace and a local name, so operations sharing a local name in
         /// different namespaces stay distinct.
         /// </summary>
         private XmlQualifiedName name;
      }
   }
   /// <summary>
   /// Specifies whether a breakpoint is entered by a user or by a known high security
   /// barrier.
   /// </summary>
   public enum BreakpointCategory
   {
      /// <summary>
      /// Code location entered by a user.
      /// </summary>
      User,
      /// <summary>
      /// Code location known to be a high security barrier.
      /// </summary>
      Perimeter
   }

}
