/*
 * Builds the service metadata for the stored-procedure contract from the database catalogue.
 * ExportContract reads every user procedure parameter, ordered by procedure. For each new
 * procedure it adds a port-type operation, input and output messages and matching schema elements,
 * and each parameter row becomes an element in the input element's sequence, or in the output
 * element's for an output parameter. ExportEndpoint adds a port, a SOAP binding and a binding
 * operation for each port-type operation to the first generated WSDL document. Of the
 * contract-behavior methods, only ApplyDispatchBehavior does anything: it stores the description.
 */
using System;
using System.ComponentModel;
using System.Linq;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Web;

using System.Data.SqlClient;
using System.Data;

namespace Microsoft.ServiceModel.Samples
{
    // Declare class that implements the contract behavior IContractBehavior and IWsdlExportExtension
    public class WsdlDocumentationAttribute : Attribute, IContractBehavior, IWsdlExportExtension
    {
        /// <summary>
        /// Target namespace of the generated schema and of the message names. Every Action value
        /// and SOAP action also begins with this string.
        /// </summary>
        const string serviceNamespace = "urn:oblaria:wcf2sql";
        /// <summary>
        /// Namespace of the Action attribute set on each input and output message.
        /// </summary>
        const string addressing = "http://www.w3.org/2006/05/addressing/wsdl";
        const string xsd = "http://www.w3.org/2001/XMLSchema";
        ContractDescription contractDescription;

        /// <summary>
        /// Serves only to create the Action attributes. Each call makes a fresh attribute owned by
        /// this document, not by the WSDL.
        /// </summary>
        XmlDocument owner = new XmlDocument();

        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
        {
            System.Diagnostics.Debug.WriteLine("Inside ExportContract");

            XmlSchema schema = new XmlSchema();
            // Qualified form puts the local parameter elements in the target namespace as well,
            // not only the top-level ones.
            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.TargetNamespace = serviceNamespace;

            SqlConnection connection;

            connection = new SqlConnection("Data source=alromex-vista\\sqlexpress;database=guidanceStore;integrated security=sspi");

            try
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                try
                {
                    // One row per parameter of each user-created procedure (type 'P', not shipped
                    // with the server), ordered by object id and then parameter position. Because
                    // all_parameters.* follows name and modify_date, column 0 is the procedure
                    // name, column 2 its object id and column 3 the parameter name. A procedure
                    // with no parameters produces no rows and therefore no operation.
                    command.CommandText = "select sys.all_objects.name, sys.all_objects.modify_date, sys.all_parameters.* \r\n                      from sys.all_objects, sys.all_parameters\r\n                      where \r\n\t                  type = 'P'\r\n\t                  AND sys.all_parameters.object_id = sys.all_objects.object_id\r\n\t                  AND is_ms_shipped = 0\r\n                      ORDER BY sys.all_objects.object_id, parameter_id";

                    command.CommandType = CommandType.Text;
                    SqlDataReader reader = command.ExecuteReader();

                    try
                    {
                        // These hold the current procedure's operation and sequences. The query's
                        // ordering keeps all rows of one procedure together, so a change of object
                        // id means the next procedure has started.
                        Operation operation = null;
                        XmlSchemaSequence parameterType = null;
                        XmlSchemaSequence parameterTypeOut = null;

                        bool first = true;
                        int procedureId = 0;
                        string procedureName = string.Empty;
                        while (reader.Read())
                        {

                            // The first row always opens a procedure, and later rows open one only
                            // when the object id changes. Rows with ids 10, 10, 12 give two
                            // operations, the first with two input elements and the second with
                            // one.
                            if (first)
                            {
                                first = false;
                                procedureId = reader.GetInt32(2);
                                procedureName = reader.GetString(0);
                                // The name is used in element and message names, so characters not
                                // allowed in an XML name are escaped first.
                                procedureName = XmlConvert.EncodeLocalName(procedureName);
                                operation = CreatePortTypeOperation(context, schema, procedureName);
                                parameterType = CreateInputParameter(context, schema, procedureName, operation);
                                parameterTypeOut = CreateOutputParameter(context, schema, procedureName, operation);
                                context.WsdlPortType.Operations.Add(operation);
                            }
                            else
                            {
                                if (procedureId != reader.GetInt32(2))
                                {
                                    procedureId = reader.GetInt32(2);
                                    procedureName = reader.GetString(0);
                                    procedureName = XmlConvert.EncodeLocalName(procedureName);
                                    operation = CreatePortTypeOperation(context, schema, procedureName);
                                    parameterType = CreateInputParameter(context, schema, procedureName, operation);
                                    parameterTypeOut = CreateOutputParameter(context, schema, procedureName, operation);
                                    context.WsdlPortType.Operations.Add(operation);
                                }
                            }

                            XmlSchemaElement xmlParameter = new XmlSchemaElement();
                            xmlParameter.MinOccurs = 1;
                            xmlParameter.MaxOccurs = 1;
                            // Catalogue parameter names start with '@', which is dropped, so
                            // @CustomerId becomes CustomerId.
                            xmlParameter.Name = reader.GetString(3).Substring(1);

                            // The type id is read by column name and mapped to an XSD type. The
                            // string, binary and "anyType" cases may be nil and the rest may not; an
                            // id not listed leaves the element with no type.
                            byte sqlType = reader.GetByte(reader.GetOrdinal("system_type_id"));
                            switch (sqlType)
                            {
                                case 0x3d:
                                case 0x3a:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("dateTime", xsd);
                                    xmlParameter.IsNillable = false;
                                    break;
                                case 0x38:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("int", xsd);
                                    xmlParameter.IsNillable = false;
                                    break;
                                case 0x7f:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("long", xsd);
                                    xmlParameter.IsNillable = false;
                                    break;
                                case 0x30:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("unsignedByte", xsd);
                                    xmlParameter.IsNillable = false;
                                    break;
                                case 0x68:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("boolean", xsd);
                                    xmlParameter.IsNillable = false;
                                    break;
                                case 0x34:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("short", xsd);
                                    xmlParameter.IsNillable = false;
                                    break;
                                case 0xf1:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("anyType", xsd);
                                    xmlParameter.IsNillable = true;
                                    break;
                                case 0x23:
                                case 0x24:
                                case 0x63:
                                case 0xe7:
                                case 0xef:
                                case 0xaf:
                                case 0xa7:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("string", xsd);
                                    xmlParameter.IsNillable = true;
                                    break;
                                case 0xad:
                                case 0xa5:
                                    xmlParameter.SchemaTypeName = new XmlQualifiedName("base64Binary", xsd);
                                    xmlParameter.IsNillable = true;
                                    break;
                            }
                            // An output parameter goes into the Response element's sequence, the
                            // others into the input sequence.
                            (reader.GetBoolean(reader.GetOrdinal("is_output")) ? parameterTypeOut : parameterType).Items.Add(xmlParameter);
                        }
                    }
                    finally
                    {
                        // The reader, command and connection are disposed innermost first in
                        // nested finally blocks, so a failure at any step still closes what was
                        // opened.
                        if (reader != null) ((IDisposable)reader).Dispose();
                    }
                }
                finally
                {
                    if (command != null) ((IDisposable)command).Dispose();
                }
            }
            finally
            {
                if (connection != null) ((IDisposable)connection).Dispose();
            }

