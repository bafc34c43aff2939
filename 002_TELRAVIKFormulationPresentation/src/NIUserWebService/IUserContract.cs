#pragma warning disable 1591

namespace TELRAVIK.Formulation.Presentation.NIUserWebService {
    
    /// <summary>
    /// ConfigurationName is the name a client endpoint's contract setting in the application
    /// configuration must match. Renaming the C# interface leaves this string as it is, but editing
    /// the string breaks the lookup for any endpoint that still names
    /// NIUserWebService.IUserContract.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="NIUserWebService.IUserContract")]
    public interface IUserContract {
        
        /// <summary>
        /// Create sends one User and receives a User. WCF dispatches messages by Action, so the
        /// Action and ReplyAction URIs must match the service's operation exactly; tempuri.org is
        /// the default contract namespace. Each FaultContract ties a fault Action to a detail type.
        /// Namespace is the default data contract namespace built from the CLR namespace of the
        /// exception types, and Name plus Namespace must match what the service serializes. If they
        /// do not match, the fault reaches the caller as a plain FaultException instead of
        /// FaultException of that detail type. These same six fault types are declared on every
        /// operation below.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/Create", ReplyAction="http://tempuri.org/IUserContract/CreateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/CreateValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/CreateUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/CreateInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/CreateUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/CreateLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/CreateUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.User Create(TELRAVIK.Domain.Models.User user);
        
        /// <summary>
        /// CreateAsync reuses Create's Action and ReplyAction, so it is not a second service
        /// operation and needs no fault list of its own. Any service fault shows up as an exception
        /// when the returned task is awaited, not when CreateAsync returns. Callers must therefore
        /// wrap the await, not just the call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/Create", ReplyAction="http://tempuri.org/IUserContract/CreateResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> CreateAsync(TELRAVIK.Domain.Models.User user);
        
        /// <summary>
        /// List returns an array of User. start, offset and search go to the service unchanged, so
        /// their meaning as bounds or filter is decided there, including what an empty or null
        /// search string means. Callers get a new array on each call, built from the reply message,
        /// so changes to it stay on the client.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/List", ReplyAction="http://tempuri.org/IUserContract/ListResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/ListValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/ListUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/ListInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/ListUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/ListLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/ListUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.User[] List(int start, int offset, string search);
        
        /// <summary>
        /// ListAsync sends the same List message with the same three arguments; the array arrives
        /// as the result of the awaited task.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/List", ReplyAction="http://tempuri.org/IUserContract/ListResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User[]> ListAsync(int start, int offset, string search);
        
        /// <summary>
        /// GetById sends only an int id and returns one User. What comes back for an id the service
        /// does not know is decided by the service, and UserDeletedFaultException is among the
        /// faults declared for this call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/GetById", ReplyAction="http://tempuri.org/IUserContract/GetByIdResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/GetByIdValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/GetByIdUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/GetByIdInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/GetByIdUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/GetByIdLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/GetByIdUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.User GetById(int id);
        
        /// <summary>
        /// GetByIdAsync is the awaited form of the same GetById operation and raises its faults
        /// when awaited.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/GetById", ReplyAction="http://tempuri.org/IUserContract/GetByIdResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> GetByIdAsync(int id);
        
        /// <summary>
        /// Delete passes the acting User in logged together with the id of the user to remove, so
        /// the service gets both in one message. The method is void but not one-way: a ReplyAction
        /// is set and IsOneWay is not. The call therefore still waits for a reply, and that reply
        /// is what lets a fault reach the caller.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/Delete", ReplyAction="http://tempuri.org/IUserContract/DeleteResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/DeleteValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/DeleteUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/DeleteInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/DeleteUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/DeleteLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/DeleteUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        void Delete(TELRAVIK.Domain.Models.User logged, int id);
        
        /// <summary>
        /// DeleteAsync completes when that reply arrives; the Task carries no value, only success
        /// or the fault exception.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/Delete", ReplyAction="http://tempuri.org/IUserContract/DeleteResponse")]
        System.Threading.Tasks.Task DeleteAsync(TELRAVIK.Domain.Models.User logged, int id);
        
        /// <summary>
        /// Update sends the whole User and returns a User. The returned instance is built from the
        /// reply message, so callers that keep using the object they passed in will not see any
        /// values the service changed.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/Update", ReplyAction="http://tempuri.org/IUserContract/UpdateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/UpdateValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/UpdateUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/UpdateInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/UpdateUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/UpdateLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/UpdateUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        TELRAVIK.Domain.Models.User Update(TELRAVIK.Domain.Models.User user);
        
