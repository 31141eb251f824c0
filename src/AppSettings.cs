using System.IO.IsolatedStorage;

namespace VideoTrimmer
{
    /// <summary>The app's settings, kept in the isolated storage settings.</summary>
    public class AppSettings
    {
        private const string FirstTimeLaunchAferRebrandingKey = "FirstTimeLaunchAferRebranding";

        private readonly IsolatedStorageSettings _settings = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>True until the app clears it after retitling its tiles.</summary>
        public bool FirstTimeLaunchAferRebranding
        {
            get
            {
                bool value;
                return _settings.TryGetValue(FirstTimeLaunchAferRebrandingKey, out value) ? value : true;
            }
            set
            {
                _settings[FirstTimeLaunchAferRebrandingKey] = value;
                _settings.Save();
            }
        }
    }
}
