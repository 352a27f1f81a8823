using System.ServiceModel;
using System.Security.Permissions;

namespace SLMessageRemote2
{
    [ServiceContract()]
    internal interface ISLMSLRemoteService
    {
        [OperationContract]
        int AddClient();

        [OperationContract]
        int RemoveClient();

        [OperationContract]
        int Receive(out int Ok, byte[] Message);

        [OperationContract]
        int CheckSoftwareId(uint softwareId);

        [OperationContract]
        int GetFoldersList(string folderPath, out string folderList);

        [OperationContract]
        int GetFilesList(string folderPath, string fileNameTemplate, out string filesList);

        [OperationContract]
        int CreateFolder(string folderPath);
    }
}
