/*
 * Adds utm_source, utm_medium and utm_campaign query parameters to a URL and opens it with the
 * macOS open command. The Campaign constants are values for utm_campaign. The source is the given
 * tracking code or the application's own.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TrackingManager
    {
        #region Constants

        public static readonly string CampaignAbout = "about";
        public static readonly string CampaignCheckUpdate = "update";
        public static readonly string CampaignCloud = "cloud";
        public static readonly string CampaignDefault = "default";
        public static readonly string CampaignDVLS = "dvls";
        public static readonly string CampaignEnterpriseOnly = "enterpriseonly";
        public static readonly string CampaignHelp = "help";
        public static readonly string CampaignInfo = "info";
        public static readonly string CampaignRegistration = "registration";
        public static readonly string CampaignSessionAddOnManager = "addonmanager";
        public static readonly string CampaignSessionScriptToolManager = "sessionscripttoolmanager";
        public static readonly string CampaignTrial = "trial";

        public static readonly string TrackingInApp = "rdm-in-app-browser";

        #endregion

        public static string CreateUrl(string url)
        {
            return CreateUrl(url, CampaignDefault);
        }

        /// <summary>
        /// A null campaign becomes CampaignDefault. For example, "page?b=1#top" with campaign
        /// "help" and code T gives
        /// "page?b=1&amp;utm_source=T&amp;utm_medium=native&amp;utm_campaign=help#top".
        /// </summary>
        public static string CreateUrl(string url, string campaign, string trackingCode = null)
        {
            if (campaign == null)
            {
                campaign = CampaignDefault;
            }

            var trackedUrl = url;
            var fragment = string.Empty;

            // Remove fragment if any
            if (url.Contains("#"))
            {
                // The fragment is cut off and added back at the end, so the parameters stay in the
                // query part.
                var urlParts = url.Split(new[] { "#" }, StringSplitOptions.None);
                trackedUrl = urlParts[0];
                fragment = "#" + urlParts[1];
            }

            if (string.IsNullOrEmpty(trackingCode))
                trackingCode = ApplicationManager.Descriptor.TrackingCode;

            // Uses "&" when the URL already has a query, otherwise "?".
            if (trackedUrl.Contains("?")) trackedUrl += "&"; else trackedUrl += "?";
            return string.Format("{0}utm_source={2}&utm_medium=native&utm_campaign={1}{3}", trackedUrl, campaign, trackingCode, fragment);
        }


        public static void OpenUrl(string url)
        {
            OpenUrl(url, null);
        }


        public static void OpenUrl(string url, string campaign)
        {
            // A null or empty URL opens nothing and shows no error.
            if (string.IsNullOrEmpty(url))
                return;

            url = CreateUrl(url, campaign);
            try
            {
                // Starting open can throw. The exception is logged and the user sees an error
                // message with the URL.
                Process.Start("open", url);
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception, true);
                UIService.ShowErrorMessage(MsgResources.UnableToOpenTheUrl + url, false);
            }
        }
    }
}
