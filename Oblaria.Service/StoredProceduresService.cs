/*
 * Defines a WCF service contract with one operation, Nop, whose implementation accepts a string
 * and does nothing.
 */
using System.ServiceModel;

namespace Oblaria
{
    public class StoredProceduresService : IStoredProcedures
    {
        public void Nop(string s) { }

    }

    [wcf4sql]
    [ServiceContract(Namespace = "urn:oblaria:wcf2sql")]
    public interface IStoredProcedures
    {
        [OperationContract]
        void Nop(string s);
    }

}
