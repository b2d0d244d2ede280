/*
 * Application-wide static state and lifecycle for the macOS build. It covers startup in
 * InitializePhaseOne, shutdown through Dispose, DoExit and ForceExit, platform and descriptor
 * flags, and server certificate checks. InitializePhaseOne installs ValidateCertificate as the
 * ServicePointManager callback and hooks ShowPendingCertificatePrompts to the application Tick. A
 * failing certificate is queued by thumbprint and later shown to the user on a tick. The answer
 * then lands in the in-memory known list, the saved known list or a short-lived abort list. All
 * certificate collections and the abort timestamp are read and written only under certificateLock,
 * so the callback and the tick handler see one consistent state.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Reflection;
using Daldevel.Utils;
using System.Runtime.InteropServices;
using System.Linq;
using System.Net;
using System.Net.Security;
using Daldevel.Business.BackupManagement;
using Daldevel.Compression;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Protocols;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ApplicationManager
    {
        private const int AutoRefreshAzureTokenTicks = 300;

        /// <summary>
        /// Thumbprints the user aborted; ValidateCertificate refuses them without prompting until
        /// the shared timestamp is more than 10 seconds old, then clears the whole list.
        /// </summary>
        private static readonly List<string> abortedCertificates = new List<string>();
        private static readonly object certificateLock = new Object();
        /// <summary>
        /// Thumbprints accepted with "override once"; kept only for the life of the process, unlike
        /// ApplicationKnownCertificates, which is saved with the sensitive options.
        /// </summary>
        private static readonly List<string> knownCertificatesMemory = new List<string>();
        /// <summary>
        /// Failed certificates waiting for a prompt, keyed by thumbprint; while a key is present
        /// ValidateCertificate returns false for it at once, without building a chain or queueing
        /// again.
        /// </summary>
        private static readonly Dictionary<string, Tuple<X509Certificate2, X509Chain>> pendingCertificatePrompts = new Dictionary<string, Tuple<X509Certificate2, X509Chain>>();

        /// <summary>
        /// One timestamp for the whole abort list, so each new abort restarts the 10-second window
        /// for every aborted thumbprint, not just the new one.
        /// </summary>
        private static DateTime abortedCertificatesTimestamp;

        /// <summary>
        /// DesignMode starts true and only InitializePhaseOne turns it off, so code reached before
        /// startup sees design mode; StartDateTime is the base for RunningSinceText.
        /// </summary>
        static ApplicationManager()
        {
            StartDateTime = DateTime.Now;
            DesignMode = true;
        }

        /// <summary>
        /// Native macOS call that reports whether this process has been granted accessibility
        /// (assistive) permission.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        private extern static bool AXIsProcessTrusted();

        public static bool InitialSupportsAutomaticGraphicsSwitching { get; set; }

        public static bool IsMac
        {
            get { return true; }
        }

        /// <summary>
        /// When the process is not trusted, shows a message whose button opens the Security
        /// preference pane, then returns a second AXIsProcessTrusted result instead of true;
        /// returns true at once when already trusted.
        /// </summary>
        public static bool CheckAssistiveAccessEnabled()
        {
            if (!AXIsProcessTrusted())
            {
                UIService.ShowMessageWithAction(String.Format(MsgResources.XWouldLikeToControlThisComputerUsingAccessibilityFeatures, ApplicationName),
                    String.Format(MsgResources.GrantAccessToXInSystemPreferencesSecurityAndPrivacyPrivacyAccessibility, ApplicationName),
                    UIResources.butOpenSystemPreferences,
                    (sender, args) =>
                    {
                        Process.Start("/usr/bin/open", "/System/Library/PreferencePanes/Security.prefPane");
                    });

                //Return at this point since we can't reliably wait for AXIsProcessTrusted() to update
                //We need to wait for RDM to be restarted (and reflect this in IntroduceOSIntegration properly)
                return AXIsProcessTrusted();
            }

            return true;
        }

        /// <summary>
        /// Shutdown cleanup in three steps: delete the temp directory (the Sparkle subfolder path
        /// goes in the last array argument), force any pending backup, then log off every logged-in
        /// data source.
        /// </summary>
        public static void Dispose()
        {
            var tmpFilesPath = FileManager.TempDirectory;
            FileUtils.DeleteDirectory(tmpFilesPath, true, true, true, false, new string[] { }, new string[] { }, new string[] { Path.Combine(tmpFilesPath, "org.sparkle-project.Sparkle") });

            BackupManager.ForcePendingBackup();

            try
            {
                // An exception from any Logoff leaves this loop, so later data sources are not
                // logged off; the error is only shown on a development computer.
                foreach (BaseConnectionDataSource dataSource in DataSourceManager.DataSources)
                {
                    if (dataSource.IsLogged)
                    {
                        dataSource.Logoff(true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                if (SystemManager.IsDevelopmentComputer)
                    UIService.ShowErrorMessage(ex.ToString(), false);
            }
        }

        public static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }

        public static void DoExit()
        {
            Daldevel.RemoteDesktopManager.Services.Application.Shutdown();
        }

        /// <summary>
        /// Returns -1 when single-instance mode is on and another instance is already running,
        /// telling the caller to stop; returns null to continue startup.
        /// </summary>
        public static int? InitializePhaseOne(string[] args)
        {
            DesignMode = false;

            // Runs first, so that relative paths used by later steps resolve against the
            // application directory.
            EnsureApplicationCurrentDirectory();

            // Zip errors are logged silently, and an archive needing a password asks the user
            // through a login-style dialog.
            ZipHelper.OnLogException += new ZipHelper.LogExceptionHandler(ex => LogManager.LogSilentErrorWithoutErrorHandling(ex));
            ZipHelper.OnPromptForPassword += new ZipHelper.PromptForPasswordHandler(() =>
                {
                    return UIService.ShowLoginPassword(UIResources.lblZipPassword, ImageResources.GetLargeImage(SvgNames.ApplicationRDM, null));
                }
            );

            // The instance check runs before LoadOptions and is skipped when hosted by PowerShell,
            // so a PowerShell session never returns -1 here.
            if (!OptionManager.AllowMultiInstance)
            {
                InstanceManager.OneInstance = true;
                InstanceManager.InstanceName = ApplicationName;
                if (!PowerShellManager.IsPowerShell)
                {
                    if (!InstanceManager.CheckInstance())
                        return -1;
                }
            }

            OptionManager.LoadOptions();

            // Connections with no SSL policy errors pass straight through; any error goes to
            // ValidateCertificate with prompting on, which may queue the certificate and refuse
            // this attempt.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None || ValidateCertificate(certificate, chain);
            // Each tick drains the queue filled by ValidateCertificate, so prompts appear from the
            // Tick handler rather than from inside the validation callback.
            Services.Application.Tick += ShowPendingCertificatePrompts;

			DaldevelProtocols.SslCertificateKnownHostsPath = FileManager.CurrentSSLCertificateKnownHostFileName;
			
			var app = AppKit.NSApplication.SharedApplication;
			
			// Light maps to Aqua and Dark to DarkAqua; any other theme sets null, which in AppKit
			// lets the application follow the system appearance.
			app.Appearance = OptionManager.Options.Theme switch{
				MacUITheme.Light => AppKit.NSAppearance.GetAppearance(AppKit.NSAppearance.NameAqua),
				MacUITheme.Dark => AppKit.NSAppearance.GetAppearance(AppKit.NSAppearance.NameDarkAqua),
				_ => null
			};
			
            return null;
        }

        /// <summary>
        /// Asks about each certificate that failed while prompting was on; until it is asked, the
        /// certificate stays refused.
        /// </summary>
        private static void ShowPendingCertificatePrompts()
        {
            // The queue is copied under the lock and prompts run outside it, so the lock is not
            // held while a dialog waits for the user.
            X509Certificate2[] pending;
            lock (certificateLock)
            {
                pending = pendingCertificatePrompts.Values.Select(p => p.Item1).ToArray();
            }

            foreach (var cert in pending)
            {
                ShowCertificatePrompt(cert);
                // The entry is removed only after the user answers, so validations during the open
                // dialog keep failing fast instead of queueing a second prompt.
                lock (certificateLock)
                {
                    pendingCertificatePrompts.Remove(cert.Thumbprint);
                }
            }
        }

        /// <summary>
        /// OverrideOnce stores the thumbprint in memory and returns true; OverridePermanent adds it
        /// to the sensitive options, saves them and returns true. Abort records it with a fresh
        /// timestamp and returns false. Any other response returns false and records nothing, so
        /// the next failing validation queues a new prompt.
        /// </summary>
        public static bool ShowCertificatePrompt(X509Certificate2 cert)
        {
            var s = UIService.ShowUntrustedCertificatePrompt(cert);

            lock (certificateLock)
            {
                switch (s)
                {
                    case SslCertificateVerifyResponse.OverrideOnce:
                        knownCertificatesMemory.Add(cert.Thumbprint);
                        return true;

                    case SslCertificateVerifyResponse.OverridePermanent:
                        OptionManager.OptionSensitive.ApplicationKnownCertificates.Add(cert.Thumbprint);
                        OptionManager.SaveOptionsSensitive();
                        return true;

                    case SslCertificateVerifyResponse.Abort:
                        abortedCertificatesTimestamp = DateTime.Now;
                        abortedCertificates.Add(cert.Thumbprint);
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// The order of checks matters: ignore settings, null certificate, pending prompt, recent
        /// abort, known lists, then chain build. Example: abort at 12:00:00, a check at 12:00:05 is
        /// refused at once. At 12:00:11 the abort list is cleared and the certificate goes on to a
        /// full chain build, which may queue another prompt.
        /// </summary>
        public static bool ValidateCertificate(X509Certificate certificate, X509Chain chain, bool prompt = true)
        {
            if (OptionManager.Options.IgnoreApplicationCertificateErrors || PolicyManager.Policy.IgnoreApplicationCertificateErrors)
            {
                return true;
            }

            if (certificate == null)
            {
                return false;
            }

            X509Certificate2 cert;
            lock (certificateLock)
            {
                // Wrapped as X509Certificate2 to get Thumbprint, the key for every list here, and
                // to pass to chain.Build.
                cert = new X509Certificate2(certificate);

                if (pendingCertificatePrompts.ContainsKey(cert.Thumbprint))
                {
                    return false;
                }

                if (abortedCertificates.Count > 0)
                {
                    // Expiry clears the list as a whole; entries have no individual ages.
                    if (abortedCertificatesTimestamp.AddSeconds(10) < DateTime.Now)
                    {
                        abortedCertificates.Clear();
                    }
                    else if (abortedCertificates.Contains(cert.Thumbprint))
                    {
                        return false;
                    }
                }

                // Known certificates are accepted before any chain build, so they skip both
                // revocation and chain errors.
                if (OptionManager.OptionSensitive.ApplicationKnownCertificates.Contains(cert.Thumbprint) || knownCertificatesMemory.Contains(cert.Thumbprint))
                {
                    return true;
                }

                // The default is online revocation excluding the root. The policy value 1 forces
                // the check on, 2 forces it off, and any other value keeps the user option.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;

                var checkRevocation = OptionManager.Options.CheckForServerCertificateRevocation;
                switch (PolicyManager.Policy.CheckForServerCertificateRevocation)
                {
                    case 1:
                        checkRevocation = true;
                        break;
                    case 2:
                        checkRevocation = false;
                        break;
                }

                // A certificate with exactly this subject never gets a revocation check, whatever
                // the option or policy says.
                if (certificate.Subject.Equals("CN=keen.io"))
                {
                    checkRevocation = false;
                }

                if (checkRevocation == false)
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                }

                if (chain.Build(cert))
                {
                    return true;
                }

                // Accepts a failed build when every status is RevocationStatusUnknown or
                // OfflineRevocation, meaning revocation data could not be reached. The loop stops
                // at the first other status. An empty ChainStatus also counts as accepted.
                var onlyRevocationCheckIssues = true;

                foreach (X509ChainStatus x509ChainStatus in chain.ChainStatus)
                {
                    if (!onlyRevocationCheckIssues)
                    {
                        break;
                    }

                    var status = x509ChainStatus.Status;

                    bool revocationCheckIssue =
                        status == X509ChainStatusFlags.RevocationStatusUnknown ||
                        status == X509ChainStatusFlags.OfflineRevocation;

                    if (!revocationCheckIssue)
                    {
                        onlyRevocationCheckIssues = false;
                    }
                }

                if (onlyRevocationCheckIssues)
                {
                    return true;
                }

                // DiagnoseCertificate rebuilds the chain with the same revocation rules and also
                // runs certutil, so this happens only at the Errors debug level.
                if (OptionManager.Options.IsDebugLevel(DebugLevel.Errors))
                {
                    LogCertificateValidation(cert, chain);
                }

                // With prompt false the failure is returned without queueing, so no dialog
                // follows.
                if (prompt && !pendingCertificatePrompts.ContainsKey(cert.Thumbprint))
                {
                    pendingCertificatePrompts.Add(cert.Thumbprint, Tuple.Create(cert, chain));
                }

                return false;
            }
        }

        private static void LogCertificateValidation(X509Certificate2 certificate, X509Chain chain)
        {
            LogManager.LogDebug(DiagnoseCertificate(new X509Certificate2Collection(certificate), chain));
        }

        private static event EventHandler applicationClosing;
        /// <summary>
        /// The explicit accessors forward to the private applicationClosing field, which holds the
        /// subscribers.
        /// </summary>
        public static event EventHandler ApplicationClosing
        {
            add
            {
                applicationClosing += value;
            }
            remove
            {
                applicationClosing -= value;
            }
        }

        public static string ApplicationName
        {
            get
            {
                return Descriptor.ApplicationName;
            }
        }

        /// <summary>
        /// Builds a new array on every read, in a fixed order: connection types, then session tool
        /// types, then credential types.
        /// </summary>
        public static IConnectionTypeDescriptor[] ConnectionTypeDescriptors
        {
            get
            {
                var descriptors = new List<IConnectionTypeDescriptor>();
                descriptors.AddRange(ConnectionTypeManager.Descriptors);
                descriptors.AddRange(SessionToolTypeManager.Descriptors);
                descriptors.AddRange(CredentialTypeManager.Descriptors);
                return descriptors.ToArray();
            }
        }

        private static ApplicationDescriptor descriptor;
        /// <summary>
        /// Created on first read when none was set; assigning null makes the next read create a new
        /// RemoteDesktopManagerDescriptor.
        /// </summary>
        public static ApplicationDescriptor Descriptor
        {
            get
            {
                return descriptor ?? (descriptor = new RemoteDesktopManagerDescriptor());
            }
            set
            {
                descriptor = value;
            }
        }

        public static bool DesignMode { get; internal set; }

        public static int InitialHttpBrowserLinkerPort { get; set; }

        public static bool Is32Bit
        {
            get
            {
                return SystemUtils.RunningInX86;
            }
        }

        public static bool Is64Bit
        {
            get
            {
                return !SystemUtils.RunningInX86;
            }
        }

        public static bool IsAgent
        {
            get
            {
                return Descriptor.ApplicationType == ApplicationType.Agent;
            }
        }

        public static bool IsDVLSConsole
        {
            get
            {
                return false;
            }
        }

        public static bool IsExiting { get; set; }

        public static bool IsHubImporter
        {
            get
            {
                return Descriptor.ApplicationType == ApplicationType.Importer;
            }
        }

        public static bool IsLauncher
        {
            get
            {
                return false;
            }
        }

        public static bool IsRemoteDesktopManager
        {
            get
            {
                return Descriptor.ApplicationType == ApplicationType.RemoteDesktopManager;
            }
        }

        public static bool IsSleeping { get; set; }

        public static string MemoryUsageText
        {
            get
            {
                return string.Format(UIResources.lblMemoryUsageValue, SystemManager.CurrentMemoryUsage, UIResources.lblMB);
            }
        }

        public static string RunningSinceText
        {
            get
            {
                return string.Format(UIResources.lblRunningSinceValue, FormatManager.FormatTimeSpan(DateTime.Now - StartDateTime));
            }
        }

        public static DateTime StartDateTime { get; private set; }

        public static string Version
        {
            get
            {
                return SystemManager.AssemblyVersion;
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty collection or a null chain. Otherwise it
        /// applies the same option/policy revocation rules as ValidateCertificate to the given
        /// chain, changing its policy. It then writes a text block per certificate: name, issuer,
        /// expiry, thumbprint, revocation settings, build result, chain elements and certutil
        /// output.
        /// </summary>
        public static string DiagnoseCertificate(X509Certificate2Collection certificates, X509Chain chain)
        {
            if ((certificates == null) || (certificates.Count <= 0) || (chain == null))
                return String.Empty;

            var checkRevocation = OptionManager.Options.CheckForServerCertificateRevocation;
            switch (PolicyManager.Policy.CheckForServerCertificateRevocation)
            {
                case 1:
                    checkRevocation = true;
                    break;
                case 2:
                    checkRevocation = false;
                    break;
            }
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
            if (checkRevocation == false)
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            }

            var diagnoseContent = String.Empty;
            foreach (X509Certificate2 certificate in certificates)
            {
                string strLF = Environment.NewLine;
                diagnoseContent += "================================================" + strLF;

                diagnoseContent += "==============CERTIFICATE  DIAGNOSTIC FOR " + certificate.GetNameInfo(X509NameType.SimpleName, false) + " =================" + strLF;

                diagnoseContent += "ISSUED TO : " + certificate.GetNameInfo(X509NameType.SimpleName, false) + strLF;

                diagnoseContent += "ISSUER : " + certificate.Issuer + string.Empty + strLF;

                diagnoseContent += "EXPIRATION : " + certificate.GetExpirationDateString() + strLF;

                diagnoseContent += "THUMBPRINT : " + certificate.Thumbprint + strLF;

                diagnoseContent += "REVOCATION MODE : " + chain.ChainPolicy.RevocationMode + strLF;

                diagnoseContent += "REVOCATION FLAG : " + chain.ChainPolicy.RevocationFlag + strLF;

                // Build runs here, before the loop, so ChainElements below describes this
                // certificate's chain and not one built earlier.
                diagnoseContent += "CERTIFICATE VALID : " + chain.Build(certificate) + strLF;

                diagnoseContent += "CERTIFICATE CHAIN :" + strLF;
                diagnoseContent += strLF;

                for (int i = 0; i < chain.ChainElements.Count; i++)
                {
                    X509ChainElement chainElement = chain.ChainElements[i];
                    // An element counts as valid when it has no status entries at all.
                    var isValid = chainElement.ChainElementStatus.Length == 0;
                    string isValidText = "Valid";
                    if (!isValid)
                        isValidText = "Not Valid";

                    // Index 0 is checked first, so in a one-element chain the only certificate is
                    // labelled LEAF, never Root; Root lines carry no validity text.
                    if (i == 0)
                    {
                        diagnoseContent += "[LEAF] - " + isValidText + " - " + chainElement.Certificate.Subject + strLF;
                        if (!isValid)
                        {
                            foreach (X509ChainStatus chainStatus in chainElement.ChainElementStatus)
                            {
                                // No line break follows each status, so several statuses for one
                                // element run together on one line.
                                diagnoseContent += "Certificate status : " + chainStatus.Status + "," + chainStatus.StatusInformation;
                            }
                        }
                    }
                    else if (i == (chain.ChainElements.Count - 1))
                    {
                        diagnoseContent += "[Root] - " + chainElement.Certificate.Subject + strLF;
                    }
                    else
                    {
                        diagnoseContent += "[Intermediate] - " + isValidText + " - " + chainElement.Certificate.Subject + strLF;
                        if (!isValid)
                        {
                            foreach (X509ChainStatus chainStatus in chainElement.ChainElementStatus)
                            {
                                diagnoseContent += "Certificate status : " + chainStatus.Status + "," + chainStatus.StatusInformation;
                            }
                        }
                    }
                }

                diagnoseContent += "TIME ISO-8601 UTC: " + DateTime.UtcNow.ToString("o") + strLF;
                diagnoseContent += "=================DIAGNOSE OUTPUT===================" + strLF;
                diagnoseContent += DiagnoseCertificateInternal(certificate);
                diagnoseContent += "=================DIAGNOSE END FOR " + certificate.GetNameInfo(X509NameType.SimpleName, false) + "===================" + strLF;
            }

            return diagnoseContent;
        }

        /// <summary>
        /// Writes the certificate's DER export to a temp file and runs certutil.exe -verify on it,
        /// returning its standard output. Any exception is logged silently and gives an empty
        /// string.
        /// </summary>
        public static string DiagnoseCertificateInternal(X509Certificate certificate)
        {
            if (certificate == null)
                return string.Empty;

            try
            {
                //Write cert to temp file to execute command line
                string filePath = Path.GetTempFileName();
                File.WriteAllBytes(filePath, certificate.Export(X509ContentType.Cert));

                Process procSSl = new Process();
                procSSl.StartInfo.UseShellExecute = false;
                procSSl.StartInfo.RedirectStandardOutput = true;
                procSSl.StartInfo.CreateNoWindow = true;
                procSSl.StartInfo.FileName = "certutil.exe";
                procSSl.StartInfo.Arguments = "-verify \"" + filePath + "\"";
                procSSl.Start();
                // Output is read to the end before WaitForExit, so the child cannot stall on a
                // full output pipe while this thread waits for it.
                var readSsl = procSSl.StandardOutput.ReadToEnd();

                //Wait for procSSl to finishs and then delete temp file
                procSSl.WaitForExit();
                File.Delete(filePath);
                return readSsl;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// A null application directory becomes an empty string before it is passed to
        /// SetCurrentDirectory.
        /// </summary>
        public static void EnsureApplicationCurrentDirectory()
        {
            System.IO.Directory.SetCurrentDirectory(Daldevel.Utils.StringUtils.NullToEmpty(FileManager.ApplicationDirectory));
        }

        /// <summary>
        /// When AutoLockOnClose is True, disconnects the data source through LockManager with the
        /// ApplicationClosed state, then shuts the application down. It returns true in every case.
        /// </summary>
        public static bool ForceExit(bool doExit = true, bool unattended = false, bool saveOpenedConnections = true, bool saveOptions = true)
        {
            if (ConnectionManager.DataSourceSettings.AutoLockOnClose == DefaultBoolean.True)
            {
                LockManager.DisconnectDataSource(AutoDisconnectState.ApplicationClosed);
            }

            Services.Application.Shutdown();

            return true;
        }
    }
}
