namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RegistrationManager
    {
        private const int TrialDays = 30;

        /// <summary>
        /// No registration is validated here, so the application stays a trial.
        /// </summary>
        public static bool IsTrial => true;

        /// <summary>
        /// Days left of the trial, counted from the first start; a start date ahead of today gives
        /// no more than the trial's length.
        /// </summary>
        public static int TrialRemainingDays => Math.Min(TrialDays, Math.Max(0, TrialDays - (DateTime.Today - OptionManager.Options.TrialStartDate.Date).Days));
    }
}
