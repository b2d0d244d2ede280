using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The options, read from the options files on first use and by LoadOptions.
    /// </summary>
    public static class OptionManager
    {
        public enum IsDevelopmentComputerOverrideValue
        {
            Auto,
            True,
            False
        }

        private static ApplicationOptions options;
        private static SensitiveOptions optionSensitive;

        public static ApplicationOptions Options => options ??= SerializationManager.LoadObjectFromFile<ApplicationOptions>(FileManager.OptionsFileName, true) ?? new ApplicationOptions();

        public static SensitiveOptions OptionSensitive => optionSensitive ??= SerializationManager.LoadObjectFromFile<SensitiveOptions>(FileManager.OptionsSensitiveFileName, true) ?? new SensitiveOptions();

        public static OptionExtension OptionExtension => Options.Extension;

        public static bool AllowMultiInstance => Options.AllowMultiInstance;

        public static IsDevelopmentComputerOverrideValue IsDevelopmentComputerOverride
        {
            get => Options.IsDevelopmentComputerOverride;
            set => Options.IsDevelopmentComputerOverride = value;
        }

        /// <summary>
        /// Reads the options files again and writes them back, so that they exist after the first
        /// start.
        /// </summary>
        public static void LoadOptions()
        {
            options = null;
            optionSensitive = null;
            SaveOptions();
            SaveOptionsSensitive();
        }

        public static void SaveOptions(bool silent = true)
        {
            SerializationManager.SaveObjectToFile(FileManager.OptionsFileName, Options);
        }

        /// <summary>
        /// Saves the options when the extension is theirs, not one that a file is being read into.
        /// </summary>
        public static void SaveExtension(OptionExtension extension)
        {
            if (options?.Extension == extension)
            {
                SaveOptions();
            }
        }

        public static void SaveOptionsSensitive()
        {
            SerializationManager.SaveObjectToFile(FileManager.OptionsSensitiveFileName, OptionSensitive);
        }
    }
}
