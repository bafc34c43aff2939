namespace TELRAVIK.Update.Presentation.NIBackupWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NIBackupWebService.IBackupContract")]
    public interface IBackupContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupContract/UploadBackup", ReplyAction="http://tempuri.org/IBackupContract/UploadBackupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IBackupContract/UploadBackupValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IBackupContract/UploadBackupUnauthorizedAccessFaultExceptionF" +
            "ault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IBackupContract/UploadBackupInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IBackupContract/UploadBackupUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IBackupContract/UploadBackupLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IBackupContract/UploadBackupUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        TELRAVIK.Update.Presentation.NIBackupWebService.UploadBackupResponse UploadBackup(TELRAVIK.Update.Presentation.NIBackupWebService.UploadStreamMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupContract/UploadBackup", ReplyAction="http://tempuri.org/IBackupContract/UploadBackupResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Update.Presentation.NIBackupWebService.UploadBackupResponse> UploadBackupAsync(TELRAVIK.Update.Presentation.NIBackupWebService.UploadStreamMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupContract/GetByUserId", ReplyAction="http://tempuri.org/IBackupContract/GetByUserIdResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IBackupContract/GetByUserIdValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IBackupContract/GetByUserIdUnauthorizedAccessFaultExceptionFaul" +
            "t", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IBackupContract/GetByUserIdInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IBackupContract/GetByUserIdUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IBackupContract/GetByUserIdLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IBackupContract/GetByUserIdUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        System.IO.Stream GetByUserId(TELRAVIK.Domain.Models.User user, TELRAVIK.Domain.Enums.BackupTypeEnum backupTypeEnum);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupContract/GetByUserId", ReplyAction="http://tempuri.org/IBackupContract/GetByUserIdResponse")]
        System.Threading.Tasks.Task<System.IO.Stream> GetByUserIdAsync(TELRAVIK.Domain.Models.User user, TELRAVIK.Domain.Enums.BackupTypeEnum backupTypeEnum);
    }
}
