/*
 * Stand-in for the Cuentas accounts service, which is not part of this project: a small WCF service
 * implementing Oblaria.ICuentas over basicHttpBinding on http://localhost:8090/Cuentas, with the
 * balances of a few accounts kept in memory. An unknown account is refused with a fault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Oblaria
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Cuentas : ICuentas
    {
        Dictionary<string, decimal> balances = new Dictionary<string, decimal>
        {
            { "1001", 1500m }, { "1002", 250m }, { "1003", 0m }
        };

        static void Main()
        {
            using (ServiceHost host = new ServiceHost(new Cuentas()))
            {
                host.AddServiceEndpoint(typeof(ICuentas), new BasicHttpBinding(), "http://localhost:8090/Cuentas");
                host.Open();
                Console.WriteLine("Cuentas stand-in at http://localhost:8090/Cuentas. Press <ENTER> to stop.");
                Console.ReadLine();
            }
        }

        public void Transferencia(string origen, string destino, decimal monto)
        {
            lock (balances)
            {
                Account(origen);
                Account(destino);
                balances[origen] -= monto;
                balances[destino] += monto;
            }
        }

        public decimal Saldo(string cuenta)
        {
            lock (balances)
            {
                return Account(cuenta);
            }
        }

        decimal Account(string cuenta)
        {
            decimal balance;
            if (!balances.TryGetValue(cuenta, out balance))
            {
                throw new FaultException("Unknown account " + cuenta);
            }
            return balance;
        }
    }
}
