/*
 * Runs a console client that prints every route returned by GetAllRoutes as comma-separated text.
 * Main builds a channel factory from configuration and passes it to UpdateFactoryFormatter before
 * creating the channel, so each operation carries a SqlServerOperationBehavior that wraps the
 * serializer behavior it had. ReplaceFormatterBehavior does that wrapping per operation and leaves
 * an already wrapped operation as it is. Results come back as a DataReaderContainer whose Reader
 * is walked row by row.
 */
using System;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Description;
using Microsoft.ServiceModel.Samples;

namespace Oblaria
{
    public class Client
    {
        static void Main()
        {
            ChannelFactory<IStoredProcedures> wcfClientFactory = new ChannelFactory<IStoredProcedures>("");
            UpdateFactoryFormatter(wcfClientFactory);
            // The behaviors are swapped before CreateChannel because opening the factory, which
            // CreateChannel does, applies the contract description; later changes would not reach
            // this proxy.
            IStoredProcedures consumerProxy = wcfClientFactory.CreateChannel();

            try
            {
                // The using block disposes the container, and with it the reader, even if printing
                // throws.
                using (DataReaderContainer routes = consumerProxy.GetAllRoutes())
                {
                    // Every column name is followed by a comma, so columns A and B print "A,B,"
                    // with a trailing comma; data rows use the same layout.
                    for (int f = 0; f < routes.Reader.FieldCount; f++)
                    {
                        Console.Write(routes.Reader.GetName(f));
                        Console.Write(",");
                    }
                    Console.WriteLine();
                    while (routes.Reader.Read())
                    {
                        for (int f = 0; f < routes.Reader.FieldCount; f++)
                        {
                            Console.Write(routes.Reader.GetValue(f));
                            Console.Write(",");
                        }
                        Console.WriteLine();
                    }
                }
                ((IClientChannel)consumerProxy).Close();
                wcfClientFactory.Close();
            }
            catch
            {
                // Any failure, including one from Close, aborts the factory and rethrows the
                // original exception, so the ENTER prompt is skipped.
                wcfClientFactory.Abort();
                throw;
            }

            Console.WriteLine();
            Console.WriteLine("Press <ENTER> to terminate client.");
            Console.ReadLine();
        }

        static void UpdateFactoryFormatter(ChannelFactory<IStoredProcedures> wcfClientFactory)
        {
            foreach (OperationDescription op in wcfClientFactory.Endpoint.Contract.Operations)
            {
                ReplaceFormatterBehavior(op, wcfClientFactory.Endpoint.Address);
            }
        }

        public static void ReplaceFormatterBehavior(OperationDescription operationDescription, EndpointAddress address)
        {
            // Mono, unlike .NET, adds no DataContractSerializerOperationBehavior to the operations: add
            // the one .NET has, unless the operation has a serializer or was replaced already.
            if (operationDescription.Behaviors.Find<DataContractSerializerOperationBehavior>() == null &&
                operationDescription.Behaviors.Find<XmlSerializerOperationBehavior>() == null &&
                operationDescription.Behaviors.Find<SqlServerOperationBehavior>() == null)
            {
                operationDescription.Behaviors.Add(new DataContractSerializerOperationBehavior(operationDescription));
            }
            // Remove returns the behavior it took out, or null; a DataContract serializer is
            // chosen over an XmlSerializer as the inner formatter.
            IOperationBehavior innerBehavior = operationDescription.Behaviors.Remove<DataContractSerializerOperationBehavior>();
            if (innerBehavior == null)
            {
                innerBehavior = operationDescription.Behaviors.Remove<XmlSerializerOperationBehavior>();
                if (innerBehavior == null)
                {
                    // With no serializer left, an existing SqlServerOperationBehavior means an
                    // earlier call already wrapped this operation, so a repeat call returns
                    // without change.
                    if (operationDescription.Behaviors.Find<SqlServerOperationBehavior>() == null)
                    {
                        throw new System.InvalidOperationException("Could not find DataContractFormatter or XmlSerializer on the contract");
                    }
                    return;
                }
            }
            // The wrapper gets the endpoint address and hands serialization to the removed
            // behavior through InnerFormatterBehavior.
            SqlServerOperationBehavior behavior = new SqlServerOperationBehavior(address);
            behavior.InnerFormatterBehavior = innerBehavior;
            operationDescription.Behaviors.Add(behavior);
        }
    }
}
