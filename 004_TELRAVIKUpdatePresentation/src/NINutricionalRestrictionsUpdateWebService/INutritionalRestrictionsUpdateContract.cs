namespace TELRAVIK.Update.Presentation.NINutricionalRestrictionsUpdateWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NINutricionalRestrictionsUpdateWebService.INutritionalRestrictionsUpdateC" +
        "ontract")]
    public interface INutritionalRestrictionsUpdateContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackup", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupValidationFaultExc" +
            "eptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupUnauthorize" +
            "dAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupInactiveUserFaul" +
            "tExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupUserBlockedFaultE" +
            "xceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupLicenseFaultExceptionF" +
            "ault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupUserDeletedFaultEx" +
            "ceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        void DoBackup(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackup", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupResponse")]
        System.Threading.Tasks.Task DoBackupAsync(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersion", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionValidat" +
            "ionFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionUnaut" +
            "horizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionInactiveUs" +
            "erFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionUserBlockedF" +
            "aultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionLicenseFaultEx" +
            "ceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionUserDele" +
            "tedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate GetLastVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersion", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate> GetLastVersionAsync();
    }
}