        /// <summary>
        /// UpdateAsync shares Update's Action pair and hands back the reply's User through the
        /// task.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/Update", ReplyAction="http://tempuri.org/IUserContract/UpdateResponse")]
        System.Threading.Tasks.Task<TELRAVIK.Domain.Models.User> UpdateAsync(TELRAVIK.Domain.Models.User user);
        
        /// <summary>
        /// UpdatePassword takes the acting user, then the new password, then the old one. Both
        /// passwords are strings, so swapping them compiles without warning and only the service
        /// can notice. The string it returns is passed through exactly as the service sends it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/UpdatePassword", ReplyAction="http://tempuri.org/IUserContract/UpdatePasswordResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/UpdatePasswordValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/UpdatePasswordUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/UpdatePasswordInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/UpdatePasswordUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/UpdatePasswordLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/UpdatePasswordUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        string UpdatePassword(TELRAVIK.Domain.Models.User userLogged, string newPassword, string oldPassword);
        
        /// <summary>
        /// UpdatePasswordAsync keeps the same userLogged, newPassword, oldPassword order as the
        /// blocking form.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/UpdatePassword", ReplyAction="http://tempuri.org/IUserContract/UpdatePasswordResponse")]
        System.Threading.Tasks.Task<string> UpdatePasswordAsync(TELRAVIK.Domain.Models.User userLogged, string newPassword, string oldPassword);
        
        /// <summary>
        /// UpdateStatus sends an id and a StatusUserEnum value. The data contract serializer writes
        /// enums by member name, so client and service need matching members. A value one side does
        /// not define makes the message fail to serialize or deserialize. The fault list holds the
        /// same six types as the other operations; only the order differs, and attribute order has
        /// no effect.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/UpdateStatus", ReplyAction="http://tempuri.org/IUserContract/UpdateStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/UpdateStatusValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/UpdateStatusUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/UpdateStatusInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/UpdateStatusUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/UpdateStatusUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/UpdateStatusLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        void UpdateStatus(int id, TELRAVIK.Domain.Enums.StatusUserEnum status);
        
        /// <summary>
        /// UpdateStatusAsync sends the same id and status and yields a plain Task that completes on
        /// the reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/UpdateStatus", ReplyAction="http://tempuri.org/IUserContract/UpdateStatusResponse")]
        System.Threading.Tasks.Task UpdateStatusAsync(int id, TELRAVIK.Domain.Enums.StatusUserEnum status);
        
        /// <summary>
        /// ResetPassword is keyed by an email string rather than an id or a User. It is the only
        /// operation that also declares EmailFaultException, seven fault types in all, so code that
        /// handles faults here needs one more case than for the other calls.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/ResetPassword", ReplyAction="http://tempuri.org/IUserContract/ResetPasswordResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.ValidationFaultException), Action="http://tempuri.org/IUserContract/ResetPasswordValidationFaultExceptionFault", Name="ValidationFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UnauthorizedAccessFaultException), Action="http://tempuri.org/IUserContract/ResetPasswordUnauthorizedAccessFaultExceptionFault", Name="UnauthorizedAccessFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.InactiveUserFaultException), Action="http://tempuri.org/IUserContract/ResetPasswordInactiveUserFaultExceptionFault", Name="InactiveUserFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserBlockedFaultException), Action="http://tempuri.org/IUserContract/ResetPasswordUserBlockedFaultExceptionFault", Name="UserBlockedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.LicenseFaultException), Action="http://tempuri.org/IUserContract/ResetPasswordLicenseFaultExceptionFault", Name="LicenseFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.EmailFaultException), Action="http://tempuri.org/IUserContract/ResetPasswordEmailFaultExceptionFault", Name="EmailFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        [System.ServiceModel.FaultContractAttribute(typeof(TELRAVIK.Domain.Exceptions.FaultException.UserDeletedFaultException), Action="http://tempuri.org/IUserContract/ResetPasswordUserDeletedFaultExceptionFault", Name="UserDeletedFaultException", Namespace="http://schemas.datacontract.org/2004/07/TELRAVIK.Domain.Exceptions.FaultException")]
        void ResetPassword(string email);
        
        /// <summary>
        /// ResetPasswordAsync sends the same single email argument, and EmailFaultException
        /// surfaces on await like the rest.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserContract/ResetPassword", ReplyAction="http://tempuri.org/IUserContract/ResetPasswordResponse")]
        System.Threading.Tasks.Task ResetPasswordAsync(string email);
    }
}

#pragma warning restore 1591
