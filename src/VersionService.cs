/*
 * Checks a JSON manifest on the download server for the newest installer version, keeps the answer
 * in static state and reports whether it is newer than this assembly's file version.
 * CheckForUpdate is the only writer of LatestVersion and LastChecked. The download link and
 * IsUpdateAvailable are computed from them on every read, so they reflect the last successful
 * check. Subscribers to UpdateStatusChanged get the result after each fetch, with a null sender
 * because everything here is static.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Flex.Desktop.Common
{
    public static class VersionService
    {
        private const string RevitVersion = "2021";

        private const string DownloadBaseUrl = "https://downloads.example";

        private static readonly Assembly thisAssembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// Read once, when the class is first used, from the version resource of the file this
        /// assembly was loaded from; CurrentVersion parses it on each access.
        /// </summary>
        private static readonly string fileVersion = FileVersionInfo.GetVersionInfo(thisAssembly.Location).FileVersion;
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Gets the latest version.
        /// </summary>
        /// <value>
        /// The latest version.
        /// </value>
        public static Version LatestVersion { get; private set; } = new Version("0.0.0.0");

        /// <summary>
        /// Gets the last checked.
        /// </summary>
        /// <value>
        /// The last checked.
        /// </value>
        public static DateTime LastChecked { get; private set; } = DateTime.MinValue;

        private static readonly string ManifestFile = ConfigurationService.Configuration["VersionManifest"] ?? "https://downloads.example/flexrevit-version.json";

        /// <summary>
        /// Checks for update.
        /// </summary>
        /// <returns>True if an update is available</returns>
        public static async Task<bool> CheckForUpdate()
        {
            try
            {
                // Within 30 minutes of the last successful fetch the cached answer is returned
                // with no request. Example: checked at 10:00 UTC, a call at 10:20 returns the
                // cached value and a call at 10:31 fetches again.
                if (LastChecked.AddMinutes(30) > DateTime.UtcNow)
                    return IsUpdateAvailable; // last time we checked was within 30 minutes

                var response = await httpClient.GetAsync(ManifestFile);
                // A non-success status leaves LastChecked unchanged and falls through to return
                // false, so the next call asks the server again.
                if (response.IsSuccessStatusCode)
                {
                    var manifestString = await response.Content.ReadAsStringAsync();
                    LatestVersion = JsonConvert.DeserializeObject<PluginManifest>(manifestString).Version;
                    LastChecked = DateTime.UtcNow;
                    // Raised after every successful fetch, whether or not the answer changed.
                    OnUpdateAvailableChanged(new UpdateAvailableChangeEventArgs
                    {
                        IsUpdateAvailable = IsUpdateAvailable,
                        DownloadLink = DownloadMsiUrl,
                        LatestVersion = LatestVersion
                    });

                    return IsUpdateAvailable;
                }
            }
            catch (Exception e)
            {
                // Network errors, JSON errors and version-parsing errors all end here, and the
                // method then reports no update.
                Constants.RootLogger.Error(e, "Failed to check for update");
            }

            return false;
        }

        /// <summary>
        /// Occurs when [update available changed].
        /// </summary>
        public static event Action<object, UpdateAvailableChangeEventArgs> UpdateStatusChanged;

        /// <summary>
        /// Called when [update available changed].
        /// </summary>
        /// <param name="e">The <see cref="UpdateAvailableChangeEventArgs"/> instance containing the event data.</param>
        private static void OnUpdateAvailableChanged(UpdateAvailableChangeEventArgs e)
        {
            UpdateStatusChanged?.Invoke(null, e);
        }

        /// <summary>
        /// Gets the download MSI URL.
        /// </summary>
        /// <value>
        /// The download MSI URL.
        /// </value>
        public static string DownloadMsiUrl => $"{DownloadBaseUrl}/Revit{RevitVersion}/FlexRevitSetup{RevitVersion}-{LatestVersion}.msi";

        /// <summary>
        /// Gets the version of current plugin.
        /// </summary>
        /// <value>
        /// The version of the current plugin.
        /// </value>
        public static Version CurrentVersion => new Version(fileVersion);

        public static bool IsUpdateAvailable => CurrentVersion < LatestVersion;
    }

    public class PluginManifest
    {
        [JsonProperty("version")]
        public Version Version { get; set; }
    }
}
