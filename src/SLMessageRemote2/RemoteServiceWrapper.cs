using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Diagnostics;
using System.Security;

namespace SLMessageRemote2
{
    class RemoteServiceWrapper
    {
        #region private members

        private ChannelFactory<ISLMSLRemoteService> factory;
        private ISLMSLRemoteService remoteService;
        private ReaderWriterLock remoteServiceLock;
        
        private string server;
        private string localTcpPort;
        private string localHttpPort;
        private int clientCount;
        private volatile bool isConnected;

        #endregion

        #region public functions

        public string Server { get { return server; } }

        public RemoteServiceWrapper(string remoteServer, string tcpPort, string httpPort)
        {
            isConnected = false;
            remoteService = null;
            remoteServiceLock = new ReaderWriterLock();
            factory = null;

            server = remoteServer;
            localTcpPort = tcpPort;
            localHttpPort = httpPort;
            clientCount = 0;
        }

        public bool IsConnected()
        {
            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if(!isConnected)
                    return isConnected;

                if (factory == null || (factory.State != CommunicationState.Opened && factory.State != CommunicationState.Opening))
                    isConnected = false;

                return isConnected;
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }
        }

        private string CheckPort(string address, string defaultPort)
        {
            for (int i = address.Length; i > 0; )
            {
                Char c = address[--i];
                if (':' == c)
                    return address;
                if (c < '0' || c > '9')
                    break;
            }
            return address + defaultPort;
        }

        private bool ConnectTCP(string address)
        {
            remoteServiceLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                try
                {
                    System.ServiceModel.NetTcpBinding netTcpBind = new System.ServiceModel.NetTcpBinding();
                    netTcpBind.Security.Mode = SecurityMode.None;

                    address = CheckPort(address, localTcpPort);
                    factory = new ChannelFactory<ISLMSLRemoteService>(netTcpBind, address);
                    factory.Open();

                    remoteService = factory.CreateChannel();
                    remoteService.AddClient();
                    Interlocked.Increment(ref clientCount);

                    isConnected = true;
                    System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::ConnectTCP to '{0}' was connected succesfully", address));
                    return true;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::ConnectTCP to '{0}' was ERROR : {1}", address, e.Message));
                }
            }
            finally
            {
                remoteServiceLock.ReleaseWriterLock();
            }

