namespace TELRAVIK.Formulation.Presentation.NINutritionalRestrictionsUpdateWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NINutritionalRestrictionsUpdateWebService.INutritionalRestrictionsUpdateContr" +
        "act")]
    public interface INutritionalRestrictionsUpdateContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackup", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupValidationFaultExcep" +
            "tionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupUnauthorizedAccessFaul" +
            "tExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupInactiveUserFaultExceptionFa" +
            "ult", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupUserBlockedFaultException" +
            "Fault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupLicenseFaultExceptionFau" +
            "lt", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupUserDeletedFaultExceptio" +
            "nFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        void DoBackup(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackup", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/DoBackupResponse")]
        System.Threading.Tasks.Task DoBackupAsync(TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersion", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionValidationFaultExc" +
            "eptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionUnauthorizedAccessFaul" +
            "tExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionInactiveUserFaultException" +
            "Fault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionUserBlockedFaultExcepti" +
            "onFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionLicenseFaultException" +
            "Fault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionUserDeletedFaultExce" +
            "ptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate GetLastVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersion", ReplyAction="http://tempuri.org/INutritionalRestrictionsUpdateContract/GetLastVersionResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.NutritionalRestrictionsUpdate> GetLastVersionAsync();
    }
}
