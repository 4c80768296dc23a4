/*
 * Sets WinInet session options for the embedded Internet Explorer browser: keeps its cookies from
 * being persisted, lifts that again, and ends the browser session. Windows only (wininet.dll).
 */
using System;
using System.Runtime.InteropServices;

namespace Flex.Desktop.Common.LogIn
{
    internal static class WinInetHelper
    {
        /// <summary>
        /// These are WinInet's option and flag numbers for InternetSetOption; a different number
        /// selects a different setting.
        /// </summary>
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        private const int INTERNET_SUPPRESS_RESET_ALL = 0;
        private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after a false return.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Each public method returns InternetSetOption's result, where false means the option was
        /// not applied.
        /// </summary>
        public static bool SupressCookiePersist()
        {
            return SetSuppressBehavior(INTERNET_SUPPRESS_COOKIE_PERSIST);
        }

        public static bool ResetSupressions()
        {
            return SetSuppressBehavior(INTERNET_SUPPRESS_RESET_ALL);
        }

        public static bool EndBrowserSession()
        {
            // A null handle applies the option to the whole process rather than to one connection.
            return InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        private static bool SetSuppressBehavior(int behavior)
        {
            // The suppress option takes a pointer to a DWORD, so the value is written to unmanaged
            // memory first. The finally block frees that memory even if the call throws.
            var buffer = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                Marshal.WriteInt32(buffer, behavior);
                return InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, buffer, sizeof(int));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
