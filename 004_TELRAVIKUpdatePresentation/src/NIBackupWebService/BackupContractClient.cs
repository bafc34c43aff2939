namespace TELRAVIK.Update.Presentation.NIBackupWebService {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class BackupContractClient : System.ServiceModel.ClientBase<IBackupContract>, IBackupContract {
        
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
        UploadBackupResponse IBackupContract.UploadBackup(UploadStreamMessage request) {
            return base.Channel.UploadBackup(request);
        }
        
        public void UploadBackup(TELRAVIK.Domain.Models.Backup Backup, System.IO.Stream Data) {
            UploadStreamMessage inValue = new UploadStreamMessage();
            inValue.Backup = Backup;
            inValue.Data = Data;
            UploadBackupResponse retVal = ((IBackupContract)(this)).UploadBackup(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UploadBackupResponse> IBackupContract.UploadBackupAsync(UploadStreamMessage request) {
            return base.Channel.UploadBackupAsync(request);
        }
        
        public System.Threading.Tasks.Task<UploadBackupResponse> UploadBackupAsync(TELRAVIK.Domain.Models.Backup Backup, System.IO.Stream Data) {
            UploadStreamMessage inValue = new UploadStreamMessage();
            inValue.Backup = Backup;
            inValue.Data = Data;
            return ((IBackupContract)(this)).UploadBackupAsync(inValue);
        }
        
        public System.IO.Stream GetByUserId(TELRAVIK.Domain.Models.User user, TELRAVIK.Domain.Enums.BackupTypeEnum backupTypeEnum) {
            return base.Channel.GetByUserId(user, backupTypeEnum);
        }
        
        public System.Threading.Tasks.Task<System.IO.Stream> GetByUserIdAsync(TELRAVIK.Domain.Models.User user, TELRAVIK.Domain.Enums.BackupTypeEnum backupTypeEnum) {
            return base.Channel.GetByUserIdAsync(user, backupTypeEnum);
        }
    }
}
