using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SLMessageRemote2
{
    [ComImport]
    [SuppressUnmanagedCodeSecurity]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A9239A04-5CB1-4399-993C-0B71BE9F4B81")]
    public interface ISLRemoteSecurity 
    {
        void CheckSoftwareId(string toMachine, UInt32 softwareId, out Int32 enabled);
    }
}
