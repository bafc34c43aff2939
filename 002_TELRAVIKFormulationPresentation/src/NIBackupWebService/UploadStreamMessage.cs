namespace TELRAVIK.Formulation.Presentation.NIBackupWebService {
    /// <summary>
    /// Streamed request of IBackupContract.UploadBackup: the backup record travels in a header, the file as the body.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadStreamMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=false)]
    public class UploadStreamMessage {

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public TELRAVIK.Domain.Models.Backup Backup;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream Data;
    }

    /// <summary>
    /// Empty reply of IBackupContract.UploadBackup.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadBackupResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class UploadBackupResponse {
    }
}
