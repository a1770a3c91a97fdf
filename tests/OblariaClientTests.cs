/*
 * Runs the client program as a separate process and checks its printed route table, then drives
 * the accounts client for balances and transfers. The program is started under mono from the test
 * assembly's directory, with standard input and output redirected. The transfer test reads both
 * balances first and compares against them afterwards, so it holds whatever the balances were.
 */
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Oblaria;
using Xunit;

namespace Backend.Tests
{
    // The Oblaria client and CuentasClient against the SQL Server and Cuentas stand-ins, through Oblaria.Client's App.config.
    public class OblariaClientTests
    {
        [Fact]
        public void ClientMainPrintsTheColumnsAndEveryRoute()
        {
            string client = Path.Combine(Path.GetDirectoryName(typeof(IStoredProcedures).Assembly.Location), "Oblaria.Client.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + client + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // A blank line is sent on standard input, and the whole output is read before
                // WaitForExit so that a full output pipe cannot stall the child.
                process.StandardInput.WriteLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The header and two route rows are matched as comma-separated text, each row
                // ending with a trailing comma.
                Assert.Contains("RouteId,SoapActionUri,SoapToFile,Destination,", output);
                Assert.Contains("1,urn:oblaria:ventas/Alta,ventas.xml,http://localhost:8081/ventas,", output);
                Assert.Contains("3,urn:oblaria:stock/Consulta,stock.xml,http://localhost:8082/stock,", output);
            }
        }

        [Fact]
        public void TransferMovesMoneyBetweenAccounts()
        {
            CuentasClient client = new CuentasClient();
            decimal origen = client.Saldo("1001");
            decimal destino = client.Saldo("1002");
            client.Transferencia("1001", "1002", 100.25m);
            Assert.Equal(origen - 100.25m, client.Saldo("1001"));
            Assert.Equal(destino + 100.25m, client.Saldo("1002"));
            client.Close();
        }

        [Fact]
        public void UnknownAccountIsRefused()
        {
            CuentasClient client = new CuentasClient();
            Assert.Throws<FaultException>(() => client.Saldo("9999"));
            Assert.Throws<FaultException>(() => client.Transferencia("1001", "9999", 1m));
            // Abort drops the client without the closing exchange that Close performs.
            client.Abort();
        }
    }
}
