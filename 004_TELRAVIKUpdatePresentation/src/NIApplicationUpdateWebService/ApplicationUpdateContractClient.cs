namespace TELRAVIK.Update.Presentation.NIApplicationUpdateWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ApplicationUpdateContractClient : System.ServiceModel.ClientBase<TELRAVIK.Update.Presentation.NIApplicationUpdateWebService.IApplicationUpdateContract>, TELRAVIK.Update.Presentation.NIApplicationUpdateWebService.IApplicationUpdateContract {
        
        public ApplicationUpdateContractClient() {
        }
        
        public ApplicationUpdateContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ApplicationUpdateContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ApplicationUpdateContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ApplicationUpdateContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.IO.Stream GetByApplicationType(TELRAVIK.Domain.Enums.ApplicationEnum applicationType) {
            return base.Channel.GetByApplicationType(applicationType);
        }
        
        public System.Threading.Tasks.Task<System.IO.Stream> GetByApplicationTypeAsync(TELRAVIK.Domain.Enums.ApplicationEnum applicationType) {
            return base.Channel.GetByApplicationTypeAsync(applicationType);
        }
        
        public TELRAVIK.Domain.Models.ApplicationUpdate GetVersion(TELRAVIK.Domain.Enums.ApplicationEnum applicationType) {
            return base.Channel.GetVersion(applicationType);
        }
        
        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.ApplicationUpdate> GetVersionAsync(TELRAVIK.Domain.Enums.ApplicationEnum applicationType) {
            return base.Channel.GetVersionAsync(applicationType);
        }
    }
}
