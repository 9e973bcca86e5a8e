using System;
using System.Text;
using System.Windows.Forms;
using App.Strings;

namespace Overlay
{
    /// <summary>The web addresses the windows load: pages, images and the status check.</summary>
    public static class AppPaths
    {
        /// <summary>
        /// An address of the web server: the settings may give a base address (WebBaseKey in the
        /// settings file), which then goes in front of it, so a run can point the windows at
        /// another server; without it the address is used as it is.
        /// </summary>
        private static string WithWebBase(string a)
        {
            StringBuilder webBase = new StringBuilder(255);
            OverlayForm.GetPrivateProfileString(OverlayForm.ResolveConfigDirectory(), StringTable.WebBaseKey(), string.Empty, webBase, 255, Application.StartupPath + StringTable.GetString330());
            return webBase + a;
        }

        /// <summary>Base address of the award and item images; the callers append the file name.</summary>
        public static string GetAssetBaseUrl()
        {
            return WithWebBase(StringTable.AssetBaseUrl());
        }

        /// <summary>The page the game host window opens first.</summary>
        public static string GetHostPageUrl()
        {
            return WithWebBase(StringTable.HostPageUrl());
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
            return WithWebBase(StringTable.ProfilePageUrl()) + a;
        }

        /// <summary>The preview page of one of the browser window's choices.</summary>
        public static string GetPreviewPageUrl(int a)
        {
            return WithWebBase(StringTable.PreviewPageUrl()) + a;
        }

        /// <summary>The service that answers whether the program is current, and its version.</summary>
        public static string GetStatusCheckUrl()
        {
            return WithWebBase(StringTable.StatusCheckUrl());
        }

        /// <summary>The service the upload window posts files to.</summary>
        public static string GetUploadUrl()
        {
            return WithWebBase(StringTable.oev());
        }
    }
}
