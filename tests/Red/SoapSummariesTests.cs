/*
 * Checks that SoapScum operation summaries keep qualified names through a write and read. Two
 * operations share the local name op under different namespaces and a third has none; the names,
 * their order and their iteration counts must come back unchanged.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.MSEC.DataContract;
using Microsoft.MSEC.ZenLib;
using Xunit;

namespace Security.Tests.Red
{
    public class SoapSummariesTests
    {
        [Fact]
        public void OperationsSharingALocalNameKeepTheirNamespaces()
        {
            SoapScumSummaries summaries = new SoapScumSummaries();
            summaries.Operations = new List<SoapScumSummaries.OperationSummary>
            {
                new SoapScumSummaries.OperationSummary { Name = new XmlQualifiedName("op", "urn:svc"), Iterations = 5 },
                new SoapScumSummaries.OperationSummary { Name = new XmlQualifiedName("op", "urn:other"), Iterations = 6 },
                new SoapScumSummaries.OperationSummary { Name = new XmlQualifiedName("plain"), Iterations = 7 }
            };
            string path = System.IO.Path.Combine(TestFiles.NewDirectory(), "soap.xml");
            // This overload takes a whole file path instead of a name and directory.
            LogHelper.Create(path);
            LogHelper.Serialize(new SoapScumRunSettings { ToolVersion = "1", FCLVersion = "4", WsdlFile = "svc.wsdl" });
            // The items section is opened and closed empty, since the summaries follow it.
            LogHelper.OpenItems();
            LogHelper.CloseItems();
            LogHelper.Serialize(summaries);
            LogHelper.Close();

            List<SoapScumSummaries.OperationSummary> operations = Assert.IsType<SoapScumSummaries>(Reader.GetRed(path).Summaries).Operations;

            Assert.Equal(new[] { new XmlQualifiedName("op", "urn:svc"), new XmlQualifiedName("op", "urn:other"), new XmlQualifiedName("plain") },
                operations.ConvertAll(operation => operation.Name));
            Assert.Equal(new uint[] { 5, 6, 7 }, operations.ConvertAll(operation => operation.Iterations));
        }
    }
}
