/*
 * Previews a trimmed video whose path arrives in the navigation query string under "filePath",
 * showing its thumbnail and duration and offering sharing and full-screen playback. The path is
 * kept in _filePath, which both the share button and the play tap check before they launch a
 * system task. The app bar is built in code when the page is constructed. The duration appears
 * only after the embedded media element has opened the source. Pressing back removes one
 * back-stack entry before going back, so the page just behind this one is passed over.
 */
using System;
using System.Linq;
using Windows.Storage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using VideoTrimmer.Resources;
using Windows.Storage.FileProperties;

namespace VideoTrimmer
{
    public partial class TrimmedVideoPreview : PhoneApplicationPage
    {
        /// <summary>
        /// Set only on a New navigation that carries a filePath key, and it may be an empty string;
        /// share and play do nothing while it is null or empty.
        /// </summary>
        private string _filePath;

        public TrimmedVideoPreview()
        {
            InitializeComponent();
            InitializeAppBar();
        }

        /// <summary>
        /// The app bar has no menu and a single share button, and its icon path is relative to the
        /// app package.
        /// </summary>
        private void InitializeAppBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsMenuEnabled = false;

            ApplicationBarIconButton shareIconButton = new ApplicationBarIconButton();
            shareIconButton.Text = AppResources.NLVideoTrimmerShareButtonIconText;
            shareIconButton.IconUri = new Uri("/Icons/share_send_video_dark.png", UriKind.Relative);
            shareIconButton.Click += ShareIconButton_Click;
            ApplicationBar.Buttons.Add(shareIconButton);
        }

        /// <summary>
        /// A tap with no stored path is ignored.
        /// </summary>
        private void ShareIconButton_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_filePath))
            {
                ShareMediaTask shareMediaTask = new ShareMediaTask();
                shareMediaTask.FilePath = _filePath;
                shareMediaTask.Show();
            }
        }

        protected override async void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Only a New navigation reads the query string, so coming back to this page keeps the
            // existing path and sources.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New && NavigationContext.QueryString.ContainsKey("filePath"))
            {
                _filePath = NavigationContext.QueryString["filePath"];
                // An empty value is still stored, but the video and thumbnail are left unset.
                if (_filePath != string.Empty)
                {
                    Video.Source = new Uri(_filePath, UriKind.Relative);
                    VideoThumbnail.Source = await Utils.GetThumbnailAsync(_filePath, ThumbnailMode.VideosView);
                }
            }
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // With an empty back stack nothing is removed and the default back handling runs.
            if (NavigationService.BackStack.Count() > 0)
            {
                NavigationService.RemoveBackEntry();  
                // After the removal the stack may be empty, so GoBack runs only if an entry
                // remains, and the default back handling is cancelled so it does not go back
                // again; otherwise the default back handling proceeds.
                if (NavigationService.CanGoBack)
                {
                    e.Cancel = true;
                    NavigationService.GoBack();
                }
            }
        }

        /// <summary>
        /// The duration is only known once the media has opened, so the details panel stays hidden
        /// until then.
        /// </summary>
        private void Video_MediaOpened(object sender, RoutedEventArgs e)
        {
            VideoDuration.Text = Utils.FormatTime(Video.NaturalDuration.TimeSpan);
            VideoDetails.Visibility = Visibility.Visible;
        }

        private void PlayPauseIcon_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            // Shows the pressed image while a touch is in progress; the completed handler restores
            // the normal one.
            PlayPauseIcon.Source = new BitmapImage(new Uri("/Icons/play_large_pressed.png", UriKind.Relative));
        }

        private void PlayPauseIcon_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            PlayPauseIcon.Source = new BitmapImage(new Uri("/Icons/play_large_normal.png", UriKind.Relative));
        }

        /// <summary>
        /// Playback goes to the system media player rather than to the embedded Video element.
        /// </summary>
        private void PlayPauseIcon_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (!string.IsNullOrEmpty(_filePath))
            {
                MediaPlayerLauncher mediaPlayerLauncher = new MediaPlayerLauncher();
                mediaPlayerLauncher.Media = new Uri(_filePath, UriKind.Relative);
                mediaPlayerLauncher.Show();
            }
        }   
    }
}
