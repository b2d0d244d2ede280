/*
 * Hands the UI blank bitmaps sized by their use: 16×16 for small images, 32×32 for large ones and
 * 24×24 for section images. Every getter is expression-bodied, so each read makes a new Bitmap and
 * two callers never share an instance. The image name and effect arguments are accepted but do not
 * change the result.
 */
using System.Drawing;

namespace Daldevel.RemoteDesktopManager
{
    public enum ImageEffect
    {
        /// <summary>
        /// None is the only effect defined here.
        /// </summary>
        None
    }

    /// <summary>
    /// The names of the application's vector images.
    /// </summary>
    public static class SvgNames
    {
        public const string ApplicationRDM = "ApplicationRDM";
        public const string CiscoAnyConnectVPN = "CiscoAnyConnectVPN";
        public const string OpenVPN = "OpenVPN";
        public const string Viscosity = "Viscosity";
        public const string Warning = "Warning";
    }

    /// <summary>
    /// The application's images: there is no art, so each is a blank placeholder of its size.
    /// </summary>
    public static class ImageResources
    {
        /// <summary>
        /// Each read makes a new disposable Bitmap, so a caller can dispose its copy without
        /// affecting any other image.
        /// </summary>
        static Image Small => new Bitmap(16, 16);

        static Image Large => new Bitmap(32, 32);

        public static Image BatchActionAutomaticAutofillWebSmall => Small;
        public static Image BatchActionAutomaticAutofillWebLarge => Large;
        public static Image BatchActionConvertPuttyRebexToDaldevelTerminalSmall => Small;
        public static Image BatchActionConvertPuttyRebexToDaldevelTerminalLarge => Large;
        public static Image BatchActionConvertWebBrowserToWebSmall => Small;
        public static Image BatchActionConvertWebBrowserToWebLarge => Large;
        public static Image BatchActionConvertWebToWebBrowserSmall => Small;
        public static Image BatchActionConvertWebToWebBrowserLarge => Large;
        public static Image BatchActionDetectMacAddressesSmall => Small;
        public static Image BatchActionDetectMacAddressesLarge => Large;
        public static Image MacroScriptAppleScriptSmall => Small;
        public static Image MacroScriptAppleScriptLarge => Large;

        public static Image RibbonExecuteMacroLarge => Large;

        /// <summary>
        /// Both arguments are ignored, so any name, including one missing from SvgNames, gives a
        /// 32×32 blank.
        /// </summary>
        public static Image GetLargeImage(string svgName, ImageEffect? effect) => Large;

        /// <summary>
        /// The arguments are ignored here as well, and each call makes a new 24×24 bitmap.
        /// </summary>
        public static Image GetSectionImage(string svgName, ImageEffect effect) => new Bitmap(24, 24);
    }
}
