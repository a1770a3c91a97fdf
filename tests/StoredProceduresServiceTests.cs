/*
 * Reads the running host's published metadata and checks that every stored procedure appears as an
 * operation with typed request and response elements. Metadata fetches the WSDL and follows its
 * imports. Parameters picks one element from the schemas in the urn:oblaria:wcf2sql namespace and
 * maps its child element names to their declared types. A second test inserts catalogue rows for
 * an extra procedure, exports a WSDL locally with the wcf4sql behaviour to see how it types that
 * procedure, and deletes the rows again. The last test calls Nop over a plain basic HTTP channel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    // The stored-procedures service in the running host, its WSDL written by wcf4sql.
    public class StoredProceduresServiceTests
    {
        const string Address = "http://localhost:8080/StoredProcedures";
        static readonly XNamespace Wsdl = "http://schemas.xmlsoap.org/wsdl/";
        static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";

        // The WSDL and every document it imports, as the metadata reader sees them.
        static List<XDocument> Metadata()
        {
            List<XDocument> documents = new List<XDocument>();
            // The crawl starts at the WSDL address and proceeds breadth first through a queue of
            // pending locations.
            Queue<string> pending = new Queue<string>(new[] { Address + "?wsdl" });
            HashSet<string> seen = new HashSet<string>();
            using (WebClient web = new WebClient())
            {
                while (pending.Count > 0)
                {
                    string location = pending.Dequeue();
                    // Add returns false for a location already fetched, so documents that import
                    // each other are read only once each.
                    if (!seen.Add(location))
                    {
                        continue;
                    }
                    string text = web.DownloadString(location);
                    documents.Add(XDocument.Parse(text));
                    // The pattern matches both location and schemaLocation attributes whose value
                    // is an http address with a ?wsdl= or ?xsd= query; the bare ?wsdl address has
                    // no equals sign, so it is never queued again.
                    foreach (Match import in Regex.Matches(text, "(?:schemaL|l)ocation=\"(http[^\"]*\\?(?:wsdl|xsd)=[^\"]+)\""))
                    {
                        pending.Enqueue(import.Groups[1].Value);
                    }
                }
            }
            return documents;
        }

        static Dictionary<string, string> Parameters(List<XDocument> metadata, string procedure)
        {
            // Single throws when the element is missing or appears more than once, so each call
            // also asserts that exactly one such element exists.
            XElement element = metadata.SelectMany(d => d.Descendants(Xsd + "schema"))
                .Where(s => (string)s.Attribute("targetNamespace") == "urn:oblaria:wcf2sql")
                .SelectMany(s => s.Elements(Xsd + "element")).Single(e => (string)e.Attribute("name") == procedure);
            // A child without a type attribute maps to null, and two children with the same name
            // make ToDictionary throw.
            return element.Descendants(Xsd + "element").ToDictionary(e => (string)e.Attribute("name"), e => (string)e.Attribute("type"));
        }

        [Fact]
        public void WsdlListsEveryStoredProcedureWithTypedParameters()
        {
            List<XDocument> metadata = Metadata();
            List<string> operations = metadata.SelectMany(d => d.Descendants(Wsdl + "portType")).SelectMany(p => p.Elements(Wsdl + "operation"))
                .Select(o => (string)o.Attribute("name")).ToList();
            foreach (string procedure in new[] { "CreateMessage", "GetAllRoutes", "GetGroupsForMessage", "GetRouteForMessage", "Nop", "TraeParam",
                "sp_alterdiagram", "sp_creatediagram", "sp_dropdiagram", "sp_helpdiagramdefinition", "sp_helpdiagrams", "sp_renamediagram", "sp_upgraddiagrams" })
            {
                Assert.Contains(procedure, operations);
                // The result is unused; the call only asserts that the response element exists
                // exactly once.
                Parameters(metadata, procedure + "Response");
            }

            // Each procedure's elements stand in its own operation: a new one at each new object id.
            Assert.Equal(new Dictionary<string, string> { { "diagramname", "xs:string" }, { "owner_id", "xs:int" }, { "version", "xs:int" }, { "definition", "xs:base64Binary" } },
                Parameters(metadata, "sp_creatediagram"));
            Dictionary<string, string> message = Parameters(metadata, "CreateMessage");
            // Eleven entries, one for each argument the client passes to CreateMessage.
            Assert.Equal(11, message.Count);
            Assert.Equal("xs:dateTime", message["Date"]);
            // ServiceExecutionTime is declared with no type attribute at all.
            Assert.Null(message["ServiceExecutionTime"]);
            Assert.Empty(Parameters(metadata, "GetAllRoutes"));

            XElement port = metadata.SelectMany(d => d.Descendants(Wsdl + "port")).Single(p => (string)p.Attribute("name") == "sqlserver_IStoredProcedures");
            Assert.Equal("tns:sqlserver_IStoredProcedures", (string)port.Attribute("binding"));
            XElement binding = metadata.SelectMany(d => d.Descendants(Wsdl + "binding")).Single(b => (string)b.Attribute("name") == "sqlserver_IStoredProcedures");
            // Distinct and sorting let the binding's operations match the port type's operations
            // as sets of names.
            Assert.Equal(operations.Distinct().OrderBy(o => o), binding.Elements(Wsdl + "operation").Select(o => (string)o.Attribute("name")).OrderBy(o => o));
        }

        // The host's WSDL is made once, so a procedure added for this case is exported here, as the host does.
        [Fact]
        public void XmlParameterIsTypedAndOutputParameterIsInTheResponse()
        {
            // Scalar runs the whole batch, registering procedure StoreDocument under object id 900
            // with two parameters; the schema names checked below drop the leading @.
            StoredProceduresClientTests.Scalar("INSERT INTO sys.all_objects VALUES (900, @name, 'P', 0, '2026-01-01'); " +
                "INSERT INTO sys.all_parameters VALUES (900, '@Document', 1, 241, -1, 0), (900, '@DocumentId', 2, 56, 4, 1);", "StoreDocument");
            // The finally block removes the rows even when an assertion fails, so the next run can
            // insert id 900 again.
            try
            {
                // The contract is exported here with the wcf4sql behaviour added, not read from
                // the host.
                ContractDescription contract = ContractDescription.GetContract(typeof(Oblaria.IStoredProcedures));
                contract.Behaviors.Add(new Oblaria.wcf4sql());
                WsdlExporter exporter = new WsdlExporter();
                exporter.ExportEndpoint(new ServiceEndpoint(contract, new BasicHttpBinding(), new EndpointAddress(Address)));
                List<XDocument> schemas = new List<XDocument>();
                // Only schemas in the procedures' namespace are written out and parsed again, so
                // Parameters can search them as XML documents.
                foreach (System.Xml.Schema.XmlSchema schema in exporter.GeneratedXmlSchemas.Schemas("urn:oblaria:wcf2sql"))
                {
                    StringWriter text = new StringWriter();
                    schema.Write(text);
                    schemas.Add(XDocument.Parse(text.ToString()));
                }
                // Document appears only in the request element, and DocumentId only in the
                // response element.
                Assert.Equal(new Dictionary<string, string> { { "Document", "xs:anyType" } }, Parameters(schemas, "StoreDocument"));
                Assert.Equal(new Dictionary<string, string> { { "DocumentId", "xs:int" } }, Parameters(schemas, "StoreDocumentResponse"));
            }
            finally
            {
                StoredProceduresClientTests.Scalar("DELETE FROM sys.all_parameters WHERE object_id = 900; DELETE FROM sys.all_objects WHERE name = @name;", "StoreDocument");
            }
        }

        [Fact]
        public void NopAnswersOverBasicHttp()
        {
            // The same address answers over a plain basic HTTP binding, and Nop must return
            // without a fault.
            ChannelFactory<Oblaria.IStoredProcedures> factory = new ChannelFactory<Oblaria.IStoredProcedures>(new BasicHttpBinding(), Address);
            factory.CreateChannel().Nop("x");
            factory.Close();
        }
    }
}
