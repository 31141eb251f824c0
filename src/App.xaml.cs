/*
 * Bootstraps the phone app: the constructor builds the navigation frame, applies the
 * resource-defined language and flow direction, forces the dark theme and, on the first run after
 * rebranding, retitles every live tile. The frame's handlers show the frame only after its first
 * navigation, end the app on unsupported firmware and clear the back stack after a reset
 * navigation. The lifecycle handlers remember whether the user's own music was in control at
 * launch so it can be resumed on close, and they forward the current screen name to the analytics
 * handle. The analytics proxy is created lazily on first activation and configured once its
 * asynchronous construction succeeds.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using VideoTrimmer.Resources;
using System.Windows.Resources;
using Microsoft.Phone.Info;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using VideoTrimmer.Views;
using Microsoft.Phone;
using Microsoft.Phone.Tasks;
using System.Security.Cryptography;
using System.Windows.Threading;
using CustomMapping;
using Nokia.Analytics;

namespace VideoTrimmer
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until StartAnalyticSession first runs, which is why Application_Closing
        /// checks it before calling Stop.
        /// </summary>
        public AnalyticsHandleAsyncProxy AsyncAnalytic;
        /// <summary>
        /// Passed as the first argument of BeginGetInstanceAsync when the analytics proxy is
        /// created.
        /// </summary>
        public string appKey = "YOUR_APP_KEY"; // must be overridden per app. Key is unique for an application
        /// <summary>
        /// Within this class it is only read, as the screen name passed to Activate, Deactivate and
        /// Stop.
        /// </summary>
        public  string currentScreen = "MainPage";     // keeps the current screen of the application, name can be any string depending on how developer defines it.
                                        //This screen name will be notified to Nokia Engagement Service backend.
        private bool _resumePlaybackWhenAppClosed { get; set; }
        public VideoTrimmerEngine.ParsingStatus ParsingStatus { get; set; }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Provides typed access to the current application instance.
        /// </summary>
        public static new App Current
        {
            // The as-cast yields null rather than throwing if the running application object is
            // not an App.
            get { return System.Windows.Application.Current as App; }
        }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // The exception handler is attached before this call so that failures while loading
            // the XAML also reach it; InitializePhoneApplication must run before
            // InitializeLanguage, because the latter writes to RootFrame and would otherwise hit a
            // null frame.
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Language display initialization
            InitializeLanguage();

            // Applies the dark theme whatever theme the phone is set to.
            Microsoft.Phone.Controls.ThemeManager.ToDarkTheme();

            // Idle detection stays disabled only while a debugger is attached; release runs keep
            // the default.
            if (Debugger.IsAttached)
            {
                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            // Only Application_Launching sets this to true, so after reactivation from a
            // tombstoned state, where the constructor runs but Launching does not,
            // Application_Closing will not try to resume music.
            _resumePlaybackWhenAppClosed = false;

            AppSettings settings = new AppSettings();
            // Update live tile if first launch after rebranding
            if(settings.FirstTimeLaunchAferRebranding)
            {
                // ActiveTiles covers the primary tile and any pinned secondary tiles, so every one
                // of them gets the same new title.
                foreach (ShellTile tileToFind in ShellTile.ActiveTiles)
                {
                    // Only Title is set, so the update is limited to the tile's title.
                    ShellTileData FilpTileData = new FlipTileData()
                    {
                        Title = AppResources.NLVideoTrimmerAppNameText,
                    };

                    // Each tile is updated in place; no tile is created or removed here.
                    tileToFind.Update(FilpTileData);
                }
                // Clearing the flag after the loop is what makes the retitling happen once rather
                // than on every launch.
                settings.FirstTimeLaunchAferRebranding = false;
            }
        }

        #region App Lifecycle

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // XNA's dispatcher must be pumped before MediaPlayer is touched from a Silverlight
            // app, or the call throws an InvalidOperationException.
            FrameworkDispatcher.Update();
            // GameHasControl is false when music from outside this app owns the media queue, so
            // that is the case in which playback is worth restoring when the app closes.
            if (MediaPlayer.GameHasControl == false)
            {
                _resumePlaybackWhenAppClosed = true;
            }
        }

        /// <summary>
        /// Runs when the app returns from the background; StartNACAnalytic(false) creates the proxy
        /// without starting a session the first time, and on later activations only re-grants
        /// consent.
        /// </summary>
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            AnalyticsHandle.Activate(currentScreen);
            StartNACAnalytic(false);
        }

        /// <summary>
        /// Reports that the current screen left the foreground; the proxy is kept, so the next
        /// Activated call takes the consent branch of StartAnalyticSession.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            AnalyticsHandle.Deactivate(currentScreen);
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Launching does not create the proxy, so a session that was launched and closed
            // without any activation has nothing to stop.
            if (AsyncAnalytic != null)
            {
                AsyncAnalytic.Stop(currentScreen);
            }
            if(_resumePlaybackWhenAppClosed)
            {
                // The dispatcher is pumped again before MediaPlayer is read, for the same reason
                // as in Application_Launching.
                FrameworkDispatcher.Update();
                // A player that is already playing is left alone; paused or stopped playback is
                // resumed.
                if (MediaPlayer.State != MediaState.Playing)
                {
                    MediaPlayer.Resume();
                }
            }
        }

        #endregion

        /// <summary>
        /// A method to check if the application runs on a supported firmware version or not.
        /// If not, a message box will be displayed and then the app terminates.
        /// As soon as the firmware checking is done, this event gets removed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Firmware checking start
            if (!Utils.IsFirmwareSupported())
            {
                // Unsubscribing before the modal dialog stops the check from running again on the
                // navigation that follows; when the firmware is supported the handler stays
                // attached and the check repeats on each navigation.
                RootFrame.Navigating -= RootFrame_Navigating;
                // The dialog offers only an OK button, so the reply is OK, Cancel if dismissed
                // with Back, or None.
                var result = MessageBox.Show(AppResources.NLVideoTrimmerSwUpdateNeededDialogPart1Text, AppResources.NLVideoTrimmerAppTitleText, MessageBoxButton.OK);

                // All three results lead to Terminate, so the app always ends once this dialog
                // closes.
                if (result == MessageBoxResult.OK ||result == MessageBoxResult.Cancel ||result == MessageBoxResult.None)
                    Application.Current.Terminate();
            }
        }


        /// <summary>
        /// Apart from breaking into an attached debugger, this handler takes no action.
        /// </summary>
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }
        
        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set here, so the exception keeps its default unhandled outcome
            // after the debugger break.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor is the caller; the flag makes any second call a no-op so handlers
            // are not attached twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The frame becomes the RootVisual only in CompleteInitializePhoneApplication, after
            // the first navigation finishes, which keeps the splash screen up until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Check the firmware version before the first navigation
            RootFrame.Navigating += RootFrame_Navigating;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Handle reset requests for clearing the backstack
            RootFrame.Navigated += CheckForResetNavigation;

            // Set the navigation context for URI mapping
            RootFrame.UriMapper = new CustomUriMapper();

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        /// <summary>
        /// Attached for the app's whole lifetime; it only arms ClearBackStackAfterReset and never
        /// clears anything itself.
        /// </summary>
        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // If the app has received a 'reset' navigation, then we need to check
            // on the next navigation to see if the page stack should be reset
            if (e.NavigationMode == NavigationMode.Reset)
                RootFrame.Navigated += ClearBackStackAfterReset;
        }

        /// <summary>
        /// Because it removes itself first, each Reset navigation arms exactly one clearing pass.
        /// </summary>
        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            // Unregister the event so it doesn't get called again
            RootFrame.Navigated -= ClearBackStackAfterReset;

            // Only clear the stack for 'new' (forward) and 'refresh' navigations
            if (e.NavigationMode != NavigationMode.New && e.NavigationMode != NavigationMode.Refresh)
                return;

            // For UI consistency, clear the entire page stack
            while (RootFrame.RemoveBackEntry() != null)
            {
                // RemoveBackEntry returns null once the back stack is empty, which ends the loop;
                // the body has no work of its own.
                ; // do nothing
            }
        }

        #endregion

        #region Initialize Language
        // Initialize the app's font and flow direction as defined in its localized resource strings.
        //
        // To ensure that the font of your application is aligned with its supported languages and that the
        // FlowDirection for each of those languages follows its traditional direction, ResourceLanguage
        // and ResourceFlowDirection should be initialized in each resx file to match these values with that
        // file's culture. For example:
        //
        // AppResources.es-ES.resx
        //    ResourceLanguage's value should be "es-ES"
        //    ResourceFlowDirection's value should be "LeftToRight"
        //
        // AppResources.ar-SA.resx
        //     ResourceLanguage's value should be "ar-SA"
        //     ResourceFlowDirection's value should be "RightToLeft"
        //
        // For more info on localizing Windows Phone apps see http://go.microsoft.com/fwlink/?LinkId=262072.
        //
        private void InitializeLanguage()
        {
            // Both assignments share one try block, so a bad language code or a bad flow-direction
            // name fails in the same way.
            try
            {
                // Set the font to match the display language defined by the
                // ResourceLanguage resource string for each supported language.
                //
                // Fall back to the font of the neutral language if the Display
                // language of the phone is not supported.
                //
                // If a compiler error is hit then ResourceLanguage is missing from
                // the resource file.
                RootFrame.Language = XmlLanguage.GetLanguage(AppResources.ResourceLanguage);

                // Set the FlowDirection of all elements under the root frame based
                // on the ResourceFlowDirection resource string for each
                // supported language.
                //
                // If a compiler error is hit then ResourceFlowDirection is missing from
                // the resource file.
                FlowDirection flow = (FlowDirection)Enum.Parse(typeof(FlowDirection), AppResources.ResourceFlowDirection);
                // Enum.Parse matches the enum member name exactly, such as LeftToRight or
                // RightToLeft; any other text throws and lands in the catch below.
                RootFrame.FlowDirection = flow;
            }
            catch
            {
                // If an exception is caught here it is most likely due to either
                // ResourceLangauge not being correctly set to a supported language
                // code or ResourceFlowDirection is set to a value other than LeftToRight
                // or RightToLeft.
                if (Debugger.IsAttached)
                {
                    // Breaking before the rethrow lets a developer inspect the resource values
                    // while the exception is still in scope.
                    Debugger.Break();
                }

                // The bare throw keeps the original stack trace, and because this runs from the
                // constructor the app cannot start with misconfigured language resources.
                throw;
            }
        }
        #endregion

        #region NACSetup

        /// <summary>
        /// The default of false here differs from StartNACAnalytic's default of true, so the public
        /// entry point starts a session unless told not to.
        /// </summary>
        private void StartAnalyticSession(bool isStart=false)
        {
            // Get the Analytics instance object
            if (AsyncAnalytic == null)
            {
                // A new proxy is created only once; every later call goes to the else branch
                // instead.
                AsyncAnalytic = new AnalyticsHandleAsyncProxy();
                // The completion handler is attached before BeginGetInstanceAsync so that the
                // construction result cannot arrive before anyone is listening.
                AsyncAnalytic.HandleConstructionNotification += AsyncAnalyticConstructionCompleted;

                //
                // The following method call is constant, irrespective of the application
                // so DO NOT change it.
                //
                // The 4th argument is an optional App version string. If you know the
                // application version, you can provide it here.
                //
                AnalyticsHandle.BeginGetInstanceAsync(appKey, "VideoTrimmer", Utils.GetApplicationVersion().ToString(), AsyncAnalytic);


                // Start is issued on the proxy right after the asynchronous request, without
                // waiting for AsyncAnalyticConstructionCompleted.
                if (isStart)
                {
                    // The custom parameters travel with the Start call that follows and are keyed
                    // to the "StartUpScreen" name.
                    var customParams = new AnalyticsCustomParameters();
                    //Sample param and value that application specific.
                    customParams.Add("VideoTrimmerSessionParamKey", "VideoTrimmerSessionParamValue");
                    AsyncAnalytic.Start("StartUpScreen", customParams);
                }
            }
            else
            {
                // Need to enable when user agreed for sharing data
                AsyncAnalytic.Handle.PrivacyInfo.ApplicationSpecificConsent = AnalyticsConsentStatus.Allowed;
            }
        }

        /// <summary>
        /// Async call to create NAC analytic handle.
        /// </summary>
        /// <param name="e"></param>
        private void AsyncAnalyticConstructionCompleted(AnalyticsHandleAsyncInstanceArgs e)
        {
            // A failed construction or a null handle leaves the handle unconfigured and is not
            // reported anywhere.
            if (e.ConstructionResult == AnalyticsHandleAsyncInstanceArgs.Result.Success && e.Handle != null)
            {
                //Cached report bundle buffer size is controlled by below option
                //Analytics Cache provides options to configure bundle size, such as MinimumBundleSize (minimum collected data events to achieve before sending the data to the server), MaximumBundleSize, MaximumBundlesInCache, AutomaticSending
                e.Handle.Configuration.MinimumBundleSize = 20;  //Only send data in batches of 20 events to reduce power consumption and network connections
                // With at least 20 events per bundle and at most 5 bundles, the cache holds about
                // 100 unsent events before it reaches its limit.
                e.Handle.Configuration.MaximumBundlesInCache = 5; //Do not cache more than 5 bundles (to save space)
                e.Handle.PrivacyInfo.ApplicationSpecificConsent = AnalyticsConsentStatus.Allowed; //Reports will be sent
                // Records the culture name in effect when construction completes, for example
                // "en-US".
                e.Handle.Configuration.ApplicationLanguage = CultureInfo.CurrentCulture.Name;
            }
        }

        /// <summary>
        /// Public entry point that wraps StartAnalyticSession; Application_Activated calls it with
        /// false.
        /// </summary>
        public void StartNACAnalytic(bool isStart=true)
        {
            // Every exception from StartAnalyticSession is caught and discarded here, so an
            // analytics failure never reaches the caller or the lifecycle handler.
            try
            {
                StartAnalyticSession(isStart);
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
