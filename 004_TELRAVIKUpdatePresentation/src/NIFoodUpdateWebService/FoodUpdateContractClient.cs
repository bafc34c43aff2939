namespace TELRAVIK.Update.Presentation.NIFoodUpdateWebService {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FoodUpdateContractClient : System.ServiceModel.ClientBase<IFoodUpdateContract>, IFoodUpdateContract {
        
        public FoodUpdateContractClient() {
        }

        public FoodUpdateContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public FoodUpdateContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public FoodUpdateContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public FoodUpdateContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public TELRAVIK.Domain.Models.FoodUpdate DoBackup(TELRAVIK.Domain.Models.FoodUpdate foodBackup)
        {
            return base.Channel.DoBackup(foodBackup);
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> DoBackupAsync(TELRAVIK.Domain.Models.FoodUpdate foodBackup)
        {
            return base.Channel.DoBackupAsync(foodBackup);
        }

        public TELRAVIK.Domain.Models.FoodUpdate Get()
        {
            return base.Channel.Get();
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> GetAsync()
        {
            return base.Channel.GetAsync();
        }

        public TELRAVIK.Domain.Models.FoodUpdate GetVersion()
        {
            return base.Channel.GetVersion();
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> GetVersionAsync()
        {
            return base.Channel.GetVersionAsync();
        }
    }
}
