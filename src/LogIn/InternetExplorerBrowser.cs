/*
 * Embedded sign-in browser built on WPF's WebBrowser control, which the base class hosts in its
 * dialog. When ignoreCookies is set, CreateBrowser and ReleaseBrowser each call the WinInetHelper
 * methods around the session.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Flex.Desktop.Common.Logging;
using IdentityModel.OidcClient.Browser;

namespace Flex.Desktop.Common.LogIn
{
    internal class InternetExplorerBrowser : WpfHostedBrowser
    {
        private WebBrowser _browser;
        private readonly bool ignoreCookies;

        public InternetExplorerBrowser(Window parent = null, bool ignoreCookies = true) : base(parent)
        {
            this.ignoreCookies = ignoreCookies;
        }

        public override HwndHost CreateBrowser(BrowserOptions options, Action<string> navigationCompleted,
          CancellationToken cancellationToken = default)
        {
            _browser = new WebBrowser();
            if (ignoreCookies)
            {
                WinInetHelper.SupressCookiePersist();
                WinInetHelper.EndBrowserSession();
            }
            var url = options.StartUrl;
            var endUri = options.EndUrl;
            var uri = new System.Uri(url);
            _browser.Navigate(url);

            _browser.Navigating += (sender, args) =>
            {
                DisableActiveXMessages(_browser);

                // A case-insensitive prefix match on EndUrl marks sign-in as done. The whole
                // redirect URL goes to the callback, as OidcClient reads the response from its
                // query or its fragment.
                if (args.Uri.AbsoluteUri.StartsWith(endUri, System.StringComparison.OrdinalIgnoreCase))
                    navigationCompleted.Invoke(args.Uri.AbsoluteUri);
            };

            return _browser;
        }

        public override void ReleaseBrowser(CancellationToken cancellationToken = default)
        {
            if (ignoreCookies)
            {
                WinInetHelper.ResetSupressions();
                WinInetHelper.EndBrowserSession();
            }
            _browser?.Dispose();
        }

        private static void DisableActiveXMessages(WebBrowser wb)
        {
            // Reads the non-public ActiveXInstance property by reflection and sets Silent on the
            // underlying control, which stops it from showing its own dialogs such as script
            // errors; this runs again on every navigation.
            dynamic activeXInstance = wb.GetType().InvokeMember("ActiveXInstance",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null, wb, new object[] { });
            activeXInstance.Silent = true;
        }
    }
}
