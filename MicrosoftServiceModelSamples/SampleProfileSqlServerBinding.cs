/*
 * Binding for the sqlserver scheme whose stack is text encoding over the SqlServer transport. The
 * constructor creates both elements once, and CreateBindingElements hands out a cloned collection
 * each time.
 */
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    public class SampleProfileSqlServerBinding : Binding
    {
        SqlServerTransportBindingElement transport;
        TextMessageEncodingBindingElement encoding;

        public SampleProfileSqlServerBinding()
        {

            transport = new SqlServerTransportBindingElement();
            encoding = new TextMessageEncodingBindingElement();
        }

        public override string Scheme
        {
            get { return "sqlserver"; }
        }

        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection elements = new BindingElementCollection();
            // The encoder goes in before the transport, because the transport has to be the last
            // element of the stack.
            elements.Add(encoding);
            elements.Add(transport);
            return elements.Clone();
        }

    }
}
