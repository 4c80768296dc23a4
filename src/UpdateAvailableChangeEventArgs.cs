/*
 * Carries whether a newer version exists, which version it is and where to download it.
 */
using System;

namespace Flex.Desktop.Common
{
    public class UpdateAvailableChangeEventArgs : EventArgs
    {
        public bool IsUpdateAvailable;
        public Version LatestVersion;
        public string DownloadLink;
    }
}
