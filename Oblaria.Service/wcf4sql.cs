/*
 * Publishes the user stored procedures of a SQL Server database as WSDL operations when a WCF
 * service's metadata is exported. Applied as an attribute to a contract, the class reads the
 * database catalog during contract export. It builds one port-type operation per procedure, with
 * input and output messages, and collects the procedure parameters into a schema of its own
 * namespace. That schema replaces any same-named elements the exporter had already produced.
 * During endpoint export it then adds a SOAP binding and port over that port type, giving each
 * operation a document/literal binding operation. The endpoint step therefore depends on the
 * operations the contract step placed on the port type.
 */
namespace Oblaria
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Web;
    using System.Web.Services;
    using System.Data;
    using System.Data.Sql;
    using System.Data.SqlClient;
    using System.ServiceModel.Description;
    using System.Text;
    using System.Xml.Schema;
    using System.Xml;
    using System.Web.Services.Description;
    using System.ServiceModel;
    using System.Diagnostics;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Channels;
    using Binding = System.Web.Services.Description.Binding;
    using Message = System.Web.Services.Description.Message;
    using ServiceDescription = System.Web.Services.Description.ServiceDescription;

    /// <summary>
    /// Combines a contract behavior and a WSDL export extension in one attribute; of the
    /// IContractBehavior members only ApplyDispatchBehavior does anything, and it only records the
    /// contract description.
    /// </summary>
    public class wcf4sql : System.Attribute, IContractBehavior, IWsdlExportExtension
    {
        /// <summary>
        /// Target namespace of the generated schema and of every message name, and the prefix of
        /// every SOAP action and Action attribute value built below.
        /// </summary>
        private const string WCF2SQLNamespace = "urn:oblaria:wcf2sql";
        /// <summary>
        /// WS-Addressing WSDL namespace in which the Action attribute of each input and output
        /// message is created.
        /// </summary>
        private const string AddressingNamespace = "http://www.w3.org/2006/05/addressing/wsdl";
        private const string XSDNamespace = "http://www.w3.org/2001/XMLSchema";
        private ContractDescription contractDescription;
        /// <summary>
        /// Used only as the factory for XmlAttribute nodes, since an attribute has to be created by
        /// some XmlDocument; nothing is ever added to this document.
        /// </summary>
        XmlDocument owner = new XmlDocument();
        public wcf4sql()
        {
        }

        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
        {
            if (Debugger.IsAttached)
            {
                // Pauses contract export in an attached debugger; without one, execution continues
                // at once.
                Debugger.Break();
            }
            // Collects one wrapper element per procedure request and one per response; it is
            // handed to the exporter only after all rows are read and same-named elements
            // elsewhere are removed.
            XmlSchema contractSchema = new XmlSchema();
            contractSchema.ElementFormDefault = XmlSchemaForm.Qualified;
            contractSchema.TargetNamespace = WCF2SQLNamespace;

            // Connects to the local default instance, database Dispach, with Windows
            // authentication; if opening or querying fails, the exception leaves ExportContract
            // before any schema is added.
            SqlConnection connection = new SqlConnection("Data source=.;database=Dispach;integrated security=sspi");
            using (connection)
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    // Yields one row per parameter, plus a single row with null parameter columns
                    // for a procedure that has none. Column 2 is the parameter's object_id, used
                    // both as the null test and as the procedure key, and column 3 is the
                    // parameter name. Ordering by name, then id, keeps each procedure's rows
                    // together and its parameters in declaration order, which the grouping below
                    // depends on.
                    command.CommandText = @"select sys.all_objects.name, sys.all_objects.modify_date, sys.all_parameters.* 
                    from sys.all_objects FULL OUTER JOIN sys.all_parameters ON (sys.all_parameters.object_id = sys.all_objects.object_id)
                    where 
	                    sys.all_objects.type = 'P' AND
	                    is_ms_shipped = 0
                    ORDER BY sys.all_objects.name, sys.all_objects.object_id, parameter_id";

                    command.CommandType = CommandType.Text;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // State carried across rows: the current operation, its request and
                        // response sequences, and the id of the procedure they belong to.
                        Operation op = null;
                        XmlSchemaSequence inputParameters = null;
                        XmlSchemaSequence outputParameters = null;
                        bool first = true;
                        int procedureId = 0;
                        string procedureName = string.Empty;

                        while (reader.Read())
                        {
                            // The first row always starts a procedure; if that procedure has no
                            // parameters, its null object_id leaves procedureId at 0.
                            if (first)
                            {
                                first = false;
                                procedureId = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
                                procedureName = reader.GetString(0);
                                // EncodeLocalName turns the name into a valid XML name, for
                                // example a space becomes _x0020_. This encoded form feeds every
                                // element, message and action name built for the procedure.
                                procedureName = XmlConvert.EncodeLocalName(procedureName);

                                op = CreatePortTypeOperation(context, contractSchema, procedureName);
                                inputParameters = CreateInputParameter(context, contractSchema, procedureName, op);
                                outputParameters = CreateOutputParameter(context, contractSchema, procedureName, op);
                                context.WsdlPortType.Operations.Add(op);
                            }
                            else
                            {
                                // A null parameter row is a procedure without parameters, so it
                                // gets its own operation with empty input and output sequences;
                                // procedureId keeps the previous value here.
                                if (reader.IsDBNull(2))
                                {
                                    procedureName = reader.GetString(0);
                                    procedureName = XmlConvert.EncodeLocalName(procedureName);

                                    op = CreatePortTypeOperation(context, contractSchema, procedureName);
                                    inputParameters = CreateInputParameter(context, contractSchema, procedureName, op);
                                    outputParameters = CreateOutputParameter(context, contractSchema, procedureName, op);
                                    context.WsdlPortType.Operations.Add(op);
                                }
                                else if (procedureId != reader.GetInt32(2))
                                {
                                    // A different object_id means the previous procedure's rows
                                    // are done. For example, rows with ids 5, 5, 7 give two
                                    // operations, the first with two parameters.
                                    procedureId = reader.GetInt32(2);
                                    procedureName = reader.GetString(0);
                                    procedureName = XmlConvert.EncodeLocalName(procedureName);

                                    op = CreatePortTypeOperation(context, contractSchema, procedureName);
                                    inputParameters = CreateInputParameter(context, contractSchema, procedureName, op);
                                    outputParameters = CreateOutputParameter(context, contractSchema, procedureName, op);
                                    context.WsdlPortType.Operations.Add(op);
                                }
                            }

                            // Every row carrying parameter data becomes one element of the current
                            // operation, including the row that just started that operation.
                            if (!reader.IsDBNull(2))
                            {
                                // Parameters flagged is_output go only into the response sequence,
                                // all others into the request sequence; each element occurs
                                // exactly once.
                                XmlSchemaElement element = new XmlSchemaElement();
                                element.MinOccurs = 1;
                                element.MaxOccurs = 1;

                                // Drops the leading @ of the SQL parameter name, so @orderId
                                // becomes the element orderId.
                                element.Name = reader.GetString(3).Substring(1);
                                // Maps the parameter's system_type_id to an XSD type. The
                                // character, binary and xml types are nillable, while the numeric,
                                // bit and date types are not. An id not listed leaves the element
                                // without a type name, yet the element is still added.
                                Byte type = reader.GetByte(reader.GetOrdinal("system_type_id"));
                                switch (type)
                                {
                                    case 35:    // text
                                    case 36:    // uniqueidentifier
                                    case 99:    // ntext
                                    case 167:   // varchar
                                    case 175:   // char
                                    case 231:   // nvarchar
                                    case 239:   // nchar
                                        element.SchemaTypeName = new XmlQualifiedName("string", XSDNamespace);
                                        element.IsNillable = true;
                                        break;
                                    case 165:   // varbinary
                                    case 173:   // binary
                                        element.SchemaTypeName = new XmlQualifiedName("base64Binary", XSDNamespace);
                                        element.IsNillable = true;
                                        break;
                                    case 58:    // smalldatetime
                                    case 61:    // datetime
                                        element.SchemaTypeName = new XmlQualifiedName("dateTime", XSDNamespace);
                                        element.IsNillable = false;
                                        break;
                                    case 56:    // int
                                        element.SchemaTypeName = new XmlQualifiedName("int", XSDNamespace);
                                        element.IsNillable = false;
                                        break;
                                    case 127:   // bigint
                                        element.SchemaTypeName = new XmlQualifiedName("long", XSDNamespace);
                                        element.IsNillable = false;
                                        break;
                                    case 48:    // tinyint
                                        element.SchemaTypeName = new XmlQualifiedName("unsignedByte", XSDNamespace);
                                        element.IsNillable = false;
                                        break;
                                    case 104:   // bit

                                        element.SchemaTypeName = new XmlQualifiedName("boolean", XSDNamespace);
                                        element.IsNillable = false;
                                        break;
                                    case 52:    // smallint
                                        element.SchemaTypeName = new XmlQualifiedName("short", XSDNamespace);
                                        element.IsNillable = false;
                                        break;
                                    case 241:   // xml
                                        element.SchemaTypeName = new XmlQualifiedName("anyType", XSDNamespace);
                                        element.IsNillable = true;
                                        break;
                                    default:
                                        break;
                                }
                                (reader.GetBoolean(reader.GetOrdinal("is_output")) ? outputParameters : inputParameters).Items.Add(element);
                            }
                        }
                    }
                }
            }

            // Mono has already exported the contract's own operations (Nop) into a schema of this
            // namespace; the procedure's element of the same name takes the place of that one.
            foreach (XmlSchema schema in new ArrayList(exporter.GeneratedXmlSchemas.Schemas(WCF2SQLNamespace)))
            {
                // Both loops run over ArrayList copies because items are removed from the schema,
                // and schemas reprocessed, while the originals are being enumerated.
                foreach (XmlSchemaObject item in new ArrayList(schema.Items))
                {
                    XmlSchemaElement element = item as XmlSchemaElement;
                    if (element != null && contractSchema.Items.Cast<XmlSchemaElement>().Any(procedureElement => procedureElement.Name == element.Name))
                    {
                        schema.Items.Remove(item);
                    }
                }
                // Reprocess recompiles the altered schema inside the set, so the removals take
                // effect before the new schema joins it.
                exporter.GeneratedXmlSchemas.Reprocess(schema);
            }
            // Added last, after the clashing elements are gone, so each procedure element name is
            // defined once in the namespace.
            exporter.GeneratedXmlSchemas.Add(contractSchema);
        }

        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
            // Takes the first generated WSDL document and the service description keyed by the
            // default tempuri namespace; the new port and binding go into that description.
            ServiceDescription wsdl = exporter.GeneratedWsdlDocuments[0].ServiceDescriptions["http://tempuri.org/"];
            Port port = new Port();
            // Port and binding share one name, and the port refers to the binding by that name in
            // the same namespace.
            port.Name = "sqlserver_IStoredProcedures";

            port.Binding = new XmlQualifiedName("sqlserver_IStoredProcedures", "http://tempuri.org/");

            SoapAddressBinding addressBinding = new SoapAddressBinding();

            // EscapeUriString percent-encodes characters such as the space in the query, which
            // becomes %20.
            addressBinding.Location = Uri.EscapeUriString("sqlserver://dbhost.example:sqlexpress/Dispach?integrated security=sspi");

            port.Extensions.Add(addressBinding);
            // The port joins the first service of that description.
            wsdl.Services[0].Ports.Add(port);

            Binding binding = new Binding();

            binding.Name = "sqlserver_IStoredProcedures";

            // Points at the port type that ExportContract filled with procedure operations, so
            // binding operations exist only for procedures exported by that earlier step.
            binding.Type = new XmlQualifiedName("IStoredProcedures", WCF2SQLNamespace);

            SoapBinding soapBinding = new SoapBinding();

            // Transport URI of the SOAP binding; the document style is set on each operation
            // instead.
            soapBinding.Transport = "http://schemas.xmlsoap.org/soap/sqlserver";
            
            binding.Extensions.Add(soapBinding);

            wsdl.Bindings.Add(binding);
            // Gives each port-type operation a binding operation; the name check keeps it to one
            // binding operation per distinct name.
            foreach (Operation operation in exporter.GeneratedWsdlDocuments.GetPortType(binding.Type).Operations)
            {
                if (!binding.Operations.Cast<OperationBinding>().Any(bound => bound.Name == operation.Name))
                {
                    CreateBindingOperation(binding, operation.Name);
                }
            }
        }

        /// <summary>
        /// Returns a named operation with no messages; CreateInputParameter and
        /// CreateOutputParameter then attach the request and response.
        /// </summary>
        private Operation CreatePortTypeOperation(WsdlContractConversionContext context, XmlSchema schema, string operationName)
        {
            Operation portTypeOperation = new Operation();
            portTypeOperation.Name = operationName;

            return portTypeOperation;
        }

        /// <summary>
        /// For procedure GetOrder this adds output message
        /// IStoredProcedures_GetOrder_OutputParameters, whose part refers to element
        /// GetOrderResponse, with Action urn:oblaria:wcf2sql/IStoredProcedures/GetOrderResponse. It
        /// returns that element's empty sequence for the caller to fill with output parameters.
        /// </summary>
        private XmlSchemaSequence CreateOutputParameter(WsdlContractConversionContext context, XmlSchema schema, string operationName, Operation op)
        {
            OperationMessage message = new OperationOutput();
            message.Message = new XmlQualifiedName("IStoredProcedures_" + operationName + "_OutputParameters", WCF2SQLNamespace);
            message.ExtensibleAttributes = new XmlAttribute[] { owner.CreateAttribute("Action", AddressingNamespace) };
            message.ExtensibleAttributes[0].Value = WCF2SQLNamespace + "/IStoredProcedures/" + operationName + "Response";
            op.Messages.Add(message);

            Message wsdlMessage = new Message();
            wsdlMessage.Name = "IStoredProcedures_" + operationName + "_OutputParameters";
            MessagePart outPart = new MessagePart();
            outPart.Name = "parameters";
            outPart.Element = new XmlQualifiedName(operationName + "Response", WCF2SQLNamespace);
            wsdlMessage.Parts.Add(outPart);
            // Registers the message in the service description that holds the port type.
            context.WsdlPortType.ServiceDescription.Messages.Add(wsdlMessage); // <wsdl:message/>

            XmlSchemaElement parameters = new XmlSchemaElement();
            parameters.Name = operationName + "Response";
            XmlSchemaComplexType parametersType = new XmlSchemaComplexType();
            parameters.SchemaType = parametersType;
            parametersType.Particle = new XmlSchemaSequence();
            schema.Items.Add(parameters);

            return parametersType.Particle as XmlSchemaSequence;
        }

        /// <summary>
        /// Builds the request side in the same shape as CreateOutputParameter: message
        /// ..._InputParameters, an element named exactly after the procedure, and an Action without
        /// the Response suffix, which matches the SOAP action CreateBindingOperation assigns.
        /// </summary>
        private XmlSchemaSequence CreateInputParameter(WsdlContractConversionContext context, XmlSchema schema, string operationName, Operation op)
        {
            OperationMessage message = new OperationInput();
            message.Message = new XmlQualifiedName("IStoredProcedures_" + operationName + "_InputParameters", WCF2SQLNamespace);
            message.ExtensibleAttributes = new XmlAttribute[] { owner.CreateAttribute("Action", AddressingNamespace) };
            message.ExtensibleAttributes[0].Value = WCF2SQLNamespace + "/IStoredProcedures/" + operationName;
            op.Messages.Add(message);

            Message wsdlMessage = new Message();
            wsdlMessage.Name = "IStoredProcedures_" + operationName + "_InputParameters";
            MessagePart inPart = new MessagePart();
            inPart.Name = "parameters";
            inPart.Element = new XmlQualifiedName(operationName, WCF2SQLNamespace);
            wsdlMessage.Parts.Add(inPart);
            context.WsdlPortType.ServiceDescription.Messages.Add(wsdlMessage);
            XmlSchemaElement parameters = new XmlSchemaElement();
            parameters.Name = operationName;
            XmlSchemaComplexType parametersType = new XmlSchemaComplexType();
            parameters.SchemaType = parametersType;
            parametersType.Particle = new XmlSchemaSequence();
            schema.Items.Add(parameters);

            return parametersType.Particle as XmlSchemaSequence;
        }

        /// <summary>
        /// Adds a document/literal binding operation whose SOAP action equals the Action of the
        /// input message built for the same name; one SoapBodyBinding object serves as the
        /// extension of both input and output.
        /// </summary>
        private void CreateBindingOperation(Binding binding, string operationName)
        {
            OperationBinding standardOperation = new OperationBinding();

            standardOperation.Name = operationName;

            SoapOperationBinding soapOperation = new SoapOperationBinding();
            soapOperation.SoapAction = WCF2SQLNamespace + "/IStoredProcedures/" + operationName;
            soapOperation.Style = SoapBindingStyle.Document;
            standardOperation.Extensions.Add(soapOperation);

            SoapBodyBinding body = new SoapBodyBinding();
            body.Use = SoapBindingUse.Literal;
            standardOperation.Input = new System.Web.Services.Description.InputBinding();
            standardOperation.Input.Extensions.Add(body);

            standardOperation.Output = new OutputBinding();
            standardOperation.Output.Extensions.Add(body);

            binding.Operations.Add(standardOperation);
        }

        public void AddBindingParameters(ContractDescription description, ServiceEndpoint endpoint, BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription description, ServiceEndpoint endpoint, ClientRuntime proxy)
        {
        }

        /// <summary>
        /// Keeps the contract description passed in while the dispatcher is built; the other three
        /// behavior methods do nothing.
        /// </summary>
        public void ApplyDispatchBehavior(ContractDescription description, ServiceEndpoint endpoint, DispatchRuntime dispatch)
        {
            contractDescription = description;
        }

        public void Validate(ContractDescription description, ServiceEndpoint endpoint)
        {
        }

    }
}
