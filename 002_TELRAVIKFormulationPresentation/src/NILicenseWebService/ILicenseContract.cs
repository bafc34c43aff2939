namespace TELRAVIK.Formulation.Presentation.NILicenseWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NILicenseWebService.ILicenseContract")]
    public interface ILicenseContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseContract/Create", ReplyAction="http://tempuri.org/ILicenseContract/CreateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/ILicenseContract/CreateValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/ILicenseContract/CreateUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/ILicenseContract/CreateInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/ILicenseContract/CreateUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/ILicenseContract/CreateLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/ILicenseContract/CreateUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        void Create(TELRAVIK.Domain.Models.License license);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseContract/Create", ReplyAction="http://tempuri.org/ILicenseContract/CreateResponse")]
        System.Threading.Tasks.Task CreateAsync(TELRAVIK.Domain.Models.License license);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseContract/BlockLicense", ReplyAction="http://tempuri.org/ILicenseContract/BlockLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/ILicenseContract/BlockLicenseValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/ILicenseContract/BlockLicenseUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/ILicenseContract/BlockLicenseInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/ILicenseContract/BlockLicenseUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/ILicenseContract/BlockLicenseLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/ILicenseContract/BlockLicenseUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        void BlockLicense(int id, int userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseContract/BlockLicense", ReplyAction="http://tempuri.org/ILicenseContract/BlockLicenseResponse")]
        System.Threading.Tasks.Task BlockLicenseAsync(int id, int userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserId", ReplyAction="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdUnauthorizedAccessFaultExceptionFa" +
            "ult", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        void UpdateStatusByUserId(int id, TELRAVIK.Domain.Enums.LicenseStatusTypeEnum licenseStatusType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseContract/UpdateStatusByUserId", ReplyAction="http://tempuri.org/ILicenseContract/UpdateStatusByUserIdResponse")]
        System.Threading.Tasks.Task UpdateStatusByUserIdAsync(int id, TELRAVIK.Domain.Enums.LicenseStatusTypeEnum licenseStatusType);
    }
}