            // The schema is added only after the connection is closed. If reading throws, the
            // exception leaves before this point and no schema is added.
            exporter.GeneratedXmlSchemas.Add(schema);

        }

        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
            System.Diagnostics.Debug.WriteLine("ExportEndpoint called.");

            // Takes the service description for the default namespace from the first generated
            // WSDL document; the port goes into that description's first service.
            System.Web.Services.Description.ServiceDescription wsdl = exporter.GeneratedWsdlDocuments[0].ServiceDescriptions["http://tempuri.org/"];

            Port port = new Port();
            port.Name = "sqlserver_IStoredProcedures";
            // The port names the binding built below by the same local name, so the two names must
            // stay in step.
            port.Binding = new XmlQualifiedName("sqlserver_IStoredProcedures", "http://tempuri.org/");

            SoapAddressBinding addressBinding = new SoapAddressBinding();
            addressBinding.Location = Uri.EscapeUriString("sqlserver://alromex-vista:sqlexpress/northwind?integrated security=sspi");
            port.Extensions.Add(addressBinding);
            wsdl.Services[0].Ports.Add(port);

            Binding binding = new Binding();
            binding.Name = "sqlserver_IStoredProcedures";
            // The binding's type points at the IStoredProcedures port type in the service
            // namespace.
            binding.Type = new XmlQualifiedName("IStoredProcedures", serviceNamespace);
            SoapBinding soapBinding = new SoapBinding();
            soapBinding.Transport = "http://schemas.xmlsoap.org/soap/sqlserver";
            binding.Extensions.Add(soapBinding);
            wsdl.Bindings.Add(binding);

