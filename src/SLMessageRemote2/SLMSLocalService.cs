using System;

using System.ServiceModel;
using System.Security.Permissions;

using System.Runtime.InteropServices;

namespace SLMessageRemote2
{
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("66A2261E-F35B-4b42-92D7-F3E012593772")]
    [ProgId("SLMessageService2.SLMSLocalService")]
    public class SLMSLocalService : ISLMSLocalService
    {
        #region private members

        private SLMSLRemoteService remoteService;

        #endregion

        #region public functions

        public SLMSLocalService()
        {
            remoteService = new SLMSLRemoteService();
        }

        ~SLMSLocalService()
        {
            ReleaseService();
        }

        public int InitService()
        {
            if (!remoteService.Init())
                return HR.E_FAIL;
            
            return HR.S_OK;
        }

        public int ReleaseService()
        {
            remoteService.Release();
            return HR.S_OK;
        }

        public int GetRemotesCount(out int Count)
        {
            Count = remoteService.RemoteCount;
            return HR.S_OK;
        }
    
        public int GetMessagesCount(out int Count)
        {
            Count = remoteService.MessageCount;
            return HR.S_OK;
        }

        public int GetMessageText(out int Ok, out byte[] Message)
        {
            Ok = 0;
            Message = null;
            if (remoteService.GetMessageText(out Ok, out Message))
                return HR.S_OK;
            return HR.E_FAIL;
        }

        public int Connect(string server)
        {
            try
            {
                if (remoteService.Connect(server))
                    return HR.S_OK;
            }
            catch
            { }

            return HR.E_FAIL;
        }

        public int Disconnect(string server)
        {
            try
            {
                if (remoteService.Disconnect(server))
                    return HR.S_OK;
            }
            catch
            { }

            return HR.E_FAIL;
        }

        public int Send(out int Ok, string server, byte[] Message)
        {
            Ok = 0;
            try
            {
                if (remoteService.SendMessage(out Ok, server, Message))
                    return HR.S_OK;
            }
            catch
            { }

            return HR.E_FAIL;
        }

        public int CheckSoftwareId(string server, uint softwareId, out int enabled)
        {
            enabled = 0;
            try
            {
                return remoteService.CheckSoftwareId(server, softwareId, out enabled);
            }
            catch
            { }

            return HR.E_FAIL;
        }

        public int GetFoldersList(string server, string folderPath, out string folderList)
        {
            folderList = String.Empty;
            try
            {
                return remoteService.GetFoldersList(server, folderPath, out folderList);
            }
            catch
            { }

            return HR.E_FAIL;
        }
        
        public int GetFilesList(string server, string folderPath, string fileNameTemplate, out string filesList)
        {
            filesList = String.Empty;
            try
            {
                return remoteService.GetFilesList(server, folderPath, fileNameTemplate, out filesList);
            }
            catch
            { }

            return HR.E_FAIL;
        }

        public int CreateFolder(string server, string folderPath)
        {
            try
            {
                return remoteService.CreateFolder(server, folderPath);
            }
            catch
            { }

            return HR.E_FAIL;
        }

        #endregion
    }
}
