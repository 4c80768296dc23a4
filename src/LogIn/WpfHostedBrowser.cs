/*
 * Implements OidcClient's IBrowser by showing a modal WPF window that hosts a browser control
 * supplied by a subclass. InvokeAsync builds the window, asks CreateBrowser for the control and
 * passes it NavigationComplete. The subclass calls that when the redirect reaches EndUrl, which
 * stores the redirect URL and closes the dialog with success. Closing the window or pressing Escape
 * ends it as a cancel, and ReleaseBrowser runs in every case afterwards.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using IdentityModel.OidcClient.Browser;

namespace Flex.Desktop.Common.LogIn
{
    internal abstract class WpfHostedBrowser : IBrowser
    {
        private readonly Window _parent;
        private Window _browserWindow;
        /// <summary>
        /// Starts empty, so a successful result carries an empty response unless NavigationComplete
        /// ran.
        /// </summary>
        private string _response = "";

        public WpfHostedBrowser(Window parent)
        {
            _parent = parent;
        }

        public async System.Threading.Tasks.Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = new CancellationToken())
        {
            _browserWindow = new Window
            {
                Owner = _parent,
                Title = "Sign in to Flex",
                Height = 800,
                Width = 550,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            _browserWindow.PreviewKeyDown += HandleEsc;

            try
            {
                var browser = CreateBrowser(options, NavigationComplete, cancellationToken);
                _browserWindow.Content = browser;

                // Only Visible mode shows the window. In any other mode nothing is shown and
                // Success is returned with the current _response.
                if (options.DisplayMode == DisplayMode.Visible)
                {
                    var result = _browserWindow.ShowDialog();
                    // ShowDialog returns true only after NavigationComplete has set DialogResult.
                    // Any other close gives a non-true result, which is reported as a user cancel.
                    if (result != true)
                    {
                        return await System.Threading.Tasks.Task.FromResult(new BrowserResult
                        {
                            ResultType = BrowserResultType.UserCancel,
                        });
                    }
                }

                return await System.Threading.Tasks.Task.FromResult(new BrowserResult
                {
                    ResultType = BrowserResultType.Success,
                    Response = _response
                });
            }
            catch (Exception ex)
            {
                return await System.Threading.Tasks.Task.FromResult(new BrowserResult
                {
                    ResultType = BrowserResultType.UnknownError,
                    Error = ex.Message
                });
            }
            finally
            {
                // Runs on success, cancel and error alike, so the subclass can dispose its
                // control.
                ReleaseBrowser();
            }
        }

        private void NavigationComplete(string response)
        {
            _response = response;
            _browserWindow.DialogResult = true;
            _browserWindow.Close();
        }

        public abstract HwndHost CreateBrowser(BrowserOptions options,
            Action<string> navigationCompleted,
            CancellationToken cancellationToken = default(CancellationToken));

        public virtual void ReleaseBrowser(CancellationToken cancellationToken = default(CancellationToken))
        {
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            var wind = sender as Window;

            if (wind == null) return;
            if (e.Key == Key.Escape)
            {
                wind.DialogResult = false;
                wind.Close();
            }
        }
    }
}
