/*
 * Runs SQL Server stored procedures as the request side of a WCF channel stack, with configuration
 * elements that let the binding and the transport element be declared in config. The factory picks
 * the message encoder once and hands its message version to each channel it creates. A channel
 * must be opened before Request is called; opening builds one SqlConnection from the endpoint
 * address with integrated security. Each Request runs the message's Action as a stored procedure,
 * passes the parameters stored in the message's "sqlParameters" property, and returns a body-less
 * message that carries the open data reader in its "sqlReader" property. That reader stays valid
 * only until the next Request on the same channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Text;
using System.Collections.ObjectModel;
using System.Data.SqlClient;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// Config element for the standard binding; it checks the binding's type but copies no settings
    /// onto it.
    /// </summary>
    public class SampleProfileSqlServerBindingConfigurationElement : 
        StandardBindingElement
    {
        public SampleProfileSqlServerBindingConfigurationElement(string configurationName)
            : base(configurationName)
        {
        }

        public SampleProfileSqlServerBindingConfigurationElement()
            : this(null)
        {
        }

        protected override Type BindingElementType
        {
            get { return typeof(SampleProfileSqlServerBinding); }
        }

        protected override void OnApplyConfiguration(Binding binding)
        {
            if (binding == null)
                throw new ArgumentNullException("binding");

            // The exact-type comparison rejects subclasses of the binding as well as unrelated
            // bindings.
            if (binding.GetType() != typeof(SampleProfileSqlServerBinding))
            {
                throw new ArgumentException(String.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    "Invalid type for binding. Expected type: {0}. Type passed in: {1}.",
                    typeof(SampleProfileSqlServerBinding).AssemblyQualifiedName,
                    binding.GetType().AssemblyQualifiedName));
            }
        }
    }

    /// <summary>
    /// Config element for the transport; it builds the binding element and applies the configured
    /// values to it.
    /// </summary>
    public class SqlServerTransportElement : BindingElementExtensionElement
    {
        public override Type BindingElementType
        {
            get { return typeof(SqlServerTransportBindingElement); }
        }

        protected override BindingElement CreateBindingElement()
        {
            SqlServerTransportBindingElement bindingElement =
                new SqlServerTransportBindingElement();
            this.ApplyConfiguration(bindingElement);
            return bindingElement;
        }
    }

    class SqlServerChannel :
        ChannelBase,
        IRequestChannel
    {
        EndpointAddress remoteAddress;
        SqlConnection connection;
        SqlCommand command;
        /// <summary>
        /// Reader from the most recent Request, shared with the returned message and closed by the
        /// next Request.
        /// </summary>
        SqlDataReader reader;
        Uri via;
        MessageVersion messageVersion;

        internal SqlServerChannel(SqlServerChannelFactory factory, EndpointAddress remoteAddress, Uri via, MessageVersion messageVersion)
            : base(factory)
        {
            if (!String.Equals(via.Scheme, "sqlserver", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException(String.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    "The scheme {0} specified in address is not supported.", via.Scheme), "via");
            }
            this.remoteAddress = remoteAddress;
            this.via = via;
            this.messageVersion = messageVersion;
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = remoteAddress.Uri.Host + "\\" + 
                remoteAddress.Uri.Segments[1].Replace('/',' ').Trim();
            builder.IntegratedSecurity = true;
            // The third segment is used unchanged as the database name.
            builder.InitialCatalog = remoteAddress.Uri.Segments[2];
            connection = new SqlConnection(builder.ToString());
            connection.Open();
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            OnOpen(timeout);
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }

        protected override void OnAbort()
        {
            // Each using statement disposes its field when the block ends, and skips it if the
            // field is null, as command is before the first Request.
            using (this.connection)
            using (this.command)
            {}
        }

        protected override void  OnClose(TimeSpan timeout)
        {
            using (this.connection)
            using (this.command)
            {}
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            OnClose(timeout);
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }

        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Message EndRequest(IAsyncResult result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public EndpointAddress RemoteAddress
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public Message Request(Message message, TimeSpan timeout)
        {
            ThrowIfDisposedOrNotOpen();
            try
            {
                // The caller must attach the stored procedure's parameters to the message under
                // this key before sending it.
                List<SqlParameter> parameters = 
                    message.Properties["sqlParameters"] as List<SqlParameter>;
                // The connection takes one open reader at a time: the previous call's is closed.
                if (reader != null)
                {
                    reader.Close();
                }
                // A new command is created on every call, so command always refers to the latest
                // one.
                command = connection.CreateCommand();
                command.CommandType = System.Data.CommandType.StoredProcedure;
                // The message's Action header is taken as the stored procedure name.
                command.CommandText = message.Headers.Action;
                // TimeSpan.MinValue marks the overload without a timeout, which leaves the
                // command's default timeout in place.
                if (timeout != TimeSpan.MinValue)
                {
                    // Seconds are clamped to the int range and truncated, so 2.9 seconds becomes 2
                    // and a negative span becomes 0, which SqlCommand treats as no limit.
                    command.CommandTimeout = (int)Math.Max(0, Math.Min(timeout.TotalSeconds, int.MaxValue));
                }
                command.Parameters.AddRange(parameters.ToArray());
                reader = command.ExecuteReader();
                // The response has no body; its action is the fixed URN prefix plus the procedure
                // name plus "Response".
                Message response = Message.CreateMessage(
                    messageVersion,
                    "urn:oblaria:wcf2sql/IStoredProcedures/" + command.CommandText + "Response");
                // The caller reads the result rows through this reader, which must be consumed
                // before the next Request on this channel closes it.
                response.Properties.Add("sqlReader", reader);
                return response;
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            finally 
            { }
        }

        public Message Request(Message message)
        {
            return Request(message, TimeSpan.MinValue);
        }

        public Uri Via
        {
            get { return via; }
        }
    }

    /// <summary>
    /// Lets the binding be listed under its own section among the configured bindings.
    /// </summary>
    public class SampleProfileSqlServerBindingCollectionElement : 
        StandardBindingCollectionElement<SampleProfileSqlServerBinding, SampleProfileSqlServerBindingConfigurationElement>
    { }

    /// <summary>
    /// Creates request channels that all share the encoder and message version chosen when the
    /// factory is built.
    /// </summary>
    public class SqlServerChannelFactory : ChannelFactoryBase<IRequestChannel>
    {
        MessageEncoderFactory messageEncoderFactory;

        internal SqlServerChannelFactory(SqlServerTransportBindingElement bindingElement,
            BindingContext context)
            : base(context.Binding as IDefaultCommunicationTimeouts)
        {
            Collection<MessageEncodingBindingElement> messageEncoderBindingElements =
                context.BindingParameters.FindAll<MessageEncodingBindingElement>();

            // Allowing two encoders would make the message version ambiguous, so this case is
            // rejected.
            if (messageEncoderBindingElements.Count > 1)
            {
                throw new InvalidOperationException("More than one MessageEncodingBindingElement was found in the BindingParameters of the BindingContext");
            }

            // With no encoder in the binding, the default is text encoding with
            // MessageVersion.None and UTF-8.
            this.messageEncoderFactory = messageEncoderBindingElements.Count == 1 ?
                    messageEncoderBindingElements[0].CreateMessageEncoderFactory() 
                    : new TextMessageEncodingBindingElement(MessageVersion.None, Encoding.UTF8).CreateMessageEncoderFactory();
        }

        public MessageEncoderFactory MessageEncoderFactory
        {
            get { return this.messageEncoderFactory; }
        }

        /// <summary>
        /// The encoder is asked first; a MessageVersion request it does not answer is served from
        /// the encoder's own version, and any other property falls back to the base factory.
        /// </summary>
        public override T GetProperty<T>()
        {
            T baseProperty = this.MessageEncoderFactory.Encoder.GetProperty<T>();

            if (baseProperty != null)
            {
                return baseProperty;
            }
            else if (typeof(T) == typeof(MessageVersion))
            {
                return (T)(object)this.MessageEncoderFactory.Encoder.MessageVersion;
            }
            return base.GetProperty<T>();
        }

        /// <summary>
        /// Opening needs no work here because each channel opens its own connection.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout)
        {
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }

        /// <summary>
        /// Every channel gets the encoder's message version, which it stamps on the responses it
        /// builds.
        /// </summary>
        protected override IRequestChannel OnCreateChannel(EndpointAddress remoteAddress, Uri via)
        {
            return new SqlServerChannel(this, remoteAddress, via, messageEncoderFactory.MessageVersion);
        }

        protected override void OnClosed()
        {
            base.OnClosed();
        }
    }
}
