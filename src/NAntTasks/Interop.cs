/*
 * Win32 interop that MWAMethods.Logon uses to log on to a remote host: advapi32's LogonUser and
 * the text of the last Win32 error. Windows only; elsewhere the call fails, as it should.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Fenlalio.Practices.Common.Interop
{
    public static class Logon
    {
        public enum LogonType
        {
            LOGON32_LOGON_NEW_CREDENTIALS = 9
        }

        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                                            int dwLogonType, int dwLogonProvider, ref IntPtr phToken);
    }

    public static class Errors
    {
        /// <summary>
        /// The text of the last Win32 error that a P/Invoke call with SetLastError left.
        /// </summary>
        public static string GetErrorMessage()
        {
            return new Win32Exception(Marshal.GetLastWin32Error()).Message;
        }
    }
}
