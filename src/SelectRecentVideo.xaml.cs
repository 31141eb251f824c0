/*
 * Lists up to thirteen of the most recently created videos from the saved pictures folder and the
 * pictures library, and plays a short preview of the newest one. On each navigation to the page,
 * all slots are collapsed, both sources are read synchronously, and the files are sorted newest
 * first. Then the first slots are shown and filled: slot one gets a thumbnail image plus the
 * MediaElement preview, and the others get a VideoItemControl path. When the preview opens it is
 * rotated if portrait, animated, and paused after fifteen seconds by a timer shared by all
 * instances. Tapping a slot opens MainPage with that file's path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using VideoTrimmer.Resources;
using System.Windows.Input;
using System.IO;
using Microsoft.Xna.Framework.Media;
using Windows.Storage;
using System.Windows.Threading;
using VideoTrimmer.UserControls;
using System.Windows.Shapes;
using VideoTrimmer.Components.VideoItem;

namespace VideoTrimmer
{
    public partial class SelectRecentVideo : PhoneApplicationPage
    {
        #region Private fields
        /// <summary>
        /// Seconds the preview plays before VideoTimer_Tick pauses it.
        /// </summary>
        private const int _VIDEO_PREVIEW_AUTOPAUSE_INTERVAL = 15;
        /// <summary>
        /// Static, so one timer is shared by every instance of the page; its Tick handler is
        /// attached in OnNavigatedTo and detached in OnNavigatingFrom, keeping one handler per
        /// visit.
        /// </summary>
        private static readonly DispatcherTimer _videoTimer = new DispatcherTimer();

        /// <summary>
        /// Number of grid slots, named Video1 to Video13; finding more videos than this makes the
        /// AllVideos link visible.
        /// </summary>
        private const int _maxAmountOfRecentVideos = 13;

        private List<StorageFile> _videos;

        /// <summary>
        /// Deferred LINQ ordering, so each Count or ElementAt call on it sorts _videos again.
        /// </summary>
        private IOrderedEnumerable<StorageFile> _sortedVideos;
        #endregion

        #region Constructor
        public SelectRecentVideo()
        {
            InitializeComponent();

            InitializeAppBar();

            _videoTimer.Interval = TimeSpan.FromSeconds(_VIDEO_PREVIEW_AUTOPAUSE_INTERVAL);

            Loaded += new RoutedEventHandler(SelectRecentVideo_Loaded);
        }

        /// <summary>
        /// Called when video preview timer ticks
        /// </summary>
        private void VideoTimer_Tick(object sender, EventArgs e)
        {
            // Single-shot: pauses the preview and stops the timer so it does not fire again every
            // fifteen seconds.
            Video.Pause();
            _videoTimer.Stop();
        }

        /// <summary>
        /// Called when the page is loaded
        /// </summary>
        private void SelectRecentVideo_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts analytics once the page has loaded.
            App.Current.StartNACAnalytic(true);
        }
        #endregion

        #region Navigation events
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Set video orientation back to landscape
            if (MediaElementRotateTransform.Angle == 90)
                MediaElementRotateTransform.Angle = 0;

            // Initialize states
            Video.Opacity = 0;

            // Attach an event handler to the _videoTimer.Tick event that calls VideoTimer_Tick
            _videoTimer.Tick += new EventHandler(VideoTimer_Tick);

            // Reset videos
            for (int i = 0; i < _maxAmountOfRecentVideos; ++i)
                GridItemVisibility(i, System.Windows.Visibility.Collapsed);

            // Runs after every slot is collapsed, so only slots for the videos found now reappear;
            // e.g. 5 videos after an earlier visit with 13 leaves slots 6 to 13 hidden.
            ReadRecentVideos();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Clean up state.

            VideoStoryboard.Stop();

            // Stopped and detached so a pending pause does not fire after leaving, and the next
            // visit attaches only one handler.
            _videoTimer.Stop();
            _videoTimer.Tick -= VideoTimer_Tick;
        }
        #endregion

        #region Back button handling
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // When the app bar menu is open, Back closes it and the page stays; otherwise normal
            // back navigation happens.
            if (AppBar.IsOpen)
            {
                e.Cancel = true;
                AppBar.Close();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Rebuilds the list from both sources on every visit; RunSync blocks until each async read
        /// completes, saved pictures first, then the pictures library. It then decides which of
        /// NoVideos, RecentVideos and AllVideos is visible.
        /// </summary>
        private void ReadRecentVideos()
        {
            _videos = new List<StorageFile>();
            _videos.AddRange(Utils.AsyncHelpers.RunSync<List<StorageFile>>(() => Utils.ReadSavedPicturesAsync()));
            _videos.AddRange(Utils.AsyncHelpers.RunSync<List<StorageFile>>(() => Utils.ReadPicturesLibraryAsync()));

            if (_videos.Count() > 0)
            {
                // Enable screens containing media
                NoVideos.Visibility = Visibility.Collapsed;
                RecentVideos.Visibility = Visibility.Visible;
                AllVideos.Visibility = Visibility.Collapsed;

                // Example: 20 videos shows the AllVideos link, while 13 or fewer leaves it
                // collapsed.
                if (_videos.Count() > _maxAmountOfRecentVideos)
                    AllVideos.Visibility = Visibility.Visible;

                // Update media controls based on the new media available
                UpdateVideosGrid();
            }
            else
            {
                // Show alert text if no videos were found
                RecentVideos.Visibility = Visibility.Collapsed;
                AllVideos.Visibility = Visibility.Collapsed;
                NoVideos.Visibility = Visibility.Visible;
            }
        }

        private void UpdateVideosGrid()
        {
            // Newest first by DateCreated, so slot one and the preview get the most recent video.
            _sortedVideos = _videos.OrderByDescending(video => video.DateCreated);

            // Shows min(count, 13) slots: 5 videos show slots 0 to 4, 20 videos show all 13.
            for (int i = 0, count = _sortedVideos.Count() > _maxAmountOfRecentVideos ? _maxAmountOfRecentVideos : _sortedVideos.Count(); i < count; ++i)
                GridItemVisibility(i, System.Windows.Visibility.Visible);

            LoadRecentVideos();
        }

        /// <summary>
        /// Slot 0 is a plain Grid named Video1 holding the preview and Image1, while slots 1 to 12
        /// are VideoItemControls named Video2 to Video13, so the cast depends on the index.
        /// </summary>
        private void GridItemVisibility(int index, Visibility visibility)
        {
            if (index == 0)
            {
                Grid grid = (Grid)this.FindName("Video" + (index + 1));
                grid.Visibility = visibility;
            }
            else
            {
                VideoItemControl video = (VideoItemControl)this.FindName("Video" + (index + 1));
                video.Visibility = visibility;
            }
        }

        private void LoadRecentVideos()
        {
            for (int i = 0, count = _sortedVideos.Count() > _maxAmountOfRecentVideos ? _maxAmountOfRecentVideos : _sortedVideos.Count(); i < count; ++i)
                SetThumbnailSource(i);

            // Only reached with at least one video, so ElementAt(0) has an element.
            SetVideoPath(_sortedVideos.ElementAt(0).Path);
        }

        /// <summary>
        /// async void, so the loop in LoadRecentVideos does not wait for thumbnails; slot 0 gets
        /// its image once GetThumbnailAsync finishes.
        /// </summary>
        private async void SetThumbnailSource(int index)
        {
            if (index == 0)
            {
                var image = (Image)this.FindName("Image1");
                if (image != null)
                {
                    image.Source = await Utils.GetThumbnailAsync(_sortedVideos.ElementAt(0).Path);
                    // The path in Tag is read back by Thumbnail_Tap and VideoOverlay_Tap.
                    image.Tag = _sortedVideos.ElementAt(0).Path;

                    // Removing before adding keeps a single Tap handler on Image1 across repeated
                    // visits.
                    image.Tap -= Thumbnail_Tap;
                    image.Tap += Thumbnail_Tap;
                }
            }
            else
            {
                var videoItem = (VideoItemControl)this.FindName("Video" + (index + 1));
                if (videoItem != null)
                {
                    videoItem.VideoSource = _sortedVideos.ElementAt(index).Path;
                }
            }
        }

        private void Thumbnail_Tap(object sender, GestureEventArgs e)
        {
            var image = sender as Image;
            // The path is escaped so characters such as spaces or ampersands do not break the
            // query string.
            NavigationService.Navigate(new Uri("/MainPage.xaml?filePath=" + Uri.EscapeDataString(Convert.ToString(image.Tag)), UriKind.Relative));
        }

        private void SetVideoPath(string path)
        {
            try
            {
                // RelativeOrAbsolute accepts either form of path; if the Uri constructor throws,
                // the preview source stays as it was.
                Video.Source = new Uri(path, System.UriKind.RelativeOrAbsolute);
            }
            catch (Exception)
            {
            }
        }

        private void AllVideos_Tap(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SelectAllVideos.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Runs once the preview MediaElement has opened the newest video.
        /// </summary>
        private void Video_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (_sortedVideos.Count() > 0)
            {
                var image = (Image)this.FindName("Image1");
                if (image != null)
                {
                    if (Utils.VideoOrientation(image) == "portrait")
                    {
                        // Rotation is centered on the Video1 grid, and OnNavigatedTo resets the
                        // angle to 0 on the next visit.
                        MediaElementRotateTransform.CenterX = Video1.ActualWidth / 2;
                        MediaElementRotateTransform.CenterY = Video1.ActualHeight / 2;
                        MediaElementRotateTransform.Angle = 90;
                    }

                    // Start the animation / storyboard
                    VideoStoryboard.Begin();

                    // Start the video preview timer
                    _videoTimer.Start();
                }
            }
        }

        private void VideoItemControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var videoControl = sender as VideoItemControl;
            // VideoSource holds the path assigned in SetThumbnailSource.
            NavigationService.Navigate(new Uri("/MainPage.xaml?filePath=" + Uri.EscapeDataString(videoControl.VideoSource), UriKind.Relative));
        }

        private void VideoOverlay_Tap(object sender, GestureEventArgs e)
        {
            if (_sortedVideos.Count() > 0)
            {
                var image = (Image)this.FindName("Image1");
                if (image != null)
                {
                    // Opens the newest video, whose path was stored in Image1's Tag.
                    NavigationService.Navigate(new Uri("/MainPage.xaml?filePath=" + Uri.EscapeDataString(Convert.ToString(image.Tag)), UriKind.Relative));
                }
            }
        }

        private void InitializeAppBar()
        {
            // Lays the app bar out right to left when the resources say so.
            AppBar.IsRightToLeft = (AppResources.ResourceFlowDirection == "RightToLeft");

            // Forces the portrait-up layout for the app bar.
            AppBar.OnOrientationChanged(new Microsoft.Phone.Controls.OrientationChangedEventArgs(PageOrientation.PortraitUp));

            // Create the menu items and add them to the AppBar.
            CustomApplicationBarMenuItem aboutMenuItem = new CustomApplicationBarMenuItem();
            aboutMenuItem.Text = AppResources.NLVideoTrimmerAboutMenuItemText;
            aboutMenuItem.Clicked += (s, e) =>
            {
                // Each menu item closes the bar before acting, then logs the action under this
                // page's name.
                if (AppBar.IsOpen) AppBar.Close();

                //Navigate to the needed page
                NavigationService.Navigate(new Uri("/VideoTrimmer;component/About.xaml", UriKind.Relative));

                Utils.NACLogUserActivityData(App.Current.AsyncAnalytic, "SelectRecentVideo", "GoToAboutPage");
            };
            AppBar.AddMenuItem(aboutMenuItem);

            // Initialize feedback menu item
            CustomApplicationBarMenuItem feedbackMenuItem = new CustomApplicationBarMenuItem();
            feedbackMenuItem.Text = AppResources.NLVideoTrimmerFeedbackMenuItemText;
            feedbackMenuItem.Clicked += (s, e) =>
            {
                if (AppBar.IsOpen) AppBar.Close();

                // Launches the feedback flow.
                NPSConfig.Instance.NPSLaunchClickAction();

                Utils.NACLogUserActivityData(App.Current.AsyncAnalytic, "SelectRecentVideo", "NPSFeedback");
            };
            AppBar.AddMenuItem(feedbackMenuItem);
        }
        #endregion
    }
}