            Disconnect();
            return false;
        }

        private bool ConnectHTTP(string address)
        {
            remoteServiceLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                try
                {
                    System.ServiceModel.WSHttpBinding httpBind = new System.ServiceModel.WSHttpBinding();
                    httpBind.Security.Mode = SecurityMode.None;


                    address = CheckPort(address, localHttpPort);
                    factory = new ChannelFactory<ISLMSLRemoteService>(httpBind, address);
                    factory.Open();

                    remoteService = factory.CreateChannel();
                    remoteService.AddClient();
                    Interlocked.Increment(ref clientCount);

                    isConnected = true;
                    System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::ConnectHTTP to '{0}' was connected succesfully", address));
                    return true;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::ConnectHTTP to '{0}' was ERROR : {1}", address, e.Message));
                }
            }
            finally
            {
                remoteServiceLock.ReleaseWriterLock();
            }

            Disconnect();
            return false;
        }

        public bool Connect()
        {
            Disconnect();
            if (server.Length > 10 && String.Compare(server, 0, "net.tcp://", 0, 10, true) == 0)
                return ConnectTCP(server);
            if (server.Length > 7 && String.Compare(server, 0, "http://", 0, 7, true) == 0)
                return ConnectHTTP(server);

            return ConnectTCP("net.tcp://" + server) || ConnectHTTP("http://" + server);
        }

        public void Disconnect()
        {
            remoteServiceLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                isConnected = false;
                if (remoteService != null)
                {
                    for (int i = 0; i < clientCount; i++)
                    {
                        try
                        {
                            remoteService.RemoveClient();
                        }
                        catch { } 
                    }
                    clientCount = 0;
                    remoteService = null;
                }

                if (factory != null)
                {
                    try
                    {
                        factory.Close();
                    }
                    catch { }
                    factory = null;
                }
            }
            finally
            {
                remoteServiceLock.ReleaseWriterLock();
            }
        }

        public bool AddClient()
        {
            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (remoteService == null)
                    return false;

                remoteService.AddClient();
                Interlocked.Increment(ref clientCount);
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::AddClient ERROR : {0}", e.Message));
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }

            return false;
        }

        public bool RemoveClient()
        {
            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (remoteService == null || clientCount <= 0)
                    return false;

                remoteService.RemoveClient();
                Interlocked.Decrement(ref clientCount);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::RemoveClient ERROR : {0}", e.Message));
                return false;
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }

            if (clientCount == 0)
                Disconnect();

            return true;
        }
        
        private bool TryReceive(out int Ok, byte[] Message)
        {
            Ok = 0;
            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (remoteService == null)
                    return false;

                remoteService.Receive(out Ok, Message);

                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::TrySendMessage to remote server '{0}' ERROR : '{1}'", server, e.Message));
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }

            return false;
        }

        public bool Receive(out int Ok, byte[] Message)
        {
            if(TryReceive(out Ok, Message))
                return true;

            if(!Connect())
                return false;

            return TryReceive(out Ok, Message);
        }

        private int TryCheckSoftwareId(uint softwareId, out int enabled)
        {
            enabled = 0;
            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (remoteService == null)
                    return HR.E_FAIL;

                enabled = remoteService.CheckSoftwareId(softwareId);
                return HR.S_OK;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::TryCheckSoftwareId from remote serve '{0}' ERROR : '{1}'", server, e.Message));
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }

            return HR.E_FAIL;
        }

        public int CheckSoftwareId(uint softwareId, out int enabled)
        {
            if (TryCheckSoftwareId(softwareId, out enabled) == HR.S_OK)
                return HR.S_OK;

            if (!Connect())
                return HR.E_FAIL;

            return TryCheckSoftwareId(softwareId, out enabled);
        }

        private int TryGetFoldersList(string folderPath, out string folderList)
        {
            folderList = String.Empty;

            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (remoteService == null)
                    return HR.E_FAIL;

                return remoteService.GetFoldersList(folderPath, out folderList);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::TryGetFoldersList ERROR : {0}", e.Message));
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }

            return HR.E_FAIL;
        }

        public int GetFoldersList(string folderPath, out string folderList)
        {
            if (TryGetFoldersList(folderPath, out folderList) == HR.S_OK)
                return HR.S_OK;

            if (!Connect())
                return HR.E_FAIL;

            return TryGetFoldersList(folderPath, out folderList);
        }

        private int TryGetFilesList(string folderPath, string fileNameTemplate, out string filesList)
        {
            filesList = String.Empty;

            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (remoteService == null)
                    return HR.E_FAIL;

                return remoteService.GetFilesList(folderPath, fileNameTemplate, out filesList);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::TryGetFilesList ERROR : {0}", e.Message));
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }

            return HR.E_FAIL;
        }

        public int GetFilesList(string folderPath, string fileNameTemplate, out string filesList)
        {
            if (TryGetFilesList(folderPath, fileNameTemplate, out filesList) == HR.S_OK)
                return HR.S_OK;

            if (!Connect())
                return HR.E_FAIL;

            return TryGetFilesList(folderPath, fileNameTemplate, out filesList);
        }

        private int TryCreateFolder(string folderPath)
        {
            remoteServiceLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (remoteService == null)
                    return HR.E_FAIL;

                return remoteService.CreateFolder(folderPath);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::TryCreateFolder ERROR : {0}", e.Message));
            }
            finally
            {
                remoteServiceLock.ReleaseReaderLock();
            }

            return HR.E_FAIL;
        }
        public int CreateFolder(string folderPath)
        {
            if (TryCreateFolder(folderPath) == HR.S_OK)
                return HR.S_OK;

            if (!Connect())
                return HR.E_FAIL;

            return TryCreateFolder(folderPath);
        }

        #endregion
    }
}
