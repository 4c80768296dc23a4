/*
 * Stand-in for the WPF WebView control of Microsoft.Toolkit.Wpf.UI.Controls.WebView, which no
 * registry here serves. A browser engine is not rebuilt: the control builds no window and raises
 * no events; it only carries the members the sign-in browser uses.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT;

namespace Microsoft.Toolkit.Wpf.UI.Controls
{
    public class WebView : HwndHost
    {
        public Uri Source { get; set; }

#pragma warning disable CS0067 // a stand-in without an engine never raises them
        public event EventHandler<WebViewControlNavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<WebViewControlNewWindowRequestedEventArgs> NewWindowRequested;

        public event EventHandler<WebViewControlLongRunningScriptDetectedEventArgs> LongRunningScriptDetected;
#pragma warning restore CS0067

        public void Close()
        {
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            throw new NotSupportedException("The WebView stand-in has no browser engine.");
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
        }
    }
}

namespace Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT
{
    public class WebViewControlNavigationStartingEventArgs : EventArgs
    {
        public Uri Uri { get; set; }
    }

    public class WebViewControlNewWindowRequestedEventArgs : EventArgs
    {
        public Uri Uri { get; set; }
    }

    public class WebViewControlLongRunningScriptDetectedEventArgs : EventArgs
    {
        public TimeSpan ExecutionTime { get; set; }

        public bool StopPageScriptExecution { get; set; }
    }
}
