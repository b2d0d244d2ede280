/*
 * Reports whether the web-login browser extensions are installed in each browser's default
 * per-user profile folder, and whether they are out of date. Each *PluginState method reads the
 * installed version through the matching Get*VersionInstalled method and compares it with the
 * latest version listed in product information text downloaded from the ProductInfoUrl option.
 * That text is fetched lazily into ExternalAddOnLines and kept for the process lifetime. All
 * version strings go through GetVersion. Lookup failures are logged and mapped to null or false,
 * so callers see NotInstalled rather than an exception.
 */
using AppKit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Foundation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class BrowserExtensionManager
    {
        /// <summary>
        /// The *_EXTENSION_NAME values double as keys in the product information lines, such as
        /// "&lt;name&gt;.Version=".
        /// </summary>
        public const string CHROME_EXTENSION_NAME = "WebLoginChrome";
        private const string CHROME_EXTENSION_ID = "neimonjjffhehnojilepgfejkneaidmo";
        public const string FIREFOX_EXTENSION_NAME = "WebLoginFirefox";
        private const string FIREFOX_EXTENSION_ID = "DWLFirefox@daldevel.net";
        public const string OPERA_EXTENSION_NAME = "WebLoginOpera";
        private const string OPERA_EXTENSION_ID = "pbgddncilcopdjinhhijbopkihcnhmed";
        public const string SAFARI_EXTENSION_NAME = "WebLoginSafari";
        private const string SAFARI_EXTENSION_ID = "Daldevel Web Login";

        /// <summary>
        /// Leading tildes are expanded to the user's home folder by ExpandTildeInPath when the
        /// paths are built.
        /// </summary>
        private const string DEFAULT_CHROME_EXTENSION_PATH = "~/Library/Application Support/Google/Chrome/Default/Extensions";
        private const string DEFAULT_FIREFOX_EXTENSION_PATH = "~/Library/Application Support/Firefox/Profiles";
        private const string DEFAULT_OPERA_EXTENSION_PATH = "~/Library/Application Support/com.operasoftware.Opera/Extensions";
        private const string DEFAULT_SAFARI_EXTENSION_PATH = "~/Library/Safari/Extensions";
        private const string EXTERNAL_ADDON_MENU = "https://www.vendor.example/Home/BrowserExtensions";

        /// <summary>
        /// Null until ExternalAddOnLines first runs.
        /// </summary>
        private static string[] externalAddOnInfos = null;

        public static string BrowserExtensionWebMenu
        {
            get
            {
                return EXTERNAL_ADDON_MENU;
            }
        }

        public static string ChromeExtensionFullPath
        {
            get
            {
                // The extension ID is the folder name under the extensions folder. Version
                // subfolders inside it are read by GetChromeExtensionVersionInstalled.
                return FileUtils.Combine(((NSString)DEFAULT_CHROME_EXTENSION_PATH).ExpandTildeInPath(), CHROME_EXTENSION_ID);
            }
        }
        public static string ChromeExtensionName
        {
            get
            {
                return CHROME_EXTENSION_NAME;
            }
        }

        public static string ChromeHelpUrl
        {
            get
            {
                return "https://api.vendor.example/redirection/e96f8b59-d19f-49ea-b95c-5aa5732511a6";
            }
        }
        /// <summary>
        /// Returns all external add-on info lines of the product information web page.
        /// </summary>
        public static string[] ExternalAddOnLines
        {
            get
            {
                // Only a null field triggers a download, so whatever GetExternalAddOnLines returns
                // first is reused by every later GetLastExtensionVersion and GetExternalAddOnUrl
                // call.
                if (externalAddOnInfos == null)
                {
                    externalAddOnInfos = GetExternalAddOnLines();
                }
                return externalAddOnInfos;
            }
        }

        public static string FirefoxExtensionDefaultPath
        {
            get
            {
                return ((NSString)DEFAULT_FIREFOX_EXTENSION_PATH).ExpandTildeInPath();
            }
        }

        public static string FirefoxExtensionName
        {
            get
            {
                return FIREFOX_EXTENSION_NAME;
            }
        }
        public static string FirefoxHelpUrl
        {
            get
            {
                return "https://api.vendor.example/redirection/dc44d5a6-8d53-4e38-9025-e569af2c2259";
            }
        }

        public static string OperaExtensionFullPath
        {
            get
            {
                return FileUtils.Combine(((NSString)DEFAULT_OPERA_EXTENSION_PATH).ExpandTildeInPath(), OPERA_EXTENSION_ID);
            }
        }

        public static string OperaExtensionName
        {
            get
            {
                return OPERA_EXTENSION_NAME;
            }
        }

        public static string OperaHelpUrl
        {
            get
            {
                return "https://api.vendor.example/redirection/46a83559-bb88-4f8a-a8d1-bc455e0e9b0a";
            }
        }

        public static string SafariExtensionFullPath
        {
            get
            {
                // The path names a single package file, not a folder, so IsSafariExtensionIntalled
                // tests it with File.Exists.
                return FileUtils.Combine(((NSString)DEFAULT_SAFARI_EXTENSION_PATH).ExpandTildeInPath(), SAFARI_EXTENSION_ID + ".safariextz");
            }
        }
        public static string SafariExtensionName
        {
            get
            {
                return SAFARI_EXTENSION_NAME;
            }
        }

        /// <summary>
        /// The result is NotInstalled when the folder is missing or no version can be parsed. It is
        /// Installed when the latest version is unknown, for example when the download failed. It
        /// is NeedUpdate only when the installed version is strictly lower.
        /// </summary>
        public static ExtensionStatus ChromePluginState()
        {
            if (!IsChromeExtensionInstalled())
            {
                return ExtensionStatus.NotInstalled;
            }

            Version installedVersion = GetChromeExtensionVersionInstalled();
            if (installedVersion == null)
            {
                return ExtensionStatus.NotInstalled;
            }

            Version lastExtensionVersion = GetLastExtensionVersion(CHROME_EXTENSION_NAME);
            if (lastExtensionVersion == null)
            {
                return ExtensionStatus.Installed;
            }

            if (installedVersion < lastExtensionVersion)
            {
                return ExtensionStatus.NeedUpdate;
            }

            return ExtensionStatus.Installed;
        }

        /// <summary>
        /// Only profile folders directly under the profiles folder whose names end in ".default"
        /// are searched. The first one holding extensions/&lt;ID&gt;.xpi wins, and no match or any
        /// error gives null.
        /// </summary>
        public static string FirefoxExtensionFullPath()
        {

            try
            {
                if (!Directory.Exists(FirefoxExtensionDefaultPath))
                {
                    return null;
                }
                foreach (string directory in Directory.EnumerateDirectories(FirefoxExtensionDefaultPath, "*.default"))
                {

                    string path = FileUtils.Combine(directory, "extensions");
                    path = FileUtils.Combine(path, FIREFOX_EXTENSION_ID + ".xpi");
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return null;
            }
        }

        /// <summary>
        /// There is no separate installed check; a null version from the .xpi lookup means
        /// NotInstalled.
        /// </summary>
        public static ExtensionStatus FirefoxPluginState()
        {

            Version installedVersion = GetFirefoxExtensionVersionInstalled();
            if (installedVersion == null)
            {
                return ExtensionStatus.NotInstalled;
            }

            Version lastExtensionVersion = GetLastExtensionVersion(FIREFOX_EXTENSION_NAME);
            if (lastExtensionVersion == null)
            {
                return ExtensionStatus.Installed;
            }

            if (installedVersion < lastExtensionVersion)
            {
                return ExtensionStatus.NeedUpdate;
            }

            return ExtensionStatus.Installed;
        }

        public static Version GetChromeExtensionVersionInstalled()
        {

            try
            {
                if (!IsChromeExtensionInstalled())
                {
                    return null;
                }

                foreach (string directory in Directory.EnumerateDirectories(ChromeExtensionFullPath))
                {
                    return GetVersion(Path.GetFileName(directory));
                }
                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return null;
            }

        }

        /// <summary>
        /// The search is a case-insensitive prefix match on "&lt;name&gt;.Url=", and the text after
        /// the prefix keeps its case. For example, name "WebLoginOpera" matches the line
        /// "webloginopera.url=X" and returns "X". The first matching line wins, and no match gives
        /// an empty string.
        /// </summary>
        public static string GetExternalAddOnUrl(string name)
        {
            if (ArrayUtils.IsNullOrEmpty(ExternalAddOnLines))
            {
                return String.Empty;
            }

            string lineToSearch = String.Format("{0}.Url=", name).ToUpper();
            foreach (string line in ExternalAddOnLines)
            {
                if (line.ToUpper().StartsWith(lineToSearch))
                {
                    return line.Substring(lineToSearch.Length);
                }
            }
            return String.Empty;
        }

        public static Version GetFirefoxExtensionVersionInstalled()
        {

            try
            {
                string path = FirefoxExtensionFullPath();

                if (String.IsNullOrEmpty(path))
                {
                    return null;
                }

                // The .xpi package is read as a zip archive, and only its manifest.json is
                // extracted as text.
                string manifest = Compression.ZipHelper.GetFileInZipFile(location: path, fileName: "manifest.json");

                if (String.IsNullOrEmpty(manifest))
                {
                    return null;
                }

                JObject manifestObj = JObject.Parse(manifest);

                // If the manifest has no "version" property, the indexer yields null. The ToString
                // call then throws, and the catch returns null.
                return GetVersion(manifestObj["version"].ToString());
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return null;
            }

        }

        /// <summary>
        /// This uses the same case-insensitive prefix rule as GetExternalAddOnUrl, with ".Version="
        /// instead of ".Url=". A missing or empty line list gives null, which the *PluginState
        /// methods treat as "latest unknown".
        /// </summary>
        public static Version GetLastExtensionVersion(string name)
        {
            if (ArrayUtils.IsNullOrEmpty(ExternalAddOnLines))
            {
                return null;
            }

            string lineToSearch = String.Format("{0}.Version=", name).ToUpper();
            foreach (string line in ExternalAddOnLines)
            {
                if (line.ToUpper().StartsWith(lineToSearch))
                {
                    return GetVersion(line.Substring(lineToSearch.Length));
                }
            }
            return null;
        }

        public static Version GetOperaExtensionVersionInstalled()
        {

            try
            {
                if (!IsOperaExtensionInstalled())
                {
                    return null;
                }

                // As with the Chrome folder, the first version subfolder found is the one parsed.
                foreach (string directory in Directory.EnumerateDirectories(OperaExtensionFullPath))
                {
                    return GetVersion(Path.GetFileName(directory));
                }
                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return null;
            }

        }

        public static Version GetSafariExtensionVersionInstalled()
        {
            // Set by the extraction call so that the finally block can remove the temporary
            // folder, even after an early return or an exception.
            string temporarydirExtraction = null;
            try
            {
                string path = SafariExtensionFullPath;

                if (String.IsNullOrEmpty(path))
                {
                    return null;
                }

                // The .safariextz package is opened as a xar archive and only Info.plist is
                // extracted. The returned path points inside temporarydirExtraction.
                string infoPlistPath = XarHelper.ExtractFileFromXarFile(path, "Info.plist", out temporarydirExtraction);
                if (String.IsNullOrEmpty(infoPlistPath))
                {
                    return null;
                }

                NSDictionary plist = NSDictionary.FromFile(infoPlistPath);

                // The version is taken from the CFBundleVersion key. A missing key, a non-string
                // value or an empty string each give null.
                NSString key = new NSString("CFBundleVersion");
                if (!plist.ContainsKey(key))
                {
                    return null;
                }

                NSString version = plist.ValueForKey(key) as NSString;
                if (version == null)
                {
                    return null;
                }


                string versionValue = version.ToString();

                if (String.IsNullOrEmpty(versionValue))
                {
                    return null;
                }

                return GetVersion(versionValue);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return null;
            }
            finally
            {
                // Deletion is recursive, and a failure here is logged without replacing the
                // method's result.
                if (!String.IsNullOrEmpty(temporarydirExtraction))
                {
                    if (Directory.Exists(temporarydirExtraction))
                    {
                        try
                        {
                            Directory.Delete(temporarydirExtraction, true);
                        }
                        catch (Exception e)
                        {
                            LogManager.LogError(e);
                        }
                    }
                }
            }
        }

        public static bool IsChromeExtensionInstalled()
        {
            try
            {
                if (Directory.Exists(ChromeExtensionFullPath))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return false;
            }
        }

        public static bool IsOperaExtensionInstalled()
        {
            try
            {
                if (Directory.Exists(OperaExtensionFullPath))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return false;
            }
        }

        /// <summary>
        /// SafariExtensionFullPath ends in ".safariextz", the package's single archive file.
        /// </summary>
        public static bool IsSafariExtensionIntalled()
        {
            try
            {
                if (File.Exists(SafariExtensionFullPath))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, logPerformance: false, logLocalTimeStamp: true);
                return false;
            }
        }

        /// <summary>
        /// Only these three values give true; every other WebBrowserApplication value gives false.
        /// </summary>
        public static bool IsSupported(WebBrowserApplication webBrowserApplication)
        {
            return (webBrowserApplication == WebBrowserApplication.Safari ||
                    webBrowserApplication == WebBrowserApplication.Opera ||
                    webBrowserApplication == WebBrowserApplication.Firefox);
        }

        /// <summary>
        /// This follows the same NotInstalled / Installed / NeedUpdate rules as ChromePluginState,
        /// but without a separate folder check.
        /// </summary>
        public static ExtensionStatus OperaPluginState()
        {
            Version installedVersion = GetOperaExtensionVersionInstalled();
            if (installedVersion == null)
            {
                return ExtensionStatus.NotInstalled;
            }

            Version lastExtensionVersion = GetLastExtensionVersion(OPERA_EXTENSION_NAME);
            if (lastExtensionVersion == null)
            {
                return ExtensionStatus.Installed;
            }

            if (installedVersion < lastExtensionVersion)
            {
                return ExtensionStatus.NeedUpdate;
            }

            return ExtensionStatus.Installed;
        }

        /// <summary>
        /// The installed version comes from the extracted Info.plist, so a missing package and an
        /// unreadable one both give NotInstalled.
        /// </summary>
        public static ExtensionStatus SafariPluginState()
        {
            Version installedVersion = GetSafariExtensionVersionInstalled();
            if (installedVersion == null)
            {
                return ExtensionStatus.NotInstalled;
            }

            Version lastExtensionVersion = GetLastExtensionVersion(SAFARI_EXTENSION_NAME);
            if (lastExtensionVersion == null)
            {
                return ExtensionStatus.Installed;
            }

            if (installedVersion < lastExtensionVersion)
            {
                return ExtensionStatus.NeedUpdate;
            }

            return ExtensionStatus.Installed;
        }

        private static string[] GetExternalAddOnLines()
        {
            try
            {
                // Any download or read failure is logged silently and turns into ArrayUtils.Empty,
                // which is then cached by ExternalAddOnLines.
                string productInfo = StreamUtils.ReadFileContentFromWeb(OptionManager.Options.ProductInfoUrl);
                if (String.IsNullOrEmpty(productInfo))
                {
                    return ArrayUtils.Empty;
                }
                // Only CRLF line breaks are split on, by first turning them into '|'. For example,
                // "A.Version=1.2.3\r\nA.Url=x" gives two lines. Text that uses bare LF stays one
                // line, and a literal '|' also splits.
                string[] lines = productInfo.Replace("\r\n", "|").Split('|');
                if (ArrayUtils.IsNullOrEmpty(lines))
                {
                    return ArrayUtils.Empty;
                }
                return lines;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return ArrayUtils.Empty;
            }
        }

        private static Version GetVersion(string version)
        {
            try
            {
                if (String.IsNullOrEmpty(version))
                {
                    return null;
                }

                if (version.Contains("_"))
                {
                    version = version.Remove(version.IndexOf("_", StringComparison.Ordinal)).Trim();
                }

                if (version.Length == 5)
                {
                    version += ".0";
                }

                return new Version(version);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                LogManager.LogSilentError("getVersion with version =\"" + version + "\"");
                return null;
            }
        }

        private static NSString ToNSString(this string text)
        {
            return (NSString)text;
        }
    }
}
