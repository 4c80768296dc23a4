/*
 * Embedded sign-in browser built on the toolkit's WebView control, hosted in the base class's
 * dialog. It finishes sign-in when a navigation starts at EndUrl. It also passes new-window
 * requests to the system's default handler and stops page scripts that run too long.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Toolkit.Wpf.UI.Controls;

namespace Flex.Desktop.Common.LogIn
{
    internal class LegacyEdgeBrowser : WpfHostedBrowser
    {
        private WebView _browser;

        public LegacyEdgeBrowser(Window parent) : base(parent)
        {
        }

        public override HwndHost CreateBrowser(IdentityModel.OidcClient.Browser.BrowserOptions options,
            Action<string> navigationCompleted, CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = options.StartUrl;
            var endUrl = options.EndUrl;
            _browser = new WebView { Source = new Uri(url) };

            _browser.NavigationStarting += (sender, args) =>
            {
                // Same end check as the other browser: a case-insensitive prefix match on
                // EndUrl that passes the whole redirect URL.
                if (args.Uri.AbsoluteUri.StartsWith(endUrl, StringComparison.OrdinalIgnoreCase))
                    navigationCompleted.Invoke(args.Uri.AbsoluteUri);
            };

            _browser.NewWindowRequested += Browser_NewWindowRequested;

            _browser.LongRunningScriptDetected += WebView_LongRunningScriptDetected;

            return _browser;
        }

        private void Browser_NewWindowRequested(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlNewWindowRequestedEventArgs e)
        {
            var target = e.Uri;
            // Only absolute http and https links are opened, through the shell so the default
            // browser handles them; other schemes are ignored.
            if (target != null && target.IsAbsoluteUri &&
                (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(target.AbsoluteUri);
            }
        }

        public override void ReleaseBrowser(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_browser != null)
            {
                _browser.Close();
                _browser.Dispose();
            }
        }

        private void WebView_LongRunningScriptDetected(object sender, Microsoft.Toolkit.Win32.UI.Controls.Interop.WinRT.WebViewControlLongRunningScriptDetectedEventArgs e)
        {
            // Scripts keep running until they have executed for more than five minutes.
            if (e.ExecutionTime > TimeSpan.FromMinutes(5))
                e.StopPageScriptExecution = true;
        }
    }
}
