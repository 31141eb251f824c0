/*
 * Opens the platform's feedback survey by launching a URI whose query carries fixed project and
 * source identifiers, the app version, the localized title and name, and the text direction. A
 * single instance, created on first use, holds the version string.
 */
using Microsoft.Phone.Tasks;
using System;
using VideoTrimmer.Resources;
using Windows.System;

namespace VideoTrimmer
{
    /// <summary>
    /// Configuration class for NPS Feedback (Customer satisfaction survey)
    /// </summary>
    public class NPSConfig
    {
        private const string VIDEOTRIMMER_PROJECT_ID = "YOUR_PROJECT_ID";
        private const string SOURCE_ID = "YOUR_SOURCE_ID";
        private const string ENVIRONMENT = "PROD";
      //For static instance
        private static NPSConfig instance;
        //For release number
        private string RELEASE = Utils.GetApplicationVersion() == null ? "0.0.0.0" : Utils.GetApplicationVersion().ToString();

        private NPSConfig()
        {

        }

      /// <summary>
      /// Instance that is created on first access
      /// </summary>
      public static NPSConfig Instance
      {
         get
         {
            // Created on first read and reused afterward, so the version is read only once.
            if (instance == null)
            {
               instance = new NPSConfig();
            }
            return instance;
         }
      }

      public async void NPSLaunchClickAction()
        {
            // EscapeUriString escapes spaces and non-ASCII letters in the localized names but
            // keeps & and =, so these still split the query. The RTL flag is true only for exactly
            // RightToLeft, and false for anything else, including null.
            await Windows.System.Launcher.LaunchUriAsync(new Uri(Uri.EscapeUriString("nokiafeedback://app/?projectId=" + VIDEOTRIMMER_PROJECT_ID + "&sourceId=" + SOURCE_ID + "&release=" + RELEASE + "&appNameCap=" + AppResources.NLVideoTrimmerAppTitleText + "&appName=" + AppResources.NLVideoTrimmerAppNameText + "&supportedOrientations=" + "PortraitOrLandscape" + "&environment=" + ENVIRONMENT + "&forceRTLForAppName=" + (AppResources.ResourceFlowDirection == "RightToLeft" ? "true" : "false")), UriKind.Absolute));
        }

    }
}
