/*
 * Operation behavior that, on the client, replaces an operation's formatter with
 * SqlServerParameterFormatter. That formatter is given the operation name, the sync method's
 * parameters, the action and the endpoint address. An optional inner formatter behavior is
 * forwarded the binding-parameter and validation calls. On the client it is applied first, but
 * only when no formatter is set yet.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Runtime.Serialization;

namespace Microsoft.ServiceModel.Samples
{
    // Specifies a contract can expose an operation as SqlServer type operation.
    public class SqlServerOperationBehavior : IOperationBehavior
    {
        EndpointAddress endpointAddress;
        IOperationBehavior innerFormatterBehavior;

        public SqlServerOperationBehavior(EndpointAddress address)
        {
            this.endpointAddress = address;
        }

        public IOperationBehavior InnerFormatterBehavior
        {
            get { return innerFormatterBehavior; }
            set { innerFormatterBehavior = value; }
        }

        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
            if (this.innerFormatterBehavior != null)
            {
                innerFormatterBehavior.AddBindingParameters(description, parameters);
            }
        }

        public void ApplyClientBehavior(OperationDescription description, ClientOperation runtime)
        {
            // The inner behavior runs only if one exists and the runtime has no formatter yet, so
            // it never overrides a formatter already in place. Whatever formatter results becomes
            // the inner formatter below.
            if ( !(innerFormatterBehavior == null || runtime.Formatter != null))
            {
                this.innerFormatterBehavior.ApplyClientBehavior(description, runtime);

            }

            // Mono leaves the runtime's SyncMethod null; the description's is the same method. If no
            // formatter exists by now, or the action or address is null, the
            // SqlServerParameterFormatter constructor throws ArgumentNullException.
            runtime.Formatter = new SqlServerParameterFormatter(description.Name, (runtime.SyncMethod ?? description.SyncMethod).GetParameters(), runtime.Formatter, 
                runtime.Action, endpointAddress) { ReturnType = description.SyncMethod.ReturnType };
        }

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation runtime)
        {

        }

        public void Validate(OperationDescription description)
        {
            if (this.innerFormatterBehavior != null)
            {
                innerFormatterBehavior.Validate(description);
            }
        }
    }
}
