// The registry key class of SLRegServiceLib that SLMSLRemoteService.Init uses: a key
// under HKEY_LOCAL_MACHINE\SOFTWARE, read and written through Microsoft.Win32.Registry
// (under Mono, the registry files that MONO_REGISTRY_PATH may point at).
using System;
using Microsoft.Win32;

namespace SLRegServiceLib
{
    public interface SLLocalMachineKey
    {
        void Create(string keyName);
        void QueryStringValue(string valueName, out string value);
        void SetStringValue(string valueName, string value, int overwrite);
    }

    public class SLLocalMachineKeyClass : SLLocalMachineKey
    {
        private string keyPath;

        public void Create(string keyName)
        {
            keyPath = @"SOFTWARE\" + keyName;
            Registry.LocalMachine.CreateSubKey(keyPath).Close();
        }

        public void QueryStringValue(string valueName, out string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                value = (string)key.GetValue(valueName);
            }
        }

        public void SetStringValue(string valueName, string value, int overwrite)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                if (overwrite != 0 || key.GetValue(valueName) == null)
                    key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }
    }
}
