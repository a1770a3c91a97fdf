/*
 * The back end host: opens the services on localhost from App.config and waits for Enter.
 */
using System;
using System.Configuration;
using System.Data.Services;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Backend
{
    class Host
    {
        static void Main()
        {
            ServiceHost[] hosts = { new ServiceHost(typeof(Oblaria.StoredProceduresService)), new ServiceHost(typeof(ZenmeVan.LinqService)) };
            foreach (ServiceHost host in hosts)
            {
                AddContractBehaviorAttributes(host);
                host.Open();
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                {
                    Console.WriteLine(endpoint.Address);
                }
            }
            // Mono's System.Data.Entity carries none of its resources: the stand-in supplies them.
            EntityResources.MissingResources.Supply();
            DataServiceHost adventureWorks = new DataServiceHost(typeof(IntroDataServices.AdventureWorks),
                new[] { new Uri(ConfigurationManager.AppSettings["AdventureWorks"]) });
            adventureWorks.Open();
            Console.WriteLine(ConfigurationManager.AppSettings["AdventureWorks"]);
            Console.WriteLine("Press <ENTER> to stop the services.");
            Console.ReadLine();
            foreach (ServiceHost host in hosts)
            {
                host.Close();
            }
            adventureWorks.Close();
        }

        // Mono does not add the IContractBehavior attributes of a contract interface (wcf4sql) to
        // the contract's behaviors, as .NET does, so they are added here.
        static void AddContractBehaviorAttributes(ServiceHost host)
        {
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
            {
                foreach (IContractBehavior behavior in endpoint.Contract.ContractType.GetCustomAttributes(typeof(IContractBehavior), true))
                {
                    if (!endpoint.Contract.Behaviors.Contains(behavior.GetType()))
                    {
                        endpoint.Contract.Behaviors.Add(behavior);
                    }
                }
            }
        }
    }
}
