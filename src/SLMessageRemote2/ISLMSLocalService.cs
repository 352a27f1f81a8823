using System;
using System.Runtime.InteropServices;

namespace SLMessageRemote2
{
    // Service
    [Guid("45AA81D0-C6C0-4f87-A204-906C63AFF0DC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLMSLocalService
    {
        int InitService();
        int ReleaseService();

        int GetRemotesCount(out int Count);
        int GetMessagesCount(out int Count);
        int GetMessageText(out int Ok, [MarshalAs(UnmanagedType.SafeArray)] out byte[] Message);
        int Connect(string server);
        int Disconnect(string server);
        int Send(out int Ok, string server, [In] [MarshalAs(UnmanagedType.SafeArray)] byte[] Message);
        
        // SLRemoteSecurity local
        int CheckSoftwareId(string server, uint softwareId, out int enabled);

        // SLFolderManager local
        int GetFoldersList(string server, string folderPath, out string folderList);
        int GetFilesList(string server, string folderPath, string fileNameTemplate, out string filesList);
        int CreateFolder(string server, string folderPath);


    }

}
