namespace TELRAVIK.Formulation.Presentation.NINutritionalRestrictionsUpdateWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class NutritionalRestrictionsUpdateContractClient : System.ServiceModel.ClientBase<TELRAVIK.Formulation.Presentation.NINutritionalRestrictionsUpdateWebService.INutritionalRestrictionsUpdateContract>, TELRAVIK.Formulation.Presentation.NINutritionalRestrictionsUpdateWebService.INutritionalRestrictionsUpdateContract {
        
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
        
        public void DoBackup(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate) {
            base.Channel.DoBackup(nutritionalRestrictionsUpdate);
        }
        
        public System.Threading.Tasks.Task DoBackupAsync(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate) {
            return base.Channel.DoBackupAsync(nutritionalRestrictionsUpdate);
        }
        
        public TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate GetLastVersion() {
            return base.Channel.GetLastVersion();
        }
        
        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate> GetLastVersionAsync() {
            return base.Channel.GetLastVersionAsync();
        }
    }
}

namespace TELRAVIK.Formulation.Presentation.NIUserWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class UserContractClient : System.ServiceModel.ClientBase<TELRAVIK.Formulation.Presentation.NIUserWebService.IUserContract>, TELRAVIK.Formulation.Presentation.NIUserWebService.IUserContract {
        
        public UserContractClient() {
        }
        
        public UserContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UserContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UserContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UserContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public TELRAVIK.Domain.Models.User Create(TELRAVIK.Domain.Models.User user) {
            return base.Channel.Create(user);
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> CreateAsync(TELRAVIK.Domain.Models.User user) {
            return base.Channel.CreateAsync(user);
        }

        public TELRAVIK.Domain.Models.User[] List(int start, int offset, string search) {
            return base.Channel.List(start, offset, search);
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User[]> ListAsync(int start, int offset, string search) {
            return base.Channel.ListAsync(start, offset, search);
        }

        public TELRAVIK.Domain.Models.User GetById(int id) {
            return base.Channel.GetById(id);
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> GetByIdAsync(int id) {
            return base.Channel.GetByIdAsync(id);
        }

        public void Delete(TELRAVIK.Domain.Models.User logged, int id) {
            base.Channel.Delete(logged, id);
        }

        public System.Threading.Tasks.Task DeleteAsync(TELRAVIK.Domain.Models.User logged, int id) {
            return base.Channel.DeleteAsync(logged, id);
        }

        public TELRAVIK.Domain.Models.User Update(TELRAVIK.Domain.Models.User user) {
            return base.Channel.Update(user);
        }

        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> UpdateAsync(TELRAVIK.Domain.Models.User user) {
            return base.Channel.UpdateAsync(user);
        }

        public string UpdatePassword(TELRAVIK.Domain.Models.User userLogged, string newPassword, string oldPassword) {
            return base.Channel.UpdatePassword(userLogged, newPassword, oldPassword);
        }

        public System.Threading.Tasks.Task<string> UpdatePasswordAsync(TELRAVIK.Domain.Models.User userLogged, string newPassword, string oldPassword) {
            return base.Channel.UpdatePasswordAsync(userLogged, newPassword, oldPassword);
        }

        public void UpdateStatus(int id, TELRAVIK.Domain.Enums.StatusUserEnum status) {
            base.Channel.UpdateStatus(id, status);
        }

        public System.Threading.Tasks.Task UpdateStatusAsync(int id, TELRAVIK.Domain.Enums.StatusUserEnum status) {
            return base.Channel.UpdateStatusAsync(id, status);
        }

        public void ResetPassword(string email) {
            base.Channel.ResetPassword(email);
        }

        public System.Threading.Tasks.Task ResetPasswordAsync(string email) {
            return base.Channel.ResetPasswordAsync(email);
        }
    }
}

namespace TELRAVIK.Formulation.Presentation.NILicenseWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class LicenseContractClient : System.ServiceModel.ClientBase<TELRAVIK.Formulation.Presentation.NILicenseWebService.ILicenseContract>, TELRAVIK.Formulation.Presentation.NILicenseWebService.ILicenseContract {
        
        public LicenseContractClient() {
        }
        
        public LicenseContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LicenseContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void Create(TELRAVIK.Domain.Models.License license) {
            base.Channel.Create(license);
        }
        
        public System.Threading.Tasks.Task CreateAsync(TELRAVIK.Domain.Models.License license) {
            return base.Channel.CreateAsync(license);
        }
        
        public void BlockLicense(int id, int userId) {
            base.Channel.BlockLicense(id, userId);
        }
        
        public System.Threading.Tasks.Task BlockLicenseAsync(int id, int userId) {
            return base.Channel.BlockLicenseAsync(id, userId);
        }
        
        public void UpdateStatusByUserId(int id, TELRAVIK.Domain.Enums.LicenseStatusTypeEnum licenseStatusType) {
            base.Channel.UpdateStatusByUserId(id, licenseStatusType);
        }
        
        public System.Threading.Tasks.Task UpdateStatusByUserIdAsync(int id, TELRAVIK.Domain.Enums.LicenseStatusTypeEnum licenseStatusType) {
            return base.Channel.UpdateStatusByUserIdAsync(id, licenseStatusType);
        }
    }
}

namespace TELRAVIK.Formulation.Presentation.NIFoodUpdateWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class FoodUpdateContractClient : System.ServiceModel.ClientBase<TELRAVIK.Formulation.Presentation.NIFoodUpdateWebService.IFoodUpdateContract>, TELRAVIK.Formulation.Presentation.NIFoodUpdateWebService.IFoodUpdateContract {
        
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
        
