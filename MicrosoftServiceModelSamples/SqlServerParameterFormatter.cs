/*
 * Turns a client call into a message for the sqlserver transport, and turns the reply back into a
 * result. SerializeRequest pairs each declared method parameter with the argument at the same
 * position (a message contract argument gives the members of its body) and stores the resulting
 * SqlParameter list in the message property "sqlParameters". DeserializeReply takes the "sqlReader"
 * property from the reply and wraps it in a DataReaderContainer, which becomes the call's return
 * value; a void method returns nothing and a message contract result is an empty one.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Reflection;
using System.Data.SqlClient;
using System.Collections.Generic;
using Oblaria;

namespace Microsoft.ServiceModel.Samples
{
    public class SqlServerParameterFormatter : IClientMessageFormatter
    {
        IClientMessageFormatter innerClientFormatter;
        ParameterInfo[] parameterInfos;
		string operationName;
        string action;        
		EndpointAddress address;

        public SqlServerParameterFormatter() { }

        // The operation's return type, which DeserializeReply follows.
        public Type ReturnType { get; set; }

        public SqlServerParameterFormatter(string operationName, ParameterInfo[] parameterInfos, IClientMessageFormatter innerClientFormatter, string action, EndpointAddress address)
        {
            if (operationName == null) throw new ArgumentNullException("operationName");
            if (parameterInfos == null) throw new ArgumentNullException("parameterInfos");
            if (innerClientFormatter == null) throw new ArgumentNullException("innerClientFormatter");
            if (action == null) throw new ArgumentNullException("action");
            if (address == null) throw new ArgumentNullException("address");

            ValidateSupportedType(parameterInfos);
		

            this.innerClientFormatter = innerClientFormatter;
            this.parameterInfos = parameterInfos;
            this.operationName = operationName;
            this.action = action;
            this.address = address;
        }
        Message IClientMessageFormatter.SerializeRequest(MessageVersion messageVersion, object[] parameters)
        {
            // The message carries the operation's action, and the endpoint address is applied to
            // it so that its addressing headers name the target.
            // Mono's EndpointAddress.ApplyTo throws NotImplementedException, so what it does is done here.
            Message message = Message.CreateMessage(messageVersion, action);
            message.Headers.To = address.Uri;
            foreach (AddressHeader header in address.Headers)
            {
                message.Headers.Add(header.ToMessageHeader());
            }
			// The header action becomes the third path segment of the action URI. For a path
			// /IStoredProcedures/GetItems the segments are "/", "IStoredProcedures/" and
			// "GetItems", so the header is GetItems. An action with fewer than three segments
			// throws here.
			message.Headers.Action = new UriBuilder(action).Uri.Segments[2];

			List<SqlParameter> sqlParameters = new List<SqlParameter>();
			int counter = 0;
			foreach(ParameterInfo item in parameterInfos)
			{
				// Names come from the signature and values from the argument array by position.
				// GetItems(int id, string tag) called with (5, "x") yields SqlParameters id=5 and
				// tag="x", so the array needs at least one entry per declared parameter. A message
				// contract argument gives instead one parameter per member of its body.
				if (item.ParameterType.IsDefined(typeof(MessageContractAttribute), false))
				{
					foreach (FieldInfo bodyMember in item.ParameterType.GetFields())
					{
						object body = bodyMember.GetValue(parameters[counter]);
						foreach (FieldInfo member in bodyMember.FieldType.GetFields())
						{
							sqlParameters.Add(new SqlParameter(member.Name, member.GetValue(body)));
						}
					}
					counter++;
					continue;
				}
				sqlParameters.Add(new SqlParameter(item.Name, parameters[counter++]));
			}
			message.Properties.Add("sqlParameters", sqlParameters);

            return message;
        }
        object IClientMessageFormatter.DeserializeReply(Message message, object[] parameters)
        {
            DataReaderContainer container = new DataReaderContainer();
			// If the property holds anything other than a SqlDataReader, "as" gives null and the
			// container's Reader is null.
			container.Reader = message.Properties["sqlReader"] as SqlDataReader;
			// Mono takes no result from a void method, and a method whose result is a message
			// contract, such as CreateMessage, gets an empty one. The reader stays with the channel.
			if (ReturnType == typeof(void))
			{
				return null;
			}
			if (ReturnType != null && ReturnType.IsDefined(typeof(MessageContractAttribute), false))
			{
				return Activator.CreateInstance(ReturnType);
			}
			return container;
		}


		internal static void ValidateSupportedType(ParameterInfo[] parameterInfos)
        {
		}
	}
}
