using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace SLMessageRemote2.Tests
{
    // One class: the tests share ports, so they run one after another. Each service
    // connects to itself ("localhost" takes its own port), which makes it its own peer.
    public class SLMSLocalServiceTests
    {
        static SLMSLocalServiceTests()
        {
            // Under Mono, LocalMachine lives in files: keep the tests' values out of the machine's.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "SLMessageRemote2Tests"));
        }

        private static SLMSLocalService Start(string tcp, string http)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SLMessageServer2"))
            {
                key.DeleteValue("NetTCP", false);
                key.DeleteValue("HTTP", false);
                if (tcp != null)
                    key.SetValue("NetTCP", tcp);
                if (http != null)
                    key.SetValue("HTTP", http);
            }
            SLMSLocalService service = new SLMSLocalService();
            Assert.Equal(HR.S_OK, service.InitService());
            return service;
        }

        private static void AssertSent(SLMSLocalService service, string server, string text)
        {
            int ok;
            Assert.Equal(HR.S_OK, service.Connect(server));
            Assert.Equal(HR.S_OK, service.Send(out ok, server, Encoding.UTF8.GetBytes(text)));
            Assert.Equal(1, ok);
        }

        [Fact]
        public void ListensOnRegistryPortsAndStops()
        {
            SLMSLocalService service = Start("localhost:41071", "localhost:8071");
            Assert.Equal(HR.E_FAIL, new SLMSLocalService().InitService());
            AssertSent(service, "net.tcp://localhost:41071", "tcp");
            AssertSent(service, "http://localhost:8071", "http");
            Assert.Equal(HR.S_OK, service.ReleaseService());

            service = Start("localhost:41071", "localhost:8071");
            service.ReleaseService();
        }

        [Fact]
        public void WritesDefaultAddressAndListensOnDefaultPorts()
        {
            SLMSLocalService service = Start(null, null);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SLMessageServer2"))
                {
                    Assert.Equal("localhost", key.GetValue("NetTCP"));
                    Assert.Equal("localhost", key.GetValue("HTTP"));
                }
                AssertSent(service, "net.tcp://localhost:41051", "tcp");
                AssertSent(service, "http://localhost:8079", "http");
            }
            finally
            {
                service.ReleaseService();
            }
        }

        [Fact]
        public void SendsAndReadsMessagesOldestFirst()
        {
            SLMSLocalService service = Start("localhost:41071", "localhost:8071");
            try
            {
                int ok, count;
                byte[] message;
                Assert.Equal(HR.E_FAIL, service.Send(out ok, "localhost", new byte[] { 1 }));
                AssertSent(service, "localhost", "first");
                AssertSent(service, "localhost", "second");
                Assert.Equal(HR.S_OK, service.GetMessagesCount(out count));
                Assert.Equal(2, count);
                Assert.Equal(HR.S_OK, service.GetMessageText(out ok, out message));
                Assert.Equal("first", Encoding.UTF8.GetString(message));
                Assert.Equal(HR.S_OK, service.GetMessageText(out ok, out message));
                Assert.Equal("second", Encoding.UTF8.GetString(message));
                Assert.Equal(HR.E_FAIL, service.GetMessageText(out ok, out message));

                Assert.Equal(HR.S_OK, service.Disconnect("localhost"));
                Assert.Equal(HR.E_FAIL, service.Disconnect("localhost"));
                Assert.Equal(HR.E_FAIL, service.Send(out ok, "localhost", new byte[] { 1 }));
            }
            finally
            {
                service.ReleaseService();
            }
        }

        [Fact]
        public void CountsRemotesUpOnConnectAndDownOnDisconnect()
        {
            SLMSLocalService service = Start("localhost:41071", "localhost:8071");
            try
            {
                int count;
                Assert.Equal(HR.E_FAIL, service.Connect("localhost:41099"));
                service.Connect("localhost");
                service.Connect("http://localhost:8071");
                Assert.Equal(HR.S_OK, service.GetRemotesCount(out count));
                Assert.Equal(2, count);
                service.Disconnect("localhost");
                service.Disconnect("http://localhost:8071");
                service.GetRemotesCount(out count);
                Assert.Equal(0, count);
            }
            finally
            {
                service.ReleaseService();
            }
        }

        [Fact]
        public void ManagesFoldersOnPeer()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "a.txt"), "");
            File.WriteAllText(Path.Combine(root, "b.log"), "");
            SLMSLocalService service = Start("localhost:41071", "localhost:8071");
            try
            {
                string list;
                service.Connect("localhost");
                Assert.Equal(HR.S_OK, service.CreateFolder("localhost", Path.Combine(root, "made")));
                Assert.True(Directory.Exists(Path.Combine(root, "made")));
                Assert.Equal(HR.S_OK, service.GetFoldersList("localhost", root, out list));
                Assert.Equal("made", list);
                Assert.Equal(HR.S_OK, service.GetFilesList("localhost", root, "*.txt", out list));
                Assert.Equal("a.txt", list);
                Assert.Equal(HR.E_FAIL, service.CreateFolder("localhost", Path.Combine(root, "a.txt", "made")));
                Assert.Equal(HR.E_FAIL, service.GetFoldersList("localhost", Path.Combine(root, "missing"), out list));
                Assert.Equal(HR.E_FAIL, service.GetFilesList("localhost", Path.Combine(root, "missing"), "*", out list));
            }
            finally
            {
                service.ReleaseService();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void SoftwareIdCheckIsRefused()
        {
            SLMSLocalService service = Start("localhost:41071", "localhost:8071");
            try
            {
                int enabled;
                Assert.Equal(HR.E_FAIL, service.CheckSoftwareId("localhost", 1, out enabled));
                service.Connect("localhost");
                Assert.Equal(HR.S_OK, service.CheckSoftwareId("localhost", 1, out enabled));
                Assert.Equal(0, enabled);
            }
            finally
            {
                service.ReleaseService();
            }
        }
    }
}