        public TELRAVIK.Domain.Models.FoodUpdate DoBackup(TELRAVIK.Domain.Models.FoodUpdate foodBackup) {
            return base.Channel.DoBackup(foodBackup);
        }
        
        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> DoBackupAsync(TELRAVIK.Domain.Models.FoodUpdate foodBackup) {
            return base.Channel.DoBackupAsync(foodBackup);
        }
        
        public TELRAVIK.Domain.Models.FoodUpdate Get() {
            return base.Channel.Get();
        }
        
        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> GetAsync() {
            return base.Channel.GetAsync();
        }
        
        public TELRAVIK.Domain.Models.FoodUpdate GetVersion() {
            return base.Channel.GetVersion();
        }
        
        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> GetVersionAsync() {
            return base.Channel.GetVersionAsync();
        }
    }
}

namespace TELRAVIK.Formulation.Presentation.NIBackupWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class BackupContractClient : System.ServiceModel.ClientBase<TELRAVIK.Formulation.Presentation.NIBackupWebService.IBackupContract>, TELRAVIK.Formulation.Presentation.NIBackupWebService.IBackupContract {
        
        public BackupContractClient() {
        }
        
        public BackupContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public BackupContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public BackupContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public BackupContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadBackupResponse TELRAVIK.Formulation.Presentation.NIBackupWebService.IBackupContract.UploadBackup(TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadStreamMessage request) {
            return base.Channel.UploadBackup(request);
        }
        
        public void UploadBackup(TELRAVIK.Domain.Models.Backup Backup, System.IO.Stream Data) {
            TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadStreamMessage inValue = new TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadStreamMessage();
            inValue.Backup = Backup;
            inValue.Data = Data;
            TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadBackupResponse retVal = ((TELRAVIK.Formulation.Presentation.NIBackupWebService.IBackupContract)(this)).UploadBackup(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadBackupResponse> TELRAVIK.Formulation.Presentation.NIBackupWebService.IBackupContract.UploadBackupAsync(TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadStreamMessage request) {
            return base.Channel.UploadBackupAsync(request);
        }
        
        public System.Threading.Tasks.Task<TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadBackupResponse> UploadBackupAsync(TELRAVIK.Domain.Models.Backup Backup, System.IO.Stream Data) {
            TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadStreamMessage inValue = new TELRAVIK.Formulation.Presentation.NIBackupWebService.UploadStreamMessage();
            inValue.Backup = Backup;
            inValue.Data = Data;
            return ((TELRAVIK.Formulation.Presentation.NIBackupWebService.IBackupContract)(this)).UploadBackupAsync(inValue);
        }
        
        public System.IO.Stream GetByUserId(TELRAVIK.Domain.Models.User user, TELRAVIK.Domain.Enums.BackupTypeEnum backupTypeEnum) {
            return base.Channel.GetByUserId(user, backupTypeEnum);
        }
        
        public System.Threading.Tasks.Task<System.IO.Stream> GetByUserIdAsync(TELRAVIK.Domain.Models.User user, TELRAVIK.Domain.Enums.BackupTypeEnum backupTypeEnum) {
            return base.Channel.GetByUserIdAsync(user, backupTypeEnum);
        }
    }
}

namespace TELRAVIK.Formulation.Presentation.NIAuthenticationWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AuthenticationContractClient : System.ServiceModel.ClientBase<TELRAVIK.Formulation.Presentation.NIAuthenticationWebService.IAuthenticationContract>, TELRAVIK.Formulation.Presentation.NIAuthenticationWebService.IAuthenticationContract {
        
        public AuthenticationContractClient() {
        }
        
        public AuthenticationContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AuthenticationContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AuthenticationContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AuthenticationContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public TELRAVIK.Domain.Models.User Login(string username, string password, TELRAVIK.Domain.Enums.ApplicationEnum application, string serialNumber) {
            return base.Channel.Login(username, password, application, serialNumber);
        }
        
        public System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> LoginAsync(string username, string password, TELRAVIK.Domain.Enums.ApplicationEnum application, string serialNumber) {
            return base.Channel.LoginAsync(username, password, application, serialNumber);
        }
        
        public void ResetPassword(string email, TELRAVIK.Domain.Enums.ApplicationEnum application) {
            base.Channel.ResetPassword(email, application);
        }
        
        public System.Threading.Tasks.Task ResetPasswordAsync(string email, TELRAVIK.Domain.Enums.ApplicationEnum application) {
            return base.Channel.ResetPasswordAsync(email, application);
        }
        
        public void UpdateBlockedByPassword(int id) {
            base.Channel.UpdateBlockedByPassword(id);
        }
        
        public System.Threading.Tasks.Task UpdateBlockedByPasswordAsync(int id) {
            return base.Channel.UpdateBlockedByPasswordAsync(id);
        }
    }
}

namespace TELRAVIK.Formulation.Presentation.NIApplicationUpdateWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ApplicationUpdateContractClient : System.ServiceModel.ClientBase<TELRAVIK.Formulation.Presentation.NIApplicationUpdateWebService.IApplicationUpdateContract>, TELRAVIK.Formulation.Presentation.NIApplicationUpdateWebService.IApplicationUpdateContract {
        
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