            // Adds a binding operation for each operation name of the contract's port type, whose
            // SOAP action is the service prefix followed by that name.
            foreach (Operation operation in exporter.GeneratedWsdlDocuments.GetPortType(binding.Type).Operations)
            {
                if (!binding.Operations.Cast<OperationBinding>().Any(bound => bound.Name == operation.Name))
                {
                    CreateBindingOperation(binding, operation.Name);
                }
            }

        }

        /// <summary>
        /// Makes only the named operation. The caller attaches its messages and adds it to the port
        /// type.
        /// </summary>
        Operation CreatePortTypeOperation(WsdlContractConversionContext context, XmlSchema schema, string operationName)
        {
            Operation operation = new Operation();
            operation.Name = operationName;

            return operation;
        }

        /// <summary>
        /// Builds the output side of an operation: a reference to message
        /// IStoredProcedures_&lt;name&gt;_OutputParameters with Action
        /// &lt;prefix&gt;/IStoredProcedures/&lt;name&gt;Response, that WSDL message with one part
        /// pointing at element &lt;name&gt;Response, and the element itself. The element wraps an
        /// empty sequence, which is returned so the caller can fill it. For GetItems the element is
        /// GetItemsResponse.
        /// </summary>
        XmlSchemaSequence CreateOutputParameter(WsdlContractConversionContext context, XmlSchema schema, string operationName, Operation op)
        {
            OperationMessage message = new OperationOutput();
            message.Message = new XmlQualifiedName("IStoredProcedures_" + operationName + "_OutputParameters", serviceNamespace);
            // The Action attribute is stored as an extensible attribute in the addressing
            // namespace, and its value is set right after creation.
            message.ExtensibleAttributes = new XmlAttribute[] { owner.CreateAttribute("Action", addressing) };
            message.ExtensibleAttributes[0].Value = serviceNamespace + "/IStoredProcedures/" + operationName + "Response";
            op.Messages.Add(message);

            System.Web.Services.Description.Message wsdlMessage = new System.Web.Services.Description.Message();
            wsdlMessage.Name = "IStoredProcedures_" + operationName + "_OutputParameters";
            MessagePart part = new MessagePart();
            part.Name = "parameters";
            part.Element = new XmlQualifiedName(operationName + "Response", serviceNamespace);
            wsdlMessage.Parts.Add(part);
            context.WsdlPortType.ServiceDescription.Messages.Add(wsdlMessage);

            XmlSchemaElement schemaElement = new XmlSchemaElement();
            schemaElement.Name = operationName + "Response";

            XmlSchemaComplexType schemaComplex = new XmlSchemaComplexType();
            schemaElement.SchemaType = schemaComplex;

            schemaComplex.Particle = new XmlSchemaSequence();

            schema.Items.Add(schemaElement);

            return schemaComplex.Particle as XmlSchemaSequence;
        }

        /// <summary>
        /// Input counterpart of CreateOutputParameter. The message name uses _InputParameters, and
        /// the Action and element name have no Response suffix, so for GetItems the element is
        /// GetItems. The returned sequence is the one that receives the parameter elements.
        /// </summary>
        XmlSchemaSequence CreateInputParameter(WsdlContractConversionContext context, XmlSchema schema, string operationName, Operation op)
        {
            OperationMessage message = new OperationInput();
            message.Message = new XmlQualifiedName("IStoredProcedures_" + operationName + "_InputParameters", serviceNamespace);
            message.ExtensibleAttributes = new XmlAttribute[] { owner.CreateAttribute("Action", addressing) };
            message.ExtensibleAttributes[0].Value = serviceNamespace + "/IStoredProcedures/" + operationName;
            op.Messages.Add(message);

            System.Web.Services.Description.Message wsdlMessage = new System.Web.Services.Description.Message();
            wsdlMessage.Name = "IStoredProcedures_" + operationName + "_InputParameters";
            MessagePart part = new MessagePart();
            part.Name = "parameters";
            part.Element = new XmlQualifiedName(operationName, serviceNamespace);
            wsdlMessage.Parts.Add(part);
            context.WsdlPortType.ServiceDescription.Messages.Add(wsdlMessage);

            XmlSchemaElement schemaElement = new XmlSchemaElement();
            schemaElement.Name = operationName;

            XmlSchemaComplexType schemaComplex = new XmlSchemaComplexType();
            schemaElement.SchemaType = schemaComplex;

            schemaComplex.Particle = new XmlSchemaSequence();

            // Each procedure adds one top-level element to the shared schema, alongside its
            // Response element.
            schema.Items.Add(schemaElement);

            return schemaComplex.Particle as XmlSchemaSequence;
        }

        /// <summary>
        /// Builds a document/literal binding operation whose SOAP action is the service prefix,
        /// then /IStoredProcedures/, then the name. One SoapBodyBinding instance is attached to
        /// both the input and the output.
        /// </summary>
        void CreateBindingOperation(Binding binding, string operationName)
        {
            OperationBinding operation = new OperationBinding();
            operation.Name = operationName;
            SoapOperationBinding soapOperation = new SoapOperationBinding();
            soapOperation.SoapAction = serviceNamespace + "/IStoredProcedures/" + operationName;
            soapOperation.Style = SoapBindingStyle.Document;
            operation.Extensions.Add(soapOperation);

            SoapBodyBinding body = new SoapBodyBinding();
            body.Use = SoapBindingUse.Literal;
            operation.Input = new System.Web.Services.Description.InputBinding();
            operation.Input.Extensions.Add(body);

            operation.Output = new System.Web.Services.Description.OutputBinding();
            operation.Output.Extensions.Add(body);

            binding.Operations.Add(operation);

        }

        public void AddBindingParameters(ContractDescription description, ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection parameters)
        {

        }

        public void ApplyClientBehavior(ContractDescription description, ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime proxy)
        {

        }

        public void ApplyDispatchBehavior(ContractDescription description, ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.DispatchRuntime dispatch)
        {

            // Keeps the description handed in on the service side. This is the only
            // contract-behavior method with an effect.
            contractDescription = description;
            System.Diagnostics.Debug.WriteLine(string.Format("Kept the {0} contract description.", description.Name));
        }

        public void Validate(ContractDescription description, ServiceEndpoint endpoint)
        {

        }

    }
}
