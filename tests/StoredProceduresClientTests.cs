/*
 * Drives the typed stored-procedure proxy against the database, after replacing each operation's
 * formatter the same way the program does. Rows drains a returned reader container into
 * comma-joined strings and disposes it. Scalar opens its own connection to read a single value or
 * to run a statement with one @name parameter. The lookup test compares returned rows with the
 * seeded routes and groups. The write test stores a message and runs a full diagram lifecycle,
 * checking the table after each step that leaves a trace.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel.Description;
using Oblaria;
using Xunit;

namespace Backend.Tests
{
    // The typed proxy over the sqlserver binding, its formatters replaced as Client.Main does.
    public class StoredProceduresClientTests
    {
        static StoredProceduresClient CreateClient()
        {
            StoredProceduresClient client = new StoredProceduresClient();
            foreach (OperationDescription operation in client.Endpoint.Contract.Operations)
            {
                // Each operation gets its formatter swapped against the endpoint address before
                // the proxy makes any call.
                Client.ReplaceFormatterBehavior(operation, client.Endpoint.Address);
            }
            return client;
        }

        static List<string> Rows(DataReaderContainer container)
        {
            List<string> rows = new List<string>();
            // The using block disposes the container once every row is read, even if reading
            // throws.
            using (container)
            {
                while (container.Reader.Read())
                {
                    object[] values = new object[container.Reader.FieldCount];
                    container.Reader.GetValues(values);
                    // Each row becomes its values joined by commas, for example a route id
                    // followed by its destination.
                    rows.Add(string.Join(",", values));
                }
            }
            return rows;
        }

        // Reads one value back from the SQL Server stand-in.
        internal static object Scalar(string sql, string name)
        {
            using (SqlConnection connection = new SqlConnection(@"Data Source=localhost\sqlexpress;Initial Catalog=Dispach;Integrated Security=sspi"))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", name);
                // ExecuteScalar returns the first column of the first row, or null when the
                // statement yields no rows, which lets other tests use this method for inserts and
                // deletes.
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void LookupsReturnTheMatchingRows()
        {
            StoredProceduresClient client = CreateClient();
            Assert.Equal(new[] { "1,http://localhost:8081/ventas" }, Rows(client.GetRouteForMessage("urn:oblaria:ventas/Alta", "ventas.xml")));
            Assert.Equal(new[] { "1,Vendedores", "2,Supervisores" }, Rows(client.GetGroupsForMessage("Ventas", "urn:oblaria:ventas/Alta", "ventas.xml")));
            // The same action and file under another system has no groups, so the reader is empty.
            Assert.Empty(Rows(client.GetGroupsForMessage("Stock", "urn:oblaria:ventas/Alta", "ventas.xml")));
            client.Close();
        }

        [Fact]
        public void CreateMessageStoresARowAndTheOtherProceduresRun()
        {
            StoredProceduresClient client = CreateClient();
            string uid = Guid.NewGuid().ToString();
            client.CreateMessage("tests", "hola", "urn:src", "Alta", "Ventas", "Cliente", "sspi", uid, new DateTime(2026, 3, 4, 5, 6, 7), "route", null);
            // The row is found by its new Guid uid, and the stored date comes back with
            // milliseconds.
            Assert.Equal("hola|Ventas|2026-03-04 05:06:07.000", Scalar("SELECT Message || '|' || System || '|' || Date FROM messages WHERE Uid = @name", uid));
            client.Nop("x");
            client.TraeParam(DateTime.Now, DateTime.Now, 5);
            client.sp_upgraddiagrams();
            // The diagram is created under d plus the uid, renamed to e plus the uid, altered to
            // version 2 and then dropped, so every later step uses the new name.
            client.sp_creatediagram("d" + uid, 1, 1, new byte[] { 1, 2 });
            client.sp_renamediagram("d" + uid, 1, "e" + uid);
            client.sp_alterdiagram("e" + uid, 1, 2, new byte[] { 3 });
            Assert.Equal(2, Scalar("SELECT version FROM sysdiagrams WHERE name = @name", "e" + uid));
            client.sp_helpdiagrams("e" + uid, 1);
            client.sp_helpdiagramdefinition("e" + uid, 1);
            client.sp_dropdiagram("e" + uid, 1);
            // The underscore matches any single character, so this count covers both the d and e
            // names and must be zero once the diagram is dropped.
            Assert.Equal(0, Scalar("SELECT count(*) FROM sysdiagrams WHERE name LIKE '_' || @name", uid));
            client.Close();
        }
    }
}
