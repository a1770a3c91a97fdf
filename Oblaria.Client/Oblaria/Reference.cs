namespace Oblaria {
    using System;
    
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://Oblaria", ConfigurationName="Oblaria.ICuentas")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface ICuentas {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://Oblaria/ICuentas/Transferencia", ReplyAction="http://Oblaria/ICuentas/TransferenciaResponse")]
        void Transferencia(string origen, string destino, decimal monto);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://Oblaria/ICuentas/Saldo", ReplyAction="http://Oblaria/ICuentas/SaldoResponse")]
        decimal Saldo(string cuenta);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class CuentasClient : System.ServiceModel.ClientBase<ICuentas>, ICuentas {
        
        public CuentasClient() {
        }
        
        public CuentasClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CuentasClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CuentasClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CuentasClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void Transferencia(string origen, string destino, decimal monto) {
            base.Channel.Transferencia(origen, destino, monto);
        }
        
        public decimal Saldo(string cuenta) {
            return base.Channel.Saldo(cuenta);
        }
    }
}
