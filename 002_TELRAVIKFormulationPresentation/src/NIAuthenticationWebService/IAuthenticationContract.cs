namespace TELRAVIK.Formulation.Presentation.NIAuthenticationWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NIAuthenticationWebService.IAuthenticationContract")]
    public interface IAuthenticationContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthenticationContract/Login", ReplyAction="http://tempuri.org/IAuthenticationContract/LoginResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IAuthenticationContract/LoginValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IAuthenticationContract/LoginUnauthorizedAccessFaultExceptionF" +
            "ault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IAuthenticationContract/LoginInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IAuthenticationContract/LoginUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IAuthenticationContract/LoginLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IAuthenticationContract/LoginUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.User Login(string username, string password, TELRAVIK.Domain.Enums.ApplicationEnum application, string serialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthenticationContract/Login", ReplyAction="http://tempuri.org/IAuthenticationContract/LoginResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> LoginAsync(string username, string password, TELRAVIK.Domain.Enums.ApplicationEnum application, string serialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthenticationContract/ResetPassword", ReplyAction="http://tempuri.org/IAuthenticationContract/ResetPasswordResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IAuthenticationContract/ResetPasswordValidationFaultExceptionFau" +
            "lt", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IAuthenticationContract/ResetPasswordUnauthorizedAccessFaultExc" +
            "eptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IAuthenticationContract/ResetPasswordInactiveUserFaultException" +
            "Fault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IAuthenticationContract/ResetPasswordUserBlockedFaultException" +
            "Fault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IAuthenticationContract/ResetPasswordLicenseFaultExceptionFaul" +
            "t", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.EmailFaultException), Action="http://tempuri.org/IAuthenticationContract/ResetPasswordEmailFaultExceptionFault" +
            "", Name="EmailFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IAuthenticationContract/ResetPasswordUserDeletedFaultExce" +
            "ptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        void ResetPassword(string email, TELRAVIK.Domain.Enums.ApplicationEnum application);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthenticationContract/ResetPassword", ReplyAction="http://tempuri.org/IAuthenticationContract/ResetPasswordResponse")]
        System.Threading.Tasks.Task ResetPasswordAsync(string email, TELRAVIK.Domain.Enums.ApplicationEnum application);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPassword", ReplyAction="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordValidationFaultE" +
            "xceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordUnauthorizedAccess" +
            "FaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordInactiveUserFault" +
            "ExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordUserBlockedFault" +
            "ExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordLicenseFaultExce" +
            "ptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordUserDeletedFault" +
            "ExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        void UpdateBlockedByPassword(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPassword", ReplyAction="http://tempuri.org/IAuthenticationContract/UpdateBlockedByPasswordResponse")]
        System.Threading.Tasks.Task UpdateBlockedByPasswordAsync(int id);
    }
}
