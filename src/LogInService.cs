/*
 * Signs the user in and out through an OpenID Connect authority, keeps the tokens in static
 * properties and refreshes the access token shortly before it expires. A successful sign-in stores
 * the user's claims in a profile file and the refresh token in the Windows password vault, and the
 * static constructor reads both back so that SilentLogin can restore the session without a
 * browser. Every change of sign-in state goes through OnLoggedInStatusChangedAsync, which raises
 * LoggedInStatusChanged and then makes TenantService reload or clear its tenants. A one-shot timer
 * started by KeepAlive schedules the next refresh after each successful one.
 */
using Flex.Desktop.Common.LogIn;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Timers;
using Windows.Security.Credentials;
using Xbim.Flex.Client;

namespace Flex.Desktop.Common
{
    public static class LogInService
    {
        #region Privates

        private static OidcClient _oidcClient;
        /// <summary>
        /// Holds the latest refresh timer so KeepAlive can dispose it before starting another.
        /// </summary>
        private static System.Timers.Timer _refreshTimer;
        private static ILogger log;


        #endregion

        #region User Info

        public static string AccessToken { get; private set; }
        public static string IdentityToken { get; private set; }
        public static DateTime AccessTokenExpiration { get; private set; }
        public static string RefreshToken { get; private set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised with a null sender; handlers may run on a thread-pool thread when a timer-driven
        /// refresh changes the state.
        /// </summary>
        public static event Action<object, LoginServiceChangeEventArgs> LoggedInStatusChanged;

        /// <summary>
        /// Handlers run first, then tenants are reloaded for the current IsLoggedIn value, which
        /// may differ from e; an exception from the tenant reload reaches the caller.
        /// </summary>
        private static async Task OnLoggedInStatusChangedAsync(LoginServiceChangeEventArgs e)
        {
            LoggedInStatusChanged?.Invoke(null, e);
            await TenantService.ResetTenant(IsLoggedIn);
        }

        #endregion

        #region User Info

        /// <summary>
        /// True only when an access token is held and its expiry, measured on the local clock, is
        /// still ahead, so a restored profile alone does not count until a refresh succeeds.
        /// </summary>
        public static bool IsLoggedIn => !string.IsNullOrWhiteSpace(AccessToken) && AccessTokenExpiration > DateTime.Now;

        public static FlexAPI Api()
        {
            return FlexService.GetFlexApi(AccessToken);
        }
        public static ClaimsPrincipal User { get; private set; }

        public static Guid UserId
        {
            get
            {
                if (User == null)
                    return default;
                // The sub claim must hold a Guid string, or the Guid constructor throws; with no
                // user or no sub claim, Guid.Empty is returned.
                var c = User.Claims.Where(c => c.Type == "sub").FirstOrDefault();
                if (c == null)
                    return default;
                return new Guid(c.Value);
            }
        }

        public static string Email => GetClaim("email");
        public static string UserName => GetClaim("name");
        public static string Issuer => GetClaim("iss");

        /// <summary>
        /// Requires a refresh token, an email claim and a profile issued by the configured
        /// authority, so a profile kept from another authority is not offered for silent sign-in.
        /// </summary>
        public static bool SupportsSilentLogin => !string.IsNullOrEmpty(RefreshToken) && !string.IsNullOrEmpty(Email) && Issuer == Constants.AuthBasepoint;

        private static string GetClaim(string claimName)
        {
            if (User == null)
                return null;
            var c = User.Claims.Where(c => c.Type == claimName).FirstOrDefault();
            if (c == null)
                return null;
            return c.Value;
        }
        #endregion

        #region Operations

        static LogInService()
        {
            try
            {
                // Clears the active tenant before anything else, which also runs TenantService's
                // static constructor and raises ActiveTenantChanged with null.
                TenantService.SetActiveTenant(null);

                //ensure we are using Tls 1.2
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

                // RootLogger is null here unless Constants.SetUpLogger has already run.
                log = Constants.RootLogger.ForContext(typeof(LogInService));

                _oidcClient = new OidcClient(new FlexOidcClientOptions()
                {
                    Authority = Constants.AuthBasepoint,
                    ClientId = Constants.ClientId,
                    RedirectUri = "http://localhost/flex.revit",
                    PostLogoutRedirectUri = "http://localhost/flex.revit",
                    Scope = "openid profile offline_access api.read api.write comms.read comms.write",
                    Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode,
                    FilterClaims = false,
                    ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                    Browser = new InternetExplorerBrowser(null, true)
                });
                // Restores only the user's claims and the refresh token; the access token stays
                // empty, so IsLoggedIn is false until SilentLogin or a sign-in succeeds.
                ReadLatestProfile();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Oidc initialisation failure");
                throw;
            }

        }

        /// <summary>
        /// Exceptions from Refresh are not caught here and reach the caller.
        /// </summary>
        public static async Task<bool> SilentLogin()
        {
            var success = await Refresh();
            if (success)
                KeepAlive();
            return success; // if refresh fails then don't worry, the user is not expected using Silent mode to signin
        }

        /// <summary>
        /// firstSignIn is read before a successful sign-in writes the used marker file, so users
        /// are sent straight to registration only while that marker is absent.
        /// </summary>
        public static async Task<bool> SignInAsync(System.Windows.Window parent = null)
        {
            var firstSignIn = !WasUsedBefore;
            if (IsLoggedIn)
                return true;
            // IsAuthorising stays true while the browser is open and is reset by the finally block
            // on every exit.
            IsAuthorising = true;
            _oidcClient.Options.Browser = GetBrowser(parent);
            // The browser may stay open for 300 seconds before the login is given up.
            var request = new LoginRequest() { 
                BrowserDisplayMode = DisplayMode.Visible, 
                BrowserTimeout = 300 
            };
            if (firstSignIn)
                request.FrontChannelExtraParameters = new System.Collections.Generic.Dictionary<string, string>() { { "skip_to_registration", "true" } };
            try
            {
                var result = await _oidcClient.LoginAsync(request);
                IsAuthorising = false;
                if (!result.IsError)
                {
                    // On success the tokens and claims are kept, the refresh timer starts and
                    // listeners are told, and only then is the profile written to disk and vault.
                    IdentityToken = result.IdentityToken;
                    AccessToken = result.AccessToken;
                    RefreshToken = result.RefreshToken;
                    AccessTokenExpiration = result.AccessTokenExpiration;
                    User = result.User;
                    KeepAlive();
                    await OnLoggedInStatusChangedAsync(new LoginServiceChangeEventArgs() { IsLoggedIn = IsLoggedIn });
                    log.Information("Sign-in succeeded for {email}", Email);
                    StoreLatestProfile();
                    return true;
                }
                // On an error result, the error text is kept for display, and listeners are still
                // told, with the current IsLoggedIn value.
                Error = result.Error;
                log.Information("Sign-in failed {reason}", Error);
                await OnLoggedInStatusChangedAsync(new LoginServiceChangeEventArgs() { IsLoggedIn = IsLoggedIn });
                return false;
            }
            catch (Exception ex)
            {
                // A thrown exception sets Error but raises no status event.
                Error = "Failed to connect to log-in service. " + ex.Message;
                log.Error(ex, "Sign-in exception");
                return false;
            }
            finally
            {
                IsAuthorising = false;
            }
        }

        /// <summary>
        /// Uses a refresh token supplied by the caller instead of the vault copy; Refresh raises
        /// the status event itself, and it is raised once more here.
        /// </summary>
        public static async Task<bool> SignInWithRefreshTokenAsync(string refreshToken)
        {
            RefreshToken = refreshToken;
            IsAuthorising = true;
            var result = await Refresh();
            IsAuthorising = false;
            await OnLoggedInStatusChangedAsync(new LoginServiceChangeEventArgs() { IsLoggedIn = IsLoggedIn });
            return result;
        }

        /// <summary>
        /// Local tokens and the stored profile are cleared only when the authority confirms the
        /// logout; otherwise the user stays signed in locally and the error is logged.
        /// </summary>
        public static async Task SignOutAsync()
        {
            try
            {
                IsAuthorising = true;
                var logoutRequest = new LogoutRequest()
                {
                    IdTokenHint = IdentityToken,
                    BrowserTimeout = 10
                };
                var result = await _oidcClient.LogoutAsync(logoutRequest);
                IsAuthorising = false;

                if (result.IsError)
                {
                    // The first attempt uses the request's default display mode with a 10-second
                    // browser timeout; on error it is repeated with a visible browser.
                    logoutRequest.BrowserDisplayMode = DisplayMode.Visible;
                    result = await _oidcClient.LogoutAsync(logoutRequest);
                }

                if (!result.IsError)
                {
                    log.Information("Signed out successfully: {user}", Email);
                    // Must run before the tokens and user are cleared, because removing the vault
                    // entry needs both the refresh token and the email claim.
                    ClearLatestProfile();
                    AccessToken = null;
                    IdentityToken = null;
                    RefreshToken = null;
                    User = null;
                    AccessTokenExpiration = DateTime.Now;
                    await OnLoggedInStatusChangedAsync(new LoginServiceChangeEventArgs() { IsLoggedIn = IsLoggedIn });
                }
                else
                {
                    log.Error("Failed to sign out {reason}", result.Error);
                }

            }
            catch (Exception ex)
            {
                Error = "Failed to connect to log-in service. " + ex.Message;
                log.Error(ex, "Sign-out exception");
            }
            finally
            {
                IsAuthorising = false;
            }
        }
        #endregion

        /// <summary>
        /// Uses the Internet Explorer based browser below Windows 10 or when the authority address
        /// contains localhost, and the Edge based one otherwise; parent is passed to either.
        /// </summary>
        private static IBrowser GetBrowser(System.Windows.Window parent = null)
        {
            // Only Win10 is supported for the Edge browser
            if (Environment.OSVersion.Version.Major < 10 || Constants.AuthBasepoint.Contains("localhost"))
            {
                //only continue with the EDGE browser is not available
                return new InternetExplorerBrowser(parent, true);
            }
            return new LegacyEdgeBrowser(parent);

        }

        /// <summary>
        /// Schedules one refresh five minutes before the access token expires and returns whether a
        /// timer was started; with no refresh token, or once the token has expired, nothing is
        /// scheduled.
        /// </summary>
        private static bool KeepAlive()
        {
            if (RefreshToken == null || AccessTokenExpiration < DateTime.Now)
                return false;

            // For example, a token expiring in 60 minutes gives 55 * 60 * 1000 = 3,300,000 ms,
            // while one expiring in 3 minutes gives a negative value that is replaced by one
            // minute.
            var timerInterval = (AccessTokenExpiration - DateTime.Now - TimeSpan.FromMinutes(5)).TotalMilliseconds;
            if (timerInterval <= 0)
                timerInterval = 60 * 1000; // a minute from now to make sure that we don't have a negative interval
            _refreshTimer?.Dispose(); // an earlier timer, e.g. of a previous sign-in, must not refresh too
            _refreshTimer = new System.Timers.Timer(timerInterval);
            _refreshTimer.Elapsed += async (sender, e) =>
            {
                bool success;
                try
                {
                    success = await Refresh().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // an exception must not leave this async void handler, it would end the host process
                    log.Error(ex, "Token refresh exception");
                    success = false;
                }
                // The timer fires once: it is stopped and disposed here, and a further refresh
                // comes only from the KeepAlive call below.
                var timer = (System.Timers.Timer)sender;
                timer.Stop();
                timer.Dispose();
                // A refused refresh has already cleared the access token, so this branch is
                // reached when Refresh threw while the old token was still valid, and listeners
                // are told the user is signed out. Otherwise KeepAlive schedules the next refresh,
                // which starts no timer once the refresh token is gone.
                if (IsLoggedIn && !success) 
                    await OnLoggedInStatusChangedAsync(new LoginServiceChangeEventArgs() { IsLoggedIn = false });
                else
                    KeepAlive();
            };//run again
            _refreshTimer.Start();
            return true;
        }

        /// <summary>
        /// Exceptions from the token endpoint pass through to the caller; the finally block only
        /// resets IsAuthorising.
        /// </summary>
        private static async Task<bool> Refresh()
        {
            
            if (RefreshToken == null)
                return false;

            try
            {
                IsAuthorising = true; 
                var result = await _oidcClient.RefreshTokenAsync(RefreshToken);
                IsAuthorising = false;
                if (!result.IsError)
                {
                    IdentityToken = result.IdentityToken;
                    AccessToken = result.AccessToken;
                    RefreshToken = result.RefreshToken;
                    // Expiry is counted from ExpiresIn seconds on the local clock, so 3600 gives
                    // one hour from now.
                    AccessTokenExpiration = DateTime.Now + TimeSpan.FromSeconds(result.ExpiresIn);
                    // The vault copy is rewritten with the refresh token just received.
                    StoreRefreshToken();
                    await OnLoggedInStatusChangedAsync(new LoginServiceChangeEventArgs() { IsLoggedIn = IsLoggedIn });
                    log.Information("Token refreshed");
                    return true;
                }

                // A refused refresh drops both tokens, so IsLoggedIn turns false and neither
                // SilentLogin nor the timer can retry; the user claims are kept.
                AccessToken = null;
                RefreshToken = null;
                log.Warning("Token refreshed failed {reason}", result.Error);
                await OnLoggedInStatusChangedAsync(new LoginServiceChangeEventArgs() { IsLoggedIn = IsLoggedIn });
                return false;
            }
            finally
            {
                IsAuthorising = false;
            }
        }

        #region Profile Store
        /// <summary>
        /// Both files live in the application data folder; the used marker only records that a
        /// sign-in once succeeded, and nothing here deletes it.
        /// </summary>
        private static readonly string profilePath = Constants.AppDataDir + "/Profile.dat";
        private static readonly string usedPath = Constants.AppDataDir + "/Used.dat";
        public static bool WasUsedBefore => File.Exists(usedPath);
        /// <summary>
        /// Builds new settings on each read, adding the ClaimsPrincipalConverter that is used for
        /// the profile in both directions.
        /// </summary>
        private static JsonSerializerSettings jsonSettings => new JsonSerializerSettings { Converters = { new ClaimsPrincipalConverter() } };

        private static void StoreLatestProfile()
        {
            if (User == null)
                return;
            var profileString = JsonConvert.SerializeObject(User, jsonSettings);
            File.WriteAllText(profilePath, profileString);
            StoreRefreshToken();
            if (!File.Exists(usedPath))
            {
                // File.Create returns an open stream, which is disposed at once so that only an
                // empty marker file remains.
                File.Create(usedPath).Dispose();
            }
        }

        private static void ReadLatestProfile()
        {
            if (!File.Exists(profilePath))
                return;
            try
            {
                // An unreadable or malformed profile leaves User null and skips restoring the
                // refresh token.
                User = JsonConvert.DeserializeObject<ClaimsPrincipal>(File.ReadAllText(profilePath), jsonSettings);
            }
            catch (Exception)
            {
                // an unreadable profile only means that nobody is signed in
                return;
            }
            RestoreRefreshToken();
        }

        private static void ClearLatestProfile()
        {
            if (!File.Exists(profilePath))
                return;
            File.Delete(profilePath);
            ClearRefreshToken();
        }
        private static void RestoreRefreshToken()
        {
            // The vault entry is keyed by the home endpoint as resource and the email as user
            // name, so the email claim must come from the restored profile first.
            if (string.IsNullOrEmpty(Email))
                return;

            var vault = new PasswordVault();
            PasswordCredential c;
            try
            {
                c = vault.Retrieve(Constants.FlexHomeEndPoint, Email);
                c.RetrievePassword();
                // Retrieve throws when no credential matches, and the empty catch then leaves
                // RefreshToken unchanged.
                RefreshToken = c.Password;
            }
            catch (Exception)
            {
            }
        }

        private static void StoreRefreshToken()
        {
            if (string.IsNullOrEmpty(RefreshToken) || string.IsNullOrEmpty(Email))
                return;
            var vault = new PasswordVault();
            var credential = new PasswordCredential(Constants.FlexHomeEndPoint, Email, RefreshToken);
            vault.Add(credential);
        }

        private static void ClearRefreshToken()
        {
            if (string.IsNullOrEmpty(RefreshToken) || string.IsNullOrEmpty(Email))
                return;

            try
            {
                var vault = new PasswordVault();
                var c = vault.Retrieve(Constants.FlexHomeEndPoint, Email);
                vault.Remove(c);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        public static string Error { get; private set; }

        public static bool IsAuthorising { get; private set; }

        public static string GetToolTip()
        {
            if (!IsLoggedIn)
                return "Sign in to send Flex Messages";
            return $"Sign out as '{Email}'";
        }
        public static string GetSignInStatus()
        {
            if (!IsLoggedIn)
                return "Sign In";
            return Email;
        }

    }
}
