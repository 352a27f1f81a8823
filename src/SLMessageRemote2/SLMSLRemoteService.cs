using System;
using System.Linq;
using System.Collections.Generic;

using System.ServiceModel;
using System.Security.Permissions;
using System.Threading;
using System.Diagnostics;

using System.IO;
using System.Runtime.InteropServices;

namespace SLMessageRemote2
{
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class SLMSLRemoteService : ISLMSLRemoteService
    {
        #region private members

        private const string s_defaultAddress = "localhost";
        private const string s_defaultHttpPort = ":8079";
        private const string s_defaultTcpPort = ":41051";

        private bool isInitialized;
        
        private string httpPort = s_defaultHttpPort;
        private string tcpPort = s_defaultTcpPort;
        private ReaderWriterLock remoteServicesLock;
        private List<RemoteServiceWrapper> remoteServices;

        private Semaphore semaphore;
        private Queue<byte[]> messageQueue;

        private ServiceHost serviceHost;

        private int remoteCount;

        #endregion

        #region private functions

        // The class registered for a CLSID: one loaded in this process where there is one
        // (where there is no COM, a COM server's class is found that way), else COM's.
        private static Type GetTypeFromCLSID(Guid clsid)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (Type type in assembly.GetTypes())
                        if (type.IsClass && !type.IsImport && type.GUID == clsid)
                            return type;
                }
                catch { }
            }
            return Type.GetTypeFromCLSID(clsid);
        }

        #endregion

        #region public functions

        public int RemoteCount { get { return remoteCount; } }
        public int MessageCount { get { lock (messageQueue) { return messageQueue.Count; } } }

        public SLMSLRemoteService()
        {
            isInitialized = false;

            semaphore = new Semaphore(0, 100000, "SLMSSemaphore");
            remoteServices = new List<RemoteServiceWrapper>();
            remoteServicesLock = new ReaderWriterLock();
            
            messageQueue = new Queue<byte[]>();

            serviceHost = null;
            remoteCount = 0;
        }

        public bool Init()
        {
            int step = 0;
            try
            {
                if (isInitialized)
                    return true;
                step = 1;

                string strTcpAddr = null, strHttpAddr = null;
                SLRegServiceLib.SLLocalMachineKey key = new SLRegServiceLib.SLLocalMachineKeyClass();
                key.Create("SLMessageServer2");

                try { key.QueryStringValue("NetTCP", out strTcpAddr); } catch {}
                if (String.IsNullOrEmpty(strTcpAddr))
                {
                    strTcpAddr = s_defaultAddress;
                    key.SetStringValue("NetTCP", strTcpAddr, 1);
                }

                try { key.QueryStringValue("HTTP", out strHttpAddr); } catch {}
                if (String.IsNullOrEmpty(strHttpAddr))
                {
                    strHttpAddr = s_defaultAddress;
                    key.SetStringValue("HTTP", strHttpAddr, 1);
                }

                step = 2;
                if (strTcpAddr.IndexOf(':') < 0)
                    strTcpAddr += s_defaultTcpPort;
                if (strHttpAddr.IndexOf(':') < 0)
                    strHttpAddr += s_defaultHttpPort;

                step = 3;
                tcpPort = strTcpAddr.Substring(strTcpAddr.IndexOf(':'));
                httpPort = strHttpAddr.Substring(strHttpAddr.IndexOf(':'));
                System.Diagnostics.Trace.WriteLine(String.Format("SLMessageServer2::Init with TcpPort={0} & HttpPort={1}", tcpPort, httpPort));

                step = 4;
                strTcpAddr = "net.tcp://" + strTcpAddr;
                strHttpAddr = "http://" + strHttpAddr;

                Uri[] baseAddresses = { new Uri(strTcpAddr), new Uri(strHttpAddr) };
                serviceHost = new ServiceHost(this, baseAddresses);

                step = 5;
                System.ServiceModel.NetTcpBinding netTcpBind = new System.ServiceModel.NetTcpBinding();
                netTcpBind.Security.Mode = SecurityMode.None;
                netTcpBind.ReaderQuotas.MaxArrayLength = 1000000;
                netTcpBind.ReaderQuotas.MaxBytesPerRead = 1000000;
                netTcpBind.ReaderQuotas.MaxStringContentLength = 1000000;
                netTcpBind.MaxReceivedMessageSize = 1000000;
                netTcpBind.MaxBufferSize = 1000000;
                serviceHost.AddServiceEndpoint(typeof(ISLMSLRemoteService), netTcpBind, strTcpAddr);

                step = 6;
                System.ServiceModel.WSHttpBinding httpBind = new System.ServiceModel.WSHttpBinding();
                httpBind.Security.Mode = SecurityMode.None;
                serviceHost.AddServiceEndpoint(typeof(ISLMSLRemoteService), httpBind, strHttpAddr);

                step = 7;
                serviceHost.Open();
                step = 9;

                isInitialized = true;
                return true;
            }
            catch (Exception e)
            {
                string strE = string.Format("Init SLMSLRemoteService - Exception '{0}' on step {1}", e.Message, step.ToString());
                System.Diagnostics.Trace.WriteLine(strE);
                System.Diagnostics.EventLog.WriteEntry("SLMessageServer2.SLMessageRemote2", strE, System.Diagnostics.EventLogEntryType.Error);
            }

            return false;
        }

        public void Release()
        {
            try
            {
                if (serviceHost != null && (serviceHost.State == CommunicationState.Created || serviceHost.State == CommunicationState.Opening || serviceHost.State == CommunicationState.Opened))
                    serviceHost.Close();
            }
            catch {}

            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                    r.Disconnect();
                remoteServices.Clear();
            }
            catch { }

            isInitialized = false;
        }

        public bool Connect(string server)
        {
            remoteServicesLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                    if (String.Compare(r.Server, server, true) == 0)
                        return true;
            }
            finally
            {
                remoteServicesLock.ReleaseReaderLock();
            }

            RemoteServiceWrapper add = new RemoteServiceWrapper(server, this.tcpPort, this.httpPort);
            if (!add.Connect())
                return false;
            remoteServicesLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                remoteServices.Add(add);
            }
            finally
            {
                remoteServicesLock.ReleaseWriterLock();
            }


            return true;
        }

        public bool Disconnect(string server)
        {
            RemoteServiceWrapper remove = null;
            remoteServicesLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                {
                    if (String.Compare(r.Server, server, true) == 0)
                    {
                        remove = r;
                        remoteServices.Remove(remove);
                        break;
                    }
                }
            }
            finally
            {
                remoteServicesLock.ReleaseWriterLock();
            }

            if (remove == null)
                return false;

            remove.Disconnect();
            return true;
        }

        public bool GetMessageText(out int Ok, out byte[] Message)
        {
            Message = null;
            Ok = 0;

            try
            {
                lock (messageQueue)
                {
                    Message = messageQueue.Dequeue();
                }
                Ok = 1;
                return true;
            }
            catch { }
            return false;
        }

        public bool SendMessage(out int Ok, string server, byte[] Message)
        {
            Ok = 0;
            RemoteServiceWrapper wrapper = null;
            remoteServicesLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                {
                    if (String.Compare(r.Server, server, true) == 0)
                    {
                        wrapper = r;
                        break;
                    }
                }
            }
            finally
            {
                remoteServicesLock.ReleaseReaderLock();
            }

            if (wrapper == null)
                return false;

            return wrapper.Receive(out Ok, Message);
        }

        public int CheckSoftwareId(string server, uint softwareId, out int enabled)
        {
            enabled = 0;
            RemoteServiceWrapper wrapper = null;
            remoteServicesLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                {
                    if (String.Compare(r.Server, server, true) == 0)
                    {
                        wrapper = r;
                        break;
                    }
                }
            }
            finally
            {
                remoteServicesLock.ReleaseReaderLock();
            }

            if (wrapper == null)
                return HR.E_FAIL;
            
            return wrapper.CheckSoftwareId(softwareId, out enabled);
        }

        public static bool IsLocalhost(string host)
        {
            try
            {
                System.Net.IPAddress[] hostIP = System.Net.Dns.GetHostAddresses(host);
                System.Net.IPAddress[] localIP = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

                foreach (System.Net.IPAddress hostip in hostIP)
                {
                    if (System.Net.IPAddress.IsLoopback(hostip))
                        return true;

                    foreach (System.Net.IPAddress localip in localIP)
                    {
                        if (hostip.Equals(localip))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }

        public int AddClient()
        {
            Interlocked.Increment(ref remoteCount);
            return HR.S_OK;
        }

        public int RemoveClient()
        {
            if (remoteCount > 0)
                Interlocked.Decrement(ref remoteCount);
            return HR.S_OK;
        }
        
        public int Receive(out int Ok, byte[] Message)
        {
            Ok = 1;
            try
            {
                lock (messageQueue)
                {
                    messageQueue.Enqueue(Message);     
                }
                semaphore.Release(1);
                return HR.S_OK;
            }
            catch
            { }

            return HR.E_FAIL;
        }

        public int CheckSoftwareId(uint softwareId)
        {
            object pObject = null;
            try
            {

                Guid CLSID_SLRemoteSecurity = new Guid("F392FA1B-1348-4AAD-8A0E-F1B0FFE6A893");

                Type type = GetTypeFromCLSID(CLSID_SLRemoteSecurity);
                pObject = Activator.CreateInstance(type);

                ISLRemoteSecurity checkCCM = pObject as ISLRemoteSecurity;

                Int32 enabled=0;
                checkCCM.CheckSoftwareId("127.0.0.1", softwareId, out enabled);
                return enabled;
            }
            catch { }
            finally
            {
                if (pObject != null && Marshal.IsComObject(pObject)) Marshal.ReleaseComObject(pObject);
            }

            return HR.S_OK;
        }

        public int GetFoldersList(string folderPath, out string folderList)
        {
            object pObject = null;
            folderList = String.Empty;

            try
            {
                Guid CLSID_SLRemoteSecurity = new Guid("F392FA1B-1348-4AAD-8A0E-F1B0FFE6A893");

                Type type = GetTypeFromCLSID(CLSID_SLRemoteSecurity);
                pObject = Activator.CreateInstance(type);

                ISLFolderManager manager = pObject as ISLFolderManager;
                
                manager.GetFoldersList("127.0.0.1", folderPath, out folderList);

                return HR.S_OK;
            }
            catch { }
            finally
            {
                if (pObject != null && Marshal.IsComObject(pObject)) Marshal.ReleaseComObject(pObject);
            }

            return HR.E_FAIL;
        }

        public int GetFilesList(string folderPath, string fileNameTemplate, out string filesList)
        {
            object pObject = null;
            filesList = String.Empty;

            try
            {
                Guid CLSID_SLRemoteSecurity = new Guid("F392FA1B-1348-4AAD-8A0E-F1B0FFE6A893");

                Type type = GetTypeFromCLSID(CLSID_SLRemoteSecurity);
                pObject = Activator.CreateInstance(type);

                ISLFolderManager manager = pObject as ISLFolderManager;
                
                manager.GetFilesList("127.0.0.1", folderPath, fileNameTemplate, out filesList);

                return HR.S_OK;
            }
            catch { }
            finally
            {
                if (pObject != null && Marshal.IsComObject(pObject)) Marshal.ReleaseComObject(pObject);
            }

            return HR.E_FAIL;
        }

        public int CreateFolder(string folderPath)
        {
            object pObject = null;

            try
            {
                Guid CLSID_SLRemoteSecurity = new Guid("F392FA1B-1348-4AAD-8A0E-F1B0FFE6A893");

                Type type = GetTypeFromCLSID(CLSID_SLRemoteSecurity);
                pObject = Activator.CreateInstance(type);

                ISLFolderManager manager = pObject as ISLFolderManager;
                
                manager.CreateFolder("127.0.0.1", folderPath);

                return HR.S_OK;
            }
            catch { }
            finally
            {
                if (pObject != null && Marshal.IsComObject(pObject)) Marshal.ReleaseComObject(pObject);
            }

            return HR.E_FAIL;
        }

        public int GetFoldersList(string server, string folderPath, out string folderList)
        {
            folderList = String.Empty;
            RemoteServiceWrapper wrapper = null;
            remoteServicesLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                    if (String.Compare(r.Server, server, true) == 0)
                    {
                        wrapper = r;
                        break;
                    }
            }
            finally
            {
                remoteServicesLock.ReleaseReaderLock();
            }

            if (wrapper == null)
                return HR.E_FAIL;

            return wrapper.GetFoldersList(folderPath, out folderList);
        }

        public int GetFilesList(string server, string folderPath, string fileNameTemplate, out string filesList)
        {
            filesList = String.Empty;
            RemoteServiceWrapper wrapper = null;
            remoteServicesLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                    if (String.Compare(r.Server, server, true) == 0)
                    {
                        wrapper = r;
                        break;
                    }
            }
            finally
            {
                remoteServicesLock.ReleaseReaderLock();
            }

            if (wrapper == null)
                return HR.E_FAIL;

            return wrapper.GetFilesList(folderPath, fileNameTemplate, out filesList);
        }

        public int CreateFolder(string server, string folderPath)
        {
            RemoteServiceWrapper wrapper = null;
            remoteServicesLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                foreach (RemoteServiceWrapper r in remoteServices)
                    if (String.Compare(r.Server, server, true) == 0)
                    {
                        wrapper = r;
                        break;
                    }
            }
            finally
            {
                remoteServicesLock.ReleaseReaderLock();
            }

            if (wrapper == null)
                return HR.E_FAIL;

            return wrapper.CreateFolder(folderPath);
        }

        #endregion
    }
}
