using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SLMessageRemote2
{
    [ComImport]
    [SuppressUnmanagedCodeSecurity]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CD2EC6FA-989A-4f94-8D8C-E55FE25CDCBF")]
    public interface ISLFolderManager
    {
        int GetFoldersList(string server, string folderPath, out string folderList);

        int GetFilesList(string server, string folderPath, string fileNameTemplate, out string filesList);

        int CreateFolder(string server, string folderPath);
    }
}
