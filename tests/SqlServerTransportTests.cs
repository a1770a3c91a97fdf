/*
 * Tests a custom WCF transport that carries requests to SQL Server stored procedures. The
 * formatter turns a call's arguments into a list of SqlParameter objects kept in the message's
 * sqlParameters property, and it uses one segment of the action as the message action. The binding
 * element builds only request channel factories, and only for the sqlserver scheme. Channels
 * refuse addresses with another scheme, and a request for a missing procedure surfaces the
 * SqlException to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Microsoft.ServiceModel.Samples;
using Xunit;

namespace Backend.Tests
{
    // The rules of the sqlserver transport (MicrosoftServiceModelSamples) that the Oblaria client and StoredProceduresClient rest on.
    public class SqlServerTransportTests
    {
        /// <summary>
        /// A sqlserver-scheme address that the channel accepts; the http address used later differs
        /// only in its scheme.
        /// </summary>
        static readonly EndpointAddress Dispach = new EndpointAddress("sqlserver://localhost/sqlexpress/Dispach");

        /// <summary>
        /// A binding whose scheme is upper case, showing that the transport compares schemes
        /// without regard to case.
        /// </summary>
        class UpperCaseSchemeBinding : CustomBinding
        {
            public UpperCaseSchemeBinding() : base(new SampleProfileSqlServerBinding()) { }
            public override string Scheme { get { return "SQLSERVER"; } }
        }

        [Fact]
        public void FormatterPairsParametersWithArgumentsAndTakesTheThirdActionSegment()
        {
            IClientMessageFormatter formatter = new SqlServerParameterFormatter("GetRouteForMessage",
                typeof(IStoredProcedures).GetMethod("GetRouteForMessage").GetParameters(), new SqlServerParameterFormatter(),
                "urn:oblaria:wcf2sql/IStoredProcedures/GetRouteForMessage", Dispach);
            // Splitting the action urn:oblaria:wcf2sql/IStoredProcedures/GetRouteForMessage on
            // slashes gives the procedure name as its third segment, which becomes the message
            // action; the two arguments pair with the two parameter names by position.
            Message message = formatter.SerializeRequest(MessageVersion.Default, new object[] { "urn:a", "a.xml" });
            List<SqlParameter> parameters = (List<SqlParameter>)message.Properties["sqlParameters"];
            Assert.Equal("GetRouteForMessage", message.Headers.Action);
            Assert.Equal(new[] { "SoapActionUri", "SoapToFile" }, parameters.ConvertAll(p => p.ParameterName));
            Assert.Equal(new object[] { "urn:a", "a.xml" }, parameters.ConvertAll(p => p.Value));
        }

        [Fact]
        public void TransportBuildsOnlyRequestChannelsForTheSqlServerScheme()
        {
            SqlServerTransportBindingElement transport = new SqlServerTransportBindingElement();
            Assert.True(transport.CanBuildChannelFactory<IRequestChannel>(new BindingContext(new UpperCaseSchemeBinding(), new BindingParameterCollection())));
            // This check fails for the output channel shape even with the right scheme, and the
            // next one fails for the http scheme of a basic HTTP binding.
            Assert.False(transport.CanBuildChannelFactory<IOutputChannel>(new BindingContext(new CustomBinding(new SampleProfileSqlServerBinding()), new BindingParameterCollection())));
            Assert.False(transport.CanBuildChannelFactory<IRequestChannel>(new BindingContext(new CustomBinding(new BasicHttpBinding()), new BindingParameterCollection())));
        }

        [Fact]
        public void ChannelRejectsAnotherScheme()
        {
            IChannelFactory<IRequestChannel> factory = new SampleProfileSqlServerBinding().BuildChannelFactory<IRequestChannel>();
            factory.Open();
            Assert.Throws<ArgumentException>(() => factory.CreateChannel(new EndpointAddress("http://localhost/sqlexpress/Dispach")));
        }

        [Fact]
        public void TypedCompletedResultRejectsAForeignResult()
        {
            // End hands back the value stored in a typed result and throws ArgumentException for
            // an untyped completed result.
            Assert.Equal(5, TypedCompletedAsyncResult<int>.End(new TypedCompletedAsyncResult<int>(5, null, null)));
            Assert.Throws<ArgumentException>(() => TypedCompletedAsyncResult<int>.End(new CompletedAsyncResult(null, null)));
        }

        [Fact]
        public void UnknownProcedureReachesTheCaller()
        {
            IChannelFactory<IRequestChannel> factory = new SampleProfileSqlServerBinding().BuildChannelFactory<IRequestChannel>();
            factory.Open();
            IRequestChannel channel = factory.CreateChannel(Dispach);
            // Opened the asynchronous way; the synchronous one is the proxies'.
            channel.EndOpen(channel.BeginOpen(null, null));
            Message request = Message.CreateMessage(MessageVersion.Default, "NoSuchProcedure");
            // The parameters go in the same property the formatter fills; the empty list stands
            // for a call with no arguments.
            request.Properties.Add("sqlParameters", new List<SqlParameter>());
            // The server's error for the missing procedure arrives as the SqlException itself, and
            // its message names the procedure.
            SqlException error = Assert.Throws<SqlException>(() => channel.Request(request));
            Assert.Contains("NoSuchProcedure", error.Message);
            channel.Close();
        }
    }
}
