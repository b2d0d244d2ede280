/*
 * Holds the two-factor descriptors, created once in the static constructor in this order: None,
 * Google Authenticator, Yubikey, Duo. They can be looked up by type or by name. There are three
 * validation paths that treat null and unconfigured info differently. Validate passes null.
 * ValidateDataSourceMode and ValidateServerMode reject null. An unconfigured entry passes data
 * source mode but fails server mode. EditDataSourceMFA runs the configuration dialog and saves the
 * user settings.
 */
using System.Collections.Generic;
using System.Linq;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class TwoFactorManager
    {
        private static readonly List<BaseTwoFactorDescriptor> descriptors;

        static TwoFactorManager()
        {
            descriptors = new List<BaseTwoFactorDescriptor>();

            GoogleAuthenticatorDescriptor = new GoogleAuthenticatorTwoFactorDescriptor();
            YubikeyDescriptor = new YubikeyTwoFactorDescriptor();
            DuoDescriptor = new DuoTwoFactorDescriptor();

            descriptors.Add(new NoTwoFactorDescriptor());
            descriptors.Add(GoogleAuthenticatorDescriptor);
            descriptors.Add(YubikeyDescriptor);
            descriptors.Add(DuoDescriptor);
        }

        public static BaseTwoFactorDescriptor[] Descriptors
        {
            // Returns a new array on each call, so callers cannot change the registered list.
            get { return descriptors.ToArray(); }
        }

        #region 2FA definitions

        public static DuoTwoFactorDescriptor DuoDescriptor { get; private set; }

        public static GoogleAuthenticatorTwoFactorDescriptor GoogleAuthenticatorDescriptor { get; private set; }

        public static YubikeyTwoFactorDescriptor YubikeyDescriptor { get; private set; }

        #endregion

        public static void EditDataSourceMFA(BaseConnectionDataSource dataSource)
        {
            // The dialog opens with the data source's method and info; settings are saved only
            // when the user does not cancel.
            var settings = dataSource.Context.CustomSecurity.UserSettings;

            // Info without a value opens the dialog with None selected.
            var twoFactorResult = UIService.ShowTwoFactorConfiguration(settings.TwoFactorInfo?.AuthenticationType ?? TwoFactorAuthenticationType.None, settings.TwoFactorInfo);

            if (!twoFactorResult.Canceled)
            {
                settings.TwoFactorInfo = twoFactorResult.Info;
                DataSourceManager.SaveUserSettings(dataSource.Engine);
            }
        }

        public static BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType)
        {
            // Returns the first match, or null when no descriptor has that type.
            return descriptors.FirstOrDefault(descriptor => descriptor.AuthenticationType == authenticationType);
        }

        public static BaseTwoFactorDescriptor FindByName(string name)
        {
            return descriptors.FirstOrDefault(descriptor => descriptor.Name == name);
        }


        public static bool Validate(TwoFactorInfo info)
        {
            if (info == null)
                return true;

            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
                return true;

            var descriptor = Find(info.AuthenticationType);

            if (descriptor == null)
                return false;

            // The descriptor check runs through UIService.InvokeAndReturn.
            return UIService.InvokeAndReturn(() =>
            {
                return descriptor.ValidateDataSourceMode(info);
            }, false);
        }

        public static bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            if (info == null)
                return false;

            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
                return true;

            var descriptor = Find(info.AuthenticationType);

            if (descriptor == null)
                return false;

            // Info that is not configured passes without running the descriptor's check.
            if (!info.IsConfigured)
                return true;

            // Duo info without a username takes all four Duo values from the data source. This
            // changes the info object passed in.
            if (info.AuthenticationType == TwoFactorAuthenticationType.Duo && string.IsNullOrEmpty(info.DuoUsername))
            {
                info.DuoApiHostname = dataSource.DuoApiHostname;
                info.DuoIntegrationKey = dataSource.DuoIntegrationKey;
                info.DuoSecretKey = dataSource.DuoSecretKey;
                info.DuoUsername = dataSource.DuoUsername;
            }

            return descriptor.ValidateDataSourceMode(info);
        }

        public static bool ValidateServerMode(TwoFactorInfo info)
        {
            if (info == null)
                return false;

            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
                return true;

            if (Find(info.AuthenticationType) == null)
                return false;

            // Server mode never runs the descriptor's check. A known type passes only when it is
            // configured.
            if (info.IsConfigured)
            {
                return true;
            }

            return false;
        }
    }
}
