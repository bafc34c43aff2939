namespace TELRAVIK.Update.Presentation.NIFoodUpdateWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NIFoodUpdateWebService.IFoodUpdateContract")]
    public interface IFoodUpdateContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFoodUpdateContract/DoBackup", ReplyAction="http://tempuri.org/IFoodUpdateContract/DoBackupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IFoodUpdateContract/DoBackupValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IFoodUpdateContract/DoBackupUnauthorizedAccessFaultException" +
            "Fault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IFoodUpdateContract/DoBackupInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IFoodUpdateContract/DoBackupUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.FoodUpdate DoBackup(TELRAVIK.Domain.Models.FoodUpdate foodBackup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFoodUpdateContract/DoBackup", ReplyAction="http://tempuri.org/IFoodUpdateContract/DoBackupResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> DoBackupAsync(TELRAVIK.Domain.Models.FoodUpdate foodBackup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFoodUpdateContract/Get", ReplyAction="http://tempuri.org/IFoodUpdateContract/GetResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetUnauthorizedAccessFaultExceptionFaul" +
            "t", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.FoodUpdate Get();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFoodUpdateContract/Get", ReplyAction="http://tempuri.org/IFoodUpdateContract/GetResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> GetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFoodUpdateContract/GetVersion", ReplyAction="http://tempuri.org/IFoodUpdateContract/GetVersionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetVersionValidationFaultExceptionFault" +
            "", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetVersionUnauthorizedAccessFaultEx" +
            "ceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetVersionInactiveUserFaultExceptionFau" +
            "lt", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IFoodUpdateContract/GetVersionUserDeletedFaultExceptionF" +
            "ault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/NI.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.FoodUpdate GetVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFoodUpdateContract/GetVersion", ReplyAction="http://tempuri.org/IFoodUpdateContract/GetVersionResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.FoodUpdate> GetVersionAsync();
    }
}
