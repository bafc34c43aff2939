namespace TELRAVIK.Update.Presentation.NIApplicationUpdateWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NIApplicationUpdateWebService.IApplicationUpdateContract")]
    public interface IApplicationUpdateContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IApplicationUpdateContract/GetByApplicationType", ReplyAction="http://tempuri.org/IApplicationUpdateContract/GetByApplicationTypeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetByApplicationTypeValidationFaultExce" +
            "ptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetByApplicationTypeUnauthorizedAccessFa" +
            "ultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetByApplicationTypeInactiveUserFaultException" +
            "Fault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetByApplicationTypeUserDeletedFaultException" +
            "Fault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        System.IO.Stream GetByApplicationType(TELRAVIK.Domain.Enums.ApplicationEnum applicationType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IApplicationUpdateContract/GetByApplicationType", ReplyAction="http://tempuri.org/IApplicationUpdateContract/GetByApplicationTypeResponse")]
        System.Threading.Tasks.Task<System.IO.Stream> GetByApplicationTypeAsync(TELRAVIK.Domain.Enums.ApplicationEnum applicationType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IApplicationUpdateContract/GetVersion", ReplyAction="http://tempuri.org/IApplicationUpdateContract/GetVersionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetVersionValidationFaultExceptionFau" +
            "lt", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetVersionUnauthorizedAccessFaultExc" +
            "eptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetVersionInactiveUserFaultException" +
            "Fault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IApplicationUpdateContract/GetVersionUserDeletedFaultException" +
            "Fault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.ApplicationUpdate GetVersion(TELRAVIK.Domain.Enums.ApplicationEnum applicationType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IApplicationUpdateContract/GetVersion", ReplyAction="http://tempuri.org/IApplicationUpdateContract/GetVersionResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.ApplicationUpdate> GetVersionAsync(TELRAVIK.Domain.Enums.ApplicationEnum applicationType);
    }
}
