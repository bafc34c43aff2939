namespace TELRAVIK.Update.Presentation.NINutricionalRestrictionsUpdateWebService {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NutritionalRestrictionsUpdateContractClient : System.ServiceModel.ClientBase<INutritionalRestrictionsUpdateContract>, INutritionalRestrictionsUpdateContract {
        
        public NutritionalRestrictionsUpdateContractClient() {
        }

        public NutritionalRestrictionsUpdateContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public NutritionalRestrictionsUpdateContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public NutritionalRestrictionsUpdateContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public NutritionalRestrictionsUpdateContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public void DoBackup(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate)
        {
            base.Channel.DoBackup(nutritionalRestrictionsUpdate);
        }

        public System.Threading.Tasks.Task DoBackupAsync(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate)
        {
            return base.Channel.DoBackupAsync(nutritionalRestrictionsUpdate);
        }

        public TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate GetLastVersion()
        {
            return base.Channel.GetLastVersion();
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate> GetLastVersionAsync()
        {
            return base.Channel.GetLastVersionAsync();
        }
    }
}
