using System;
using App.Strings;

namespace Overlay
{
    /// <summary>The web addresses the windows load: pages, images and the status check.</summary>
    public static class AppPaths
    {
        /// <summary>Base address of the award and item images; the callers append the file name.</summary>
        public static string GetAssetBaseUrl()
        {
            return StringTable.AssetBaseUrl();
        }

        /// <summary>The page the game host window opens first.</summary>
        public static string GetHostPageUrl()
        {
            return StringTable.HostPageUrl();
        }

        /// <summary>
        /// The page a launch request names: an absolute address is used as it is, anything else
        /// is taken relative to the host page.
        /// </summary>
        public static string ResolveBaseUrl(string a)
        {
            if (Uri.TryCreate(a, UriKind.Absolute, out _))
            {
                return a;
            }
            return GetHostPageUrl() + a;
        }

        /// <summary>The page of one profile.</summary>
        public static string GetProfilePath(string a)
        {
            return StringTable.ProfilePageUrl() + a;
        }

        /// <summary>The preview page of one of the browser window's choices.</summary>
        public static string abb(int a)
        {
            return StringTable.PreviewPageUrl() + a;
        }

        /// <summary>The service that answers whether the program is current, and its version.</summary>
        public static string abc()
        {
            return StringTable.StatusCheckUrl();
        }
    }
}
