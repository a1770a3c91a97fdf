/*
 * Transport element for the sqlserver scheme. A binding that includes it gets its channel factory
 * from SqlServerChannelFactory, and it offers only the IRequestChannel shape. It keeps no settings
 * of its own, so Clone copies only what the base class holds.
 */
using System;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    public class SqlServerTransportBindingElement : TransportBindingElement
    {
        
        public SqlServerTransportBindingElement()
        {
        }

        /// <summary>
        /// Copy constructor used by Clone; base(other) copies the inherited transport settings.
        /// </summary>
        protected SqlServerTransportBindingElement(SqlServerTransportBindingElement other)
            : base(other)
        {
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The cast goes through object because the compiler cannot convert the concrete
            // factory straight to the generic IChannelFactory<TChannel>.
            return (IChannelFactory<TChannel>)(object)new SqlServerChannelFactory(this, context);
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Both the binding scheme and the request-reply shape must match. The scheme test
            // ignores case, so "SQLSERVER" also passes, and any other channel shape returns false.
            if(string.Compare(context.Binding.Scheme, "sqlserver", StringComparison.OrdinalIgnoreCase) == 0 &&
                typeof(TChannel) == typeof(IRequestChannel) )
            {
                return true;
            }
                
            return false;
        }

        public override string Scheme { get { return "sqlserver"; } }

        public override BindingElement Clone()
        {
            return new SqlServerTransportBindingElement(this);
        }
     
    }

}
