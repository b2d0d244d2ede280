/*
 * Runs the application's launch, continue-activity and terminate callbacks. At launch, phase-one
 * initialization may end the process with an exit code; otherwise the data sources open, the first
 * one becomes current and logged in, and the once-a-second tick and startup services start. At
 * termination the opened entries are saved before the application is disposed.
 */
using AppKit;
using Daldevel.RemoteDesktopManager.Managers;
using Foundation;

namespace RemoteDesktopManager
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        public override void DidFinishLaunching(NSNotification notification)
        {
            var exitCode = ApplicationManager.InitializePhaseOne(NSProcessInfo.ProcessInfo.Arguments);
            // A non-null code ends the process here, before any data source is opened.
            if (exitCode != null)
            {
                Environment.Exit(exitCode.Value);
            }

            DataSourceManager.Open();
            ConnectionManager.DataSource = DataSourceManager.DataSources[0];
            ConnectionManager.DataSource.IsLogged = true;

            Daldevel.RemoteDesktopManager.Services.Application.StartTick();
            TrayNotifierManager.Initialize();
            PlayListManager.OpenPlayListOnStartup();
            PrivateConnectionManager.Refresh();
            SpotlightManager.LoadItemInSpotlight();
        }

        public override bool ContinueUserActivity(NSApplication application, NSUserActivity userActivity, ContinueUserActivityRestorationHandler restorationHandler)
        {
            SpotlightManager.ContinueUserActivity(userActivity);
            return true;
        }

        public override void WillTerminate(NSNotification notification)
        {
            PlayListManager.SaveOpenedConnections();
            ApplicationManager.Dispose();
        }
    }
}
