// Stand-in for the COM server F392FA1B-1348-4AAD-8A0E-F1B0FFE6A893 (ISLRemoteSecurity and
// ISLFolderManager), which is not on this machine. Compiled into the example and the tests,
// so the class is in the process as a registered COM server would be on its host.
// CheckSoftwareId is a licence check: it always refuses. The folder manager works on this
// machine's disk.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SLMessageRemote2;

namespace SLRemoteSecurityStub
{
    [Guid("F392FA1B-1348-4AAD-8A0E-F1B0FFE6A893")]
    public class SLRemoteSecurity : ISLRemoteSecurity, ISLFolderManager
    {
        public void CheckSoftwareId(string toMachine, UInt32 softwareId, out Int32 enabled)
        {
            enabled = 0;
        }

        public int GetFoldersList(string server, string folderPath, out string folderList)
        {
            folderList = String.Join("\n", Directory.GetDirectories(folderPath).Select(Path.GetFileName));
            return HR.S_OK;
        }

        public int GetFilesList(string server, string folderPath, string fileNameTemplate, out string filesList)
        {
            filesList = String.Join("\n", Directory.GetFiles(folderPath, fileNameTemplate).Select(Path.GetFileName));
            return HR.S_OK;
        }

        public int CreateFolder(string server, string folderPath)
        {
            Directory.CreateDirectory(folderPath);
            return HR.S_OK;
        }
    }
}
