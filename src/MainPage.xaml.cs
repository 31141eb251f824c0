using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media.PhoneExtensions;
using VideoTrimmer.UserControls;
using VideoTrimmer.Resources;

namespace VideoTrimmer
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Interval to auto-hide the control panel
        private const int _AUTOHIDE_CONTROL_PANEL_INTERVAL = 2800;

        // Interval to update the indication of the playback progress
        private const int _VIDEO_PLAYBACK_PROGRESS_INTERVAL = 1000;

        // Interval of the video random access timer
        private const int _VIDEO_RANDOM_ACCESS_TIMER_INTERVAL = 100;

        // Video update threshold
        private const int _VIDEO_UPDATE_THRESHOLD_HD = 300;
        /// <summary>
        /// Heights up to 720 use the HD threshold and taller videos the Full HD one, so
        /// high-resolution video is seeked less often; see UpdateIntervalThreshold.
        /// </summary>
        private const int _VIDEO_UPDATE_THRESHOLD_FULLHD = 400;

        // Time between SetPosition() of video updates
        private DateTime _previousVideoUpdateTime = DateTime.MinValue;

        // Type of timer to update the video
        private static readonly DispatcherTimer _videoRandomAccessTimer = new DispatcherTimer();

        // Type of timer to auto-hide the control panel
        private static readonly DispatcherTimer _autohideControlPanelTimer = new DispatcherTimer();

        // State of the video
        private enum VideoState { Playing, Stopped, Trimming, Trimmed };

        // State of the video engine
        private enum EngineState { Initializing, Initialized, Failed };

        // Active slider handle
        private enum ActiveHandle { Start, End };

        // Direction to the move slider
        private enum MoveDirection { Rewind, Forward };

        // Orientation of the video
        private enum VideoOrientation { Landscape, Portrait };

        // Video trimming backend
        private VideoTrimmerEngine _backend;

        // Holds video duration
        private double _videoDuration;

        // Time at frame 0
        private double _frameTime0;

        // Position of start slider handle
        private double _videoStartPoint;

        // Position of end slider handle
        private double _videoEndPoint;

        // Holds current playback position
        private double _currentPlaybackPosition;

        // Worker thread to update the indication of playback progress
        private BackgroundWorker _playbackProgressThread;

        // Holds time of previous frame
        private double _previousFrameTime;

        // Keep account the number of ticks to know when to stop random access video timer
        private int _videoRandomAccessTimerTicks;

        // Condition holding whether the start point is currently moving or not
        private bool _isStartPointMoving;

        // Condition holding whether the end point is currently moving or not
        private bool _isEndPointMoving;

        // Currently active slider handle
        private ActiveHandle _activeHandle;

        // Whether the page has been newly created
        private bool _newPageInstance = true;

        // CurrentState of the application
        private VideoState _videoState = VideoState.Stopped;

        // Is video trimming cancelled by user
        private bool _isTrimmingCancelled;

        // Holds the state of the backend engine
        private EngineState _engineState;

        // Start handle not active UI - White
        private SolidColorBrush _inactiveBrush;

        //Start handle active UI
        private SolidColorBrush _activeBrush;

        // Backend control icons - LIGHT
        private static readonly BitmapImage _stopIcon = new BitmapImage(new Uri("Icons/stop.png", UriKind.Relative));
        private static readonly BitmapImage _stopIconPressed = new BitmapImage(new Uri("Icons/stop_pressed.png", UriKind.Relative));
        private static readonly BitmapImage _playIcon = new BitmapImage(new Uri("Icons/play.png", UriKind.Relative));
        private static readonly BitmapImage _playIconPressed = new BitmapImage(new Uri("Icons/play_pressed.png", UriKind.Relative));
        private static readonly BitmapImage _rewindIcon = new BitmapImage(new Uri("Icons/rewind.png", UriKind.Relative));
        private static readonly BitmapImage _rewindIconPressed = new BitmapImage(new Uri("Icons/rewind_pressed.png", UriKind.Relative));
        private static readonly BitmapImage _forwardIcon = new BitmapImage(new Uri("Icons/forward.png", UriKind.Relative));
        private static readonly BitmapImage _forwardIconPressed = new BitmapImage(new Uri("Icons/forward_pressed.png", UriKind.Relative));
        private static readonly BitmapImage _saveIcon = new BitmapImage(new Uri("Icons/save.png", UriKind.Relative));
        private static readonly BitmapImage _saveIconPressed = new BitmapImage(new Uri("Icons/save_pressed.png", UriKind.Relative));

        // Holds the path of a file to be opened
        private string _filePath;

        // Path to trimmed video
        private string _trimmedVideoPath;

        // Holds the orientation of the appalication
        private string _orientation;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            // InitializeComponent must run first, because InitializeMenu and the brush lookups use
            // named elements and resources from the XAML.
            InitializeComponent();
            InitializeMenu();
            Loaded += MainPage_Loaded;
            _activeBrush = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
            _inactiveBrush = new SolidColorBrush(Colors.White);
        }

        #region Initialization - Init

        /// <summary>
        /// Init - Initializes menu items.
        /// </summary>
        private void InitializeMenu()
        {
            // The application bar mirrors its layout when the resource language flows right to
            // left.
            AppBar.IsRightToLeft = AppResources.ResourceFlowDirection == "RightToLeft";

            // Menu item - Share video
            CustomApplicationBarMenuItem appBarMenuShare = new CustomApplicationBarMenuItem();
            appBarMenuShare.Text = AppResources.NLVideoTrimmerShareMenuItemText;
            appBarMenuShare.Clicked += (s, e) =>
            {
                if (AppBar.IsOpen)
                {
                    AppBar.Close();
                }

                // Sharing needs a source file, so nothing happens until a path has been received
                // through navigation.
                if (!string.IsNullOrEmpty(_filePath))
                {
                    // Playback is paused and reset to the start point before the share task takes
                    // the page off screen.
                    VideoPauseAtStart();
                    Microsoft.Phone.Tasks.ShareMediaTask shareMediaTask = new Microsoft.Phone.Tasks.ShareMediaTask();
                    shareMediaTask.FilePath = _filePath;
                    shareMediaTask.Show();
                    Utils.NACLogUserActivityData(App.Current.AsyncAnalytic, "MainPage", "PlatformShare", "FilePath", _filePath);
                }
            };
            AppBar.AddMenuItem(appBarMenuShare);
        }

        /// <summary>
        /// Init - Initializes the orientation of all UI elements
        /// </summary>
        private void InitializeView(string orientation)
        {
            // The value is kept so OnOrientationChanged knows whether the rotated portrait layout
            // is active.
            _orientation = orientation;

            // Rotate elements #1 and #2 by -90 or 90 degrees - Rotate - Portrait mode
            // #1 MainPage

            if (orientation == "portrait")
            {
                // In portrait the whole landscape layout is turned -90 degrees. The margins swap
                // the width and height of the root so that the rotated grid still fills the
                // screen.
                try
                {
                    switch (Utils.ResolutionHelper.CurrentResolution)
                    {
                        case Utils.Resolutions.WVGA:
                        case Utils.Resolutions.WXGA:
                            LayoutRoot.Margin = new Thickness(160.0, -160.0, 160.0, -160.0);
                            Video.Margin = new Thickness(-160.0, 0.0, -160.0, 0.0);
                            break;

                        // 720p screens have a different aspect ratio, so the margins differ from
                        // the WVGA/WXGA values by about 27 px on each side.
                        case Utils.Resolutions.HD720p:
                            LayoutRoot.Margin = new Thickness(187.0, -186.5, 186.0, -186.5);
                            Video.Margin = new Thickness(-187.0, 0.0, -186.0, 0.0);
                            break;
                    }
                }
                catch (InvalidOperationException) // Fall back to the WVGA/WXGA margins when the resolution cannot be determined
                {
                    LayoutRoot.Margin = new Thickness(160.0, -160.0, 160.0, -160.0);
                    Video.Margin = new Thickness(-160.0, 0.0, -160.0, 0.0);
                }
                // The page turns one way and the MediaElement turns back the other way, so a
                // portrait video is shown upright inside the rotated page.
                LayoutRootCompositeTransform.Angle = -90.0;

                // #2 MediaElement
                MediaElementRotateTransform.Angle = 90;
                AppBar.OnOrientationChanged(new OrientationChangedEventArgs(PageOrientation.PortraitUp));
            }
            else //landscape mode
            {
                AppBar.OnOrientationChanged(new OrientationChangedEventArgs(PageOrientation.LandscapeLeft));
            }
        }

        /// <summary>
        /// Init - Initializes the timers.
        /// </summary>
        private void InitializeTimers()
        {
            // Set up video random access timer
            _videoRandomAccessTimer.Interval = TimeSpan.FromMilliseconds(_VIDEO_RANDOM_ACCESS_TIMER_INTERVAL);
            // Handlers are attached on every navigation to the page; DetachTimers must remove them
            // again, or each tick would run once for every earlier visit.
            _videoRandomAccessTimer.Tick += VideoRandomAccessTimer_Tick;
            // Set up control panel auto-hide timer
            _autohideControlPanelTimer.Interval = TimeSpan.FromMilliseconds(_AUTOHIDE_CONTROL_PANEL_INTERVAL);
            _autohideControlPanelTimer.Tick += AutohideControlPanelTimer_Tick;
            // Set up playback progress update thread
            _playbackProgressThread = new BackgroundWorker();
            // Cancellation must be enabled, because StopPlaybackIndication calls CancelAsync and
            // the worker loop polls CancellationPending.
            _playbackProgressThread.WorkerSupportsCancellation = true;
            _playbackProgressThread.DoWork += PlaybackProgressWorker;
        }

        /// <summary>
        /// Init - Detaches the timers.
        /// </summary>
        private void DetachTimers()
        {
            _videoRandomAccessTimer.Tick -= VideoRandomAccessTimer_Tick;
            _autohideControlPanelTimer.Tick -= AutohideControlPanelTimer_Tick;
            _playbackProgressThread.DoWork -= PlaybackProgressWorker;
            // A new worker is created in InitializeTimers on the next navigation to the page, so
            // this reference is only valid between OnNavigatedTo and OnNavigatingFrom.
            _playbackProgressThread = null;
        }

        #endregion

        #region Navigation logic - NL

        /// <summary>
        /// If the application is activated from launcher and backend, video trimming route is taken
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The timers have to be ready before any branch below can start playback or seeking.
            InitializeTimers();

            // Two entry routes exist. "FileId" is a media library token, while "filePath" is a
            // path passed in directly.
            if (NavigationContext.QueryString.ContainsKey("FileId"))
            {
                // video source (e.g. captured with camera) opened from Photos Hub using EditPicker launcher
                try
                {
                    string fileId = NavigationContext.QueryString["FileId"];
                    Microsoft.Xna.Framework.Media.MediaLibrary library = new Microsoft.Xna.Framework.Media.MediaLibrary();
                    string path = library.GetPathFromToken(fileId);
                    if (!string.IsNullOrEmpty(path))
                    {
                        _filePath = path;
                        InvisibleVideoThumbnail.Source = Utils.AsyncHelpers.RunSync(
                            () => Utils.GetThumbnailAsync(_filePath, Windows.Storage.FileProperties.ThumbnailMode.SingleItem));
                        // Returning to an existing page restores the saved handle positions. A new
                        // navigation first waits for the thumbnail to load, because its size
                        // decides the orientation used by InitializeView.
                        if (e.NavigationMode != NavigationMode.New)
                        {
                            InitializeView(Utils.VideoOrientation(InvisibleVideoThumbnail));
                            // ReadState unboxes values stored by SaveState. It is only reached on
                            // non-New navigation, when the page has already saved them once.
                            ReadState();

                            Video.Source = new Uri(_filePath, UriKind.RelativeOrAbsolute);
                        }
                        else
                        {
                            InvisibleVideoThumbnail.Loaded += (s, args) =>
                            {
                                InitializeView(Utils.VideoOrientation(InvisibleVideoThumbnail));
                                InitializeEngineAsync();
                            };
                        }
                        Utils.NACLogUserActivityData(App.Current.AsyncAnalytic, "MainPage", "TriggeredFromEditPicker", "FilePath", _filePath);
                    }
                }
                catch (Exception ex)
                {
                    DebugWrite(ex);
                    EngineFailed(VideoTrimmerEngine.ParsingStatus.ParsingError);
                }
            }
            else
            {
                if (NavigationContext.QueryString.ContainsKey("filePath"))
                {
                    // video file from your app DB, used when backend is called from your own app 
                    _filePath = NavigationContext.QueryString["filePath"];
                    // An empty path leaves the engine uninitialized, and IsValidVideoLoaded then
                    // stays false.
                    if (_filePath != string.Empty)
                    {
                        // A new page parses the file on a background worker. A reused page keeps
                        // its engine and only reloads the media source and restores the handle
                        // positions.
                        if (_newPageInstance)
                        {
                            InitializeEngineAsync();
                        }
                        if (!_newPageInstance)
                        {
                            PlayPauseIcon.Source = _playIcon;
                            ReadState();

                            Video.Source = new Uri(_filePath, UriKind.RelativeOrAbsolute);
                        }
                    }
                }

                try
                {
                    InvisibleVideoThumbnail.Source = Utils.AsyncHelpers.RunSync(
                        () => Utils.GetThumbnailAsync(_filePath, Windows.Storage.FileProperties.ThumbnailMode.SingleItem));
                    // In this route the orientation is set after the thumbnail loads. This can
                    // happen after the engine has already started parsing.
                    InvisibleVideoThumbnail.Loaded += (s, args) =>
                        {
                            InitializeView(Utils.VideoOrientation(InvisibleVideoThumbnail));
                        };
                }
                catch (Exception ex) { DebugWrite(ex); }
            }
        }

        /// <summary>
        /// Handle cleanup when the application is paused
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // The panel is parked off screen (Y = 240, the panel height), so it starts hidden when
            // the page comes back.
            MoveControlPanel.Y = 240;
            // From now on, navigation back to this instance is treated as a restore, not as a
            // fresh load.
            _newPageInstance = false;

            // State is saved before the source is cleared, because SaveState reads the handle
            // positions while the timeline still has its width.
            SaveState();
            Video.Source = null;
            Video.Markers.Clear();
            StopPlaybackIndication();
            DetachTimers();
        }
        #endregion

        #region Back key - BK
        /// <summary>
        /// handle back key when the trimming process is cancelled
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // An open menu takes the back key first and only closes itself.
            if (AppBar.IsOpen)
            {
                e.Cancel = true;
                AppBar.Close();
            }
            else
            {
                base.OnBackKeyPress(e);
            }

            // While trimming, back is always cancelled. The engine is asked to stop, and the flag
            // makes later progress events and a late TrimmingDone go down the failure path.
            if (_videoState == VideoState.Trimming)
            {
                // The progress bar switches to indeterminate while the engine is winding down,
                // because no more percentage updates will be shown.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        AppBar.Visibility = Visibility.Visible;
                        TrimmingProgressBar.Value = 0.0;
                        TrimmingProgressBar.IsIndeterminate = true;
                        SavingTextBlock.Text = "";
                    });
                e.Cancel = true; // Cancel back key function untill engine is stopped completely
                _isTrimmingCancelled = true;
                _backend.CancelTrimming();
            }
        }
        #endregion

        #region Timeline and video methods - TV
        /// <summary>
        /// Checks if engine is initialized and video is loaded
        /// </summary>
        /// <returns></returns>
        private bool IsValidVideoLoaded()
        {
            // The engine state is checked first, so _backend is never asked for key frames before
            // it has finished parsing.
            return ((_engineState == EngineState.Initialized) && (_videoDuration > 0.0)) && (_backend.KeyFrameCount() > 0);
        }

        /// <summary>
        /// Defines the video update interval threshold depending upon the screen resolution
        /// </summary>
        /// <param name="yResolution"></param>
        /// <returns></returns>
        private static double UpdateIntervalThreshold(double yResolution)
        {
            // Example: NaturalVideoHeight 720 gives 300 ms between seeks, and 1080 gives 400 ms.
            return yResolution <= 720 ? _VIDEO_UPDATE_THRESHOLD_HD : _VIDEO_UPDATE_THRESHOLD_FULLHD;
        }

        /// <summary>
        /// Converts second to pixel
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        private double PixelsFromSeconds(double sec)
        {
            // Maps [_frameTime0, _videoDuration] seconds onto [0, TimeLine width] pixels. Times
            // before the first key frame clamp to 0. Example: duration 10 s, first frame 0.5 s,
            // width 600 px, 5 s gives 4.5 * 600 / 9.5 = 284.2 px. A zero-length span divides by
            // zero.
            return Math.Max(0, sec - _frameTime0) * TimeLine.ActualWidth / (_videoDuration - _frameTime0);
        }

        /// <summary>
        /// Converts pixel to second
        /// </summary>
        /// <param name="pix"></param>
        /// <returns></returns>
        private double SecondsFromPixels(double pix)
        {
            // Inverse of PixelsFromSeconds. With the same numbers, 300 px gives 9.5 * 300 / 600 +
            // 0.5 = 5.25 s.
            return (_videoDuration - _frameTime0) * pix / TimeLine.ActualWidth + _frameTime0;
        }

        /// <summary>
        /// Gets the index of key frame
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        private int KeyFrameIndex(double sec)
        {
            return _backend.GetKeyFrameIndex(sec);
        }

        /// <summary>
        /// Returns key frame timestamps
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private double KeyFrameTimeStamp(int index)
        {
            // The engine gives key frame timestamps in milliseconds; the page works in seconds.
            return _backend.KeyFrameTimeStamp(index) / 1000.0;
        }

        /// <summary>
        /// Moves active handle to the specified direction
        /// </summary>
        /// <param name="direction"></param>
        private void MoveHandle(MoveDirection direction)
        {
            // A handle moves only to key frame positions, so a trim always starts and ends on a
            // key frame.
            double keyFramePixels = 0;

            switch (direction)
            {
                case MoveDirection.Rewind:
                    keyFramePixels = GetPreviousKeyFrameInPixels();
                    break;

                case MoveDirection.Forward:
                    keyFramePixels = GetNextKeyFrameInPixels();
                    break;
            }
            switch (_activeHandle)
            {
                case ActiveHandle.Start:
                    MoveStartPoint(keyFramePixels);
                    break;

                case ActiveHandle.End:
                    MoveEndPoint(keyFramePixels);
                    break;
            }
        }

        /// <summary>
        /// Highlights currently active handle
        /// </summary>
        private void HighlightActiveHandle()
        {
            switch (_activeHandle)
            {
                case ActiveHandle.Start:
                    StartHandleActive.Opacity = 1.0;
                    EndHandleActive.Opacity = 0.0;
                    break;

                case ActiveHandle.End:
                    StartHandleActive.Opacity = 0.0;
                    EndHandleActive.Opacity = 1.0;
                    break;
            }
        }

        /// <summary>
        /// Restore data for new page instances
        /// </summary>
        private void ReadState()
        {
            _videoStartPoint = (double)State["videoStartPoint"];
            VideoStartHandlePosition.Width = _videoStartPoint;
            _videoEndPoint = (double)State["videoEndPoint"];
            VideoClipLength.Width = _videoEndPoint;
            _currentPlaybackPosition = (double)State["currentPlaybackPosition"];
        }

        /// <summary>
        /// Save state of the timeline data to App.State variable
        /// </summary>
        private void SaveState()
        {
            State["videoStartPoint"] = _videoStartPoint;
            State["videoEndPoint"] = _videoEndPoint;
            State["currentPlaybackPosition"] = SecondsFromPixels(_videoStartPoint);
        }

        /// <summary>
        /// Calculates position in pixels of the previous closest key frame
        /// </summary>
        /// <returns>position of the previous key frame in pixels</returns>
        private double GetPreviousKeyFrameInPixels()
        {
            double activeHandlePosition = _activeHandle == ActiveHandle.Start ? _videoStartPoint : _videoEndPoint;
            // The start handle can rewind to 0; the end handle can rewind no further than the
            // start handle.
            double limitPoint = _activeHandle == ActiveHandle.Start ? 0.0 : _videoStartPoint;
            int index = KeyFrameIndex(SecondsFromPixels(activeHandlePosition));
            double keyFrameInPixels = PixelsFromSeconds(KeyFrameTimeStamp(index));

            // Key frames less than 1 px behind the handle count as the current position, so the
            // loop steps back until the handle really moves. At index 0 it snaps to the limit
            // point, which ends the loop.
            while(((activeHandlePosition - keyFrameInPixels) < 1) && (limitPoint < keyFrameInPixels))
            {
                if (index > 0)
                {
                    keyFrameInPixels = PixelsFromSeconds(KeyFrameTimeStamp(--index));
                }
                if (index == 0)
                {
                    keyFrameInPixels = limitPoint;
                }
            }
            return keyFrameInPixels;
        }

        /// <summary>
        /// Calculates position in pixels of the next closest key frame
        /// </summary>
        /// <returns>Position of the next key frame in pixels</returns>
        private double GetNextKeyFrameInPixels()
        {
            double activeHandlePosition = _activeHandle == ActiveHandle.Start ? _videoStartPoint : _videoEndPoint;
            // The start handle can go forward no further than the end handle; the end handle can
            // go as far as the end of the timeline.
            double limitPoint = _activeHandle == ActiveHandle.Start ? _videoEndPoint : TimeLine.ActualWidth;
            double keyFrameInPixels = activeHandlePosition;
            int index = KeyFrameIndex(SecondsFromPixels(keyFrameInPixels));
            
            do
                {
                    // The index may step to KeyFrameCount, one past the last key frame. In that
                    // case the result is replaced by the limit point, so the handle can reach the
                    // very end of the timeline.
                    if (index < _backend.KeyFrameCount())
                    {
                        keyFrameInPixels = PixelsFromSeconds(KeyFrameTimeStamp(++index));
                    }
                    if (index == _backend.KeyFrameCount())
                    {
                        keyFrameInPixels = limitPoint;
                    }
                }
            while (((keyFrameInPixels - activeHandlePosition) < 1) && (keyFrameInPixels < limitPoint));
            
            return keyFrameInPixels;
        }

        /// <summary>
        /// Updates the line indicating the current playback position
        /// </summary>
        /// <param name="playbackPosition"></param>
        private void UpdatePlaybackPosition(double playbackPosition)
        {
            // The scale here uses the whole seconds of the duration from 0 and ignores
            // _frameTime0, with at least 1 s to avoid dividing by zero. Example: 10.8 s on 600 px
            // gives 60 px/s, so 4 s with the start handle at 90 px draws a 150 px bar.
            double widthPerSecond = TimeLine.ActualWidth / Math.Max(Math.Truncate(_videoDuration), 1);
            double oldLocation = playbackPosition * widthPerSecond - VideoStartHandlePosition.Width;
            // A position before the start handle draws no bar instead of a negative width.
            PlaybackPosition.Width = oldLocation > 0 ? oldLocation : 0;
            PlaybackPositionVisibility(true);
        }
        #endregion

        #region Engine methods - EM
        /// <summary>
        /// Initializes backend in the worker thread thus ensuring that page loading is finished before the parsing is started
        /// </summary>
        private void InitializeEngineAsync()
        {
            // Parsing runs off the UI thread. The results are passed back to the UI through the
            // dispatcher in EngineLoaded and EngineFailed.
            BackgroundWorker initEngineThread = new BackgroundWorker();
            initEngineThread.DoWork += (s, args) => InitializeEngine();
            initEngineThread.RunWorkerAsync();
        }

        /// <summary>
        /// Initializes the backend
        /// </summary>
        private void InitializeEngine()
        {
            // Init part
            _engineState = EngineState.Initializing;

            _backend = new VideoTrimmerEngine();
            // Subscribed before InitEngine, so every progress report raised by this engine reaches
            // the handler.
            _backend.ProgressPercentage += Backend_ProgressPercentage;

            try
            {
                var status = _backend.InitEngine(_filePath);

                // Statuses not listed here leave the engine in Initializing, and the page stays on
                // "Loading video...".
                switch (status)
                {
                    case VideoTrimmerEngine.ParsingStatus.ParsingDone:
                        EngineLoaded();
                        break;

                    case VideoTrimmerEngine.ParsingStatus.ParsingError:
                    case VideoTrimmerEngine.ParsingStatus.StreamNotReadable:
                    case VideoTrimmerEngine.ParsingStatus.InvalidMP4:
                    case VideoTrimmerEngine.ParsingStatus.IncompatibleMP4:
                    case VideoTrimmerEngine.ParsingStatus.CorruptMP4:
                        EngineFailed(status);
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugWrite(ex);
                // Any exception while parsing is reported as a parsing error, so the user is
                // always taken to the failure page.
                EngineFailed(VideoTrimmerEngine.ParsingStatus.ParsingError);
            }
        }
        #endregion

        #region Backend events - BE

        /// <summary>
        /// Handles backend events - if cancelled, changing value is not necessary
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Backend_ProgressPercentage(object sender, VideoTrimmerEngine.SavingStatusChangedEventArgs e)
        {
            // After a cancel, late progress events are dropped, so the indeterminate bar set in
            // OnBackKeyPress is not overwritten.
            if(_isTrimmingCancelled)
                return;
            // The engine raises progress from its own thread, so UI updates go through the
            // dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                    SavingTextBlock.Text = AppResources.NLVideoTrimmerSavingGeneralProgressBarText;
                    TrimmingProgressBar.Value = e.progressValue;
            });
        }

        /// <summary>
        /// Loads video when engine is successfully initialized
        /// </summary>
        private void EngineLoaded()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // The state is set on the UI thread just before the source is set.
                // Video_MediaOpened then sees Initialized when it checks IsValidVideoLoaded.
                _engineState = EngineState.Initialized;
                Video.Source = new Uri(_filePath, UriKind.RelativeOrAbsolute);
            });
        }

        /// <summary>
        /// Handles engine initialization failure
        /// </summary>
        /// <param name="parsingStatus">Holds the status of the parsing process</param>
        private void EngineFailed(VideoTrimmerEngine.ParsingStatus parsingStatus)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                _engineState = EngineState.Failed;
                DisableControlPanel();
                App.Current.ParsingStatus = parsingStatus;
                // The parsing status is stored on App so the failure page can choose its message.
                NavigationService.Navigate(new System.Uri("/ParsingFailureMessageBox.xaml", UriKind.Relative));
            });

            Utils.NACLogUserActivityData(App.Current.AsyncAnalytic, "MainPage", "ParsingError", "ParsingStatus", parsingStatus.ToString());
        }

        /// <summary>
        /// Method used to remove video from dislay
        /// </summary>
        private void DisableControlPanel()
        {
            ControlPanel.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion

        #region Trim data - TD

        /// <summary>
        /// Trimms video according to user's parameters
        /// </summary>
        /// <param name="start">start scale in seconds</param>
        /// <param name="end">end scale in seconds</param>
        private void TrimVideo(double start, double end)
        {
            BackgroundWorker trimThread = new BackgroundWorker();
            trimThread.DoWork += (s, args) =>
            {
                try
                {
                    // This blocks the worker until the engine finishes. The output path comes back
                    // through the ref field that TrimmingDone uses for navigation.
                    VideoTrimmerEngine.TrimmingStatus status = _backend.TrimVideo(start, end, ref _trimmedVideoPath);
                    switch (status)
                    {

                        case VideoTrimmerEngine.TrimmingStatus.TrimmingDone:
                            // A cancel that arrives after the engine has finished still counts as
                            // failed, so the preview is not opened. TrimmingFailed shows no
                            // message box for this status.
                            if (!_isTrimmingCancelled)
                            {
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    TrimmingProgressBar.Value = 100.0;
                                });
                                TrimmingDone();
                            }
                            else TrimmingFailed(status);
                            break;
                        case VideoTrimmerEngine.TrimmingStatus.TrimmingNotPossible:
                        case VideoTrimmerEngine.TrimmingStatus.TrimmingError:
                        case VideoTrimmerEngine.TrimmingStatus.NotEnoughSpaceToWrite:
                        case VideoTrimmerEngine.TrimmingStatus.NotEnoughBattery:
                        case VideoTrimmerEngine.TrimmingStatus.InputStreamNotReadable:
                        // TrimmingCancelled has no case in TrimmingFailed, so a user cancel only
                        // restores the UI and logs it.
                        case VideoTrimmerEngine.TrimmingStatus.TrimmingCancelled:
                        case VideoTrimmerEngine.TrimmingStatus.TrimmingNotSupported:
                            TrimmingFailed(status);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    DebugWrite(ex);
                    // Any exception while trimming is reported to the user as a general error.
                    TrimmingFailed(VideoTrimmerEngine.TrimmingStatus.TrimmingError);
                }
            };
            trimThread.RunWorkerAsync();
        }
        #endregion

        #region Diagnostics - DI

        /// <summary>
        /// Used to catch exceptions (i.e. MediaElement exceptions that are not framework-related)
        /// </summary>
        /// <param name="ex"></param>
        private void DebugWrite(Exception ex)
        {
        }

        /// <summary>
        /// Method tracing, compiled only with the TRACING symbol
        /// </summary>
        /// <param name="method"></param>
        [Conditional("TRACING")]
        private void Trace(string method)
        {
        }
        #endregion

        #region Page logic - PL
        /// <summary>
        /// Sets the main page UI elements
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            RewindButtonIcon.Source = _rewindIcon;
            ForwardButtonIcon.Source = _forwardIcon;
            SaveButtonIcon.Source = _saveIcon;
            // Analytics starts when the page loads, before any user action is logged.
            App.Current.StartNACAnalytic(true);
            // At first the end handle sits at the full timeline width; Video_MediaOpened sets this
            // again once the video is known.
            VideoClipLength.Width = TimeLine.ActualWidth;
        }


        /// <summary>
        /// Changes orientation of the screen
        /// </summary>
        /// <param name="e"></param>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            // Only the rotated portrait layout needs correcting. In landscape right the page is
            // turned +90 instead of -90, so the video stays upright.
            if (_orientation == "portrait")
            {
                switch (e.Orientation)
                {
                    case PageOrientation.LandscapeLeft:
                        LayoutRootCompositeTransform.Angle = -90.0;
                        MediaElementRotateTransform.Angle = 90;
                        break;

                    case PageOrientation.LandscapeRight:
                        LayoutRootCompositeTransform.Angle = 90.0;
                        MediaElementRotateTransform.Angle = 90;
                        break;
                }
            }
        }

        #endregion

        #region Window methods - WM
        /// <summary>
        /// Handle the event when video Trimming has failed.
        /// </summary>
        /// <param name="trimmingStatus">Trimming status</param>
        private void TrimmingFailed(VideoTrimmerEngine.TrimmingStatus trimmingStatus)
        {
            // Called from the trim worker, so all UI work is dispatched. The analytics log below
            // runs on the worker thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Returning to Stopped allows Save to be pressed again and the control panel
                    // to be shown.
                    _videoState = VideoState.Stopped;
                    HideTrimmingProgress();
                    switch (trimmingStatus)
                    {
                        case VideoTrimmerEngine.TrimmingStatus.TrimmingNotSupported:
                            Utils.SelectAndInvokeMessageBox(Utils.MessageboxType.INFO_TRIMMING_NOT_SUPPORTED);
                            break;

                        case VideoTrimmerEngine.TrimmingStatus.NotEnoughSpaceToWrite:
                            Utils.SelectAndInvokeMessageBox(Utils.MessageboxType.INFO_TRIMMING_NOT_ENOUGH_SPACE);
                            break;

                        case VideoTrimmerEngine.TrimmingStatus.NotEnoughBattery:
                            Utils.SelectAndInvokeMessageBox(Utils.MessageboxType.INFO_LOW_BATTERY);
                            break;

                        case VideoTrimmerEngine.TrimmingStatus.TrimmingNotPossible:
                        case VideoTrimmerEngine.TrimmingStatus.TrimmingError:
                        case VideoTrimmerEngine.TrimmingStatus.InputStreamNotReadable:
                            Utils.SelectAndInvokeMessageBox(Utils.MessageboxType.INFO_TRIMMING_MISC_ERROR);
                            break;
                    }
                });

            Utils.NACLogUserActivityData(App.Current.AsyncAnalytic, "MainPage", "TrimmingError", "TrimmingStatus", trimmingStatus.ToString());
        }

        /// <summary>
        /// Handle the event when video trimming has completed.
        /// </summary>
        private void TrimmingDone()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                _videoState = VideoState.Trimmed;
                HideTrimmingProgress();
                NavigationService.Navigate(new System.Uri("/TrimmedVideoPreview.xaml?filePath=" + Uri.EscapeDataString(_trimmedVideoPath), UriKind.Relative));
            });
        }

        /// <summary>
        /// Shows saving progress.
        /// </summary>
        private void ShowTrimmingProgress()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // The app bar and control panel are hidden during trimming, so no other action can
                // start.
                AppBar.Visibility = Visibility.Collapsed;
                HideControlPanel();
                TrimmingProgressStackPanel.Visibility = Visibility.Visible;
                TrimmingProgressBar.IsEnabled = true;
            });
        }

        /// <summary>
        /// Hides the saving process indication.
        /// </summary>
        private void HideTrimmingProgress()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                SavingTextBlock.Text = "";
                AppBar.Visibility = Visibility.Visible;
                TrimmingProgressStackPanel.Visibility = Visibility.Collapsed;
                TrimmingProgressBar.IsEnabled = false;
                TrimmingProgressBar.IsIndeterminate = false;
                TrimmingProgressBar.Value = 0.0;
                // ShowControlPanel checks _videoState, so callers set it away from Trimming before
                // this dispatched action runs.
                ShowControlPanel();
            });
        }
        #endregion

        #region Video methods - VI

        /// <summary>
        ///  Sets playback position and pauses
        /// </summary>
        private void VideoPauseAt(double newPlaybackPositionInPixels)
        {
            // Seek previews are muted. VideoPlayFrom unmutes when real playback starts.
            if (!Video.IsMuted)
            {
                Video.IsMuted = true;
            }
            try
            {
                Video.Pause();
            }
            catch (Exception ex) { DebugWrite(ex); }

            // The playback indicator only runs during playback. Stopping it also removes the end
            // marker, so a paused seek cannot trigger Video_MarkerReached.
            if (_playbackProgressThread.IsBusy)
            {
                StopPlaybackIndication();
                Video.Markers.Clear();
            }

            // update currentPlaybackPosition
            _currentPlaybackPosition = SecondsFromPixels(newPlaybackPositionInPixels);

            // The random-access timer carries out the seek to _currentPlaybackPosition a little
            // later, so fast handle drags are merged into a few seeks.
            if (!_videoRandomAccessTimer.IsEnabled)
            {
                PlaybackPositionVisibility(false);
                _videoRandomAccessTimer.Start();
            }
            // Source is only reassigned when it differs, which avoids a needless image reload.
            if (!PlayPauseIcon.Source.Equals(_playIcon))
            {
                PlayPauseIcon.Source = _playIcon;
            }
        }

        /// <summary>
        /// Video paused - was playing and paused in the frame currently playing
        /// </summary>
        private void VideoPauseAtStart()
        {
            // Reset frame time
            _previousFrameTime = -1.0;

            // pause at current start point (cut from this point)
            VideoPauseAt(_videoStartPoint);

            // set active end handle
            EndPointActive(false);

            // set active start handle
            StartPointActive(true);
            SetStartTime(SecondsFromPixels(_videoStartPoint));
        }

        /// <summary>
        /// Video play
        /// </summary>
        private void VideoPlayFrom(double newPlaybackPositionInPixels, bool autoplay = false)
        {
            // A pending seek preview is stopped so it cannot pause the video just after playback
            // starts.
            if (_videoRandomAccessTimer.IsEnabled)
            {
                _videoRandomAccessTimer.Stop();
            }

            // set active start handle
            StartPointActive(true);

            // set active end handle
            EndPointActive(false);

            // Playback only starts when the position lies before the end handle; otherwise the
            // call does nothing.
            if (newPlaybackPositionInPixels < _videoEndPoint)
            {
                // update currentPlaybackPosition
                _currentPlaybackPosition = SecondsFromPixels(newPlaybackPositionInPixels);
                Video.Markers.Clear();
                // The marker at the end handle stops playback through Video_MarkerReached, so only
                // the selected range is played.
                TimeSpan endMarkerPosition = TimeSpan.FromSeconds(SecondsFromPixels(_videoEndPoint));
                Video.Markers.Add(new TimelineMarker()
                {
                    Time = endMarkerPosition,
                    Text = "End"
                });

                try
                {
                    Video.Play();
                    // Position is set after Play. On autoplay from MediaOpened the position is
                    // left alone, so playback starts from the beginning of the media.
                    if (!autoplay) // otherwise it starts with 0.xxx_duration
                    {
                        Video.Position = TimeSpan.FromSeconds(_currentPlaybackPosition);
                    }
                }
                catch (Exception ex) { DebugWrite(ex); }

                StartPlaybackIndication();
                if (Video.IsMuted)
                {
                    Video.IsMuted = false;
                }
                if (!PlayPauseIcon.Source.Equals(_stopIcon))
                {
                    PlayPauseIcon.Source = _stopIcon;
                }
            }
        }

        /// <summary>
        /// Video play - start playback indication
        /// </summary>
        private void StartPlaybackIndication()
        {
            // A busy worker is never started twice, because RunWorkerAsync would throw. The
            // auto-hide countdown only starts together with playback.
            if (!_playbackProgressThread.IsBusy)
            {
                _playbackProgressThread.RunWorkerAsync();
                _autohideControlPanelTimer.Start();
            }
        }

        /// <summary>
        /// Video pause/stop - stop playback indication
        /// </summary>
        private void StopPlaybackIndication()
        {
            if (_playbackProgressThread.IsBusy)
            {
                CancelHidingControlPanel();
                // Cancellation is cooperative, so the worker may run one more loop of up to 1 s
                // after this call.
                _playbackProgressThread.CancelAsync();
            }
        }

        /// <summary>
        /// This worker runs during the timeline indication | start/stop method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PlaybackProgressWorker(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            // do every _VIDEO_PLAYBACK_PROGRESS_INTERVAL milliseconds
            do
            {
                // Video.Position must be read on the UI thread, so each update is dispatched. The
                // worker thread only sleeps between updates.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _currentPlaybackPosition = Video.Position.TotalSeconds;

                    // Y below 240 means the panel is at least partly visible. While it is hidden,
                    // only the position field is refreshed.
                    if (MoveControlPanel.Y < 240)
                    {
                        UpdatePlaybackPosition(_currentPlaybackPosition);
                        SetStartTime(_currentPlaybackPosition);
                    }
                });
                System.Threading.Thread.Sleep(_VIDEO_PLAYBACK_PROGRESS_INTERVAL);
            }
            while(!worker.CancellationPending); //do until cancelled 
        }

        /// <summary>
        /// Tuggles control panel visibility
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoContainer_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Taps do nothing until a video has loaded, and do nothing while saving.
            if (IsValidVideoLoaded() && (_videoState != VideoState.Trimming))
            {
                if (MoveControlPanel.Y > 0.0)
                {
                    ShowControlPanel();
                }
                else
                {
                    HideControlPanel();
                }
            }
        }

        /// <summary>
        /// Updates video position
        /// </summary>
        /// <param name="newPositionInSeconds">New video position in seconds</param>
        /// <returns></returns>
        private bool UpdateVideoPosition(double newPositionInSeconds)
        {
            bool videoUpdated = false;
            // Positions are snapped to the nearest key frame as given by the engine. A seek is
            // skipped when the key frame is the same as the last one.
            var frameTime = KeyFrameTimeStamp(KeyFrameIndex(newPositionInSeconds));
            if (frameTime != _previousFrameTime)
            {
                _previousFrameTime = frameTime;

                // The seek target stays at least 0.65 s before the end of the media.
                Utils.ClampToRange(ref frameTime, 0.0, _videoDuration - 0.65);
                try
                {
                    // If there is no pausing nor seeking support in pause state, START - PLAY - SETPOSITION - PAUSE
                    // If there is no seeking support in pause state, but pausing is supported, START - SETPOSITION - PLAY - SETPOSITION - PAUSE
                    // If seeking in pause state is supported, START - SETPOSITION - PLAY - PAUSE
                    // Determine state and call above methods accordingly.
                    if(Utils.IsSeekingInPausedStateSupported())
                    {
                        Video.Position = TimeSpan.FromSeconds(frameTime);
                    }
                    else
                    {
                        // Without seek support in the paused state, the player is briefly played
                        // so that the new position shows a frame.
                        Video.Play();
                        Video.Position = TimeSpan.FromSeconds(frameTime);
                        Video.Pause();
                    }
                    // Only a seek that completes without an exception counts as an update and
                    // resets the throttle timestamp.
                    videoUpdated = true;
                }
                catch (Exception ex) { DebugWrite(ex); }
            }
            return videoUpdated;
        }

        /// <summary>
        /// Once the media is opened succesfully, this event is triggered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Video_MediaOpened(object sender, RoutedEventArgs e)
        {
            // The duration comes from the parser, not from the MediaElement, so the timeline
            // matches the key frame times.
            _videoDuration = _backend.GetDuration();

            if (IsValidVideoLoaded())
            {
                // Handle positions are only reset for a new page. A restored page keeps the values
                // loaded by ReadState.
                if (_newPageInstance)
                {
                    // The time of the first key frame becomes pixel 0 of the timeline.
                    _frameTime0 = KeyFrameTimeStamp(0);
                    _videoStartPoint = VideoStartHandlePosition.Width = 0.0;
                    _videoEndPoint = VideoClipLength.Width = TimeLine.ActualWidth;
                }

                SetStartTime(0.0);
                SetEndTime();

                LoadingVideo.Visibility = Visibility.Collapsed;
                VideoTimelineContainer.Visibility = Visibility.Visible;

                ShowControlPanel();
                
                if (_newPageInstance)
                {
                    // A fresh load starts playing at once. A restored page stays paused at the
                    // start handle.
                    VideoPlayFrom(_videoStartPoint, true);
                }
                else
                {
                    VideoPauseAtStart();
                }
            }
        }

        /// <summary>
        /// Triggers when media fails to play
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Video_MediaFailed(object sender, RoutedEventArgs e)
        {
            DisableControlPanel();
        }

        /// <summary>
        /// Triggers when media ends and stops the 'video playback'
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Video_MediaEnded(object sender, RoutedEventArgs e)
        {
            VideoPauseAtStart();
        }

        /// <summary>
        /// Triggers when end marker is reached and stops the video playback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Video_MarkerReached(object sender, TimelineMarkerRoutedEventArgs e)
        {
            VideoPauseAtStart();
        }

        /// <summary>
        /// Triggers when the media state changes and returns to the start point when playback gets paused
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Video_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // A pause caused by the system while the stop icon shows (for example, a different app
            // taking over) is treated like the user pressing stop.
            if ((Video.CurrentState == MediaElementState.Paused) && !PlayPauseIcon.Source.Equals(_playIcon))
            {
                VideoPauseAtStart();
            }
        }
        #endregion

        #region Timeline & buttons logic - TL

        /// <summary>
        /// Shows control panel
        /// </summary>
        private void ShowControlPanel()
        {
            if (_videoState != VideoState.Trimming)
            {
                // The stop icon means the video is playing, so the indicator is refreshed before
                // the panel slides in.
                if (!PlayPauseIcon.Source.Equals(_playIcon))
                {
                    // stop
                    UpdatePlaybackPosition(_currentPlaybackPosition);
                    SetStartTime(_currentPlaybackPosition);
                }

                // Opacity is set back to 1 because the hide storyboard sets it to 0 when it
                // completes.
                ControlPanel.Opacity = 1.0;
                ShowControlPanelStoryboard.Begin();
            }
        }

        /// <summary>
        /// Hides control panel
        /// </summary>
        private void HideControlPanel()
        {
            HideControlPanelStoryboard.Begin();
        }

        /// <summary>
        /// Cancels auto-hide control panel timer
        /// </summary>
        private void CancelHidingControlPanel()
        {
            _autohideControlPanelTimer.Stop();
        }

        /// <summary>
        /// Triggers when control panel is hidden with animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideControlPanelStoryboard_Completed(object sender, EventArgs e)
        {
            ControlPanel.Opacity = 0.0;
        }

        /// <summary>
        /// Sets a text of the start scale textblock
        /// </summary>
        /// <param name="positionInSeconds"></param>
        private void SetStartTime(double positionInSeconds)
        {
            TimeSpan start = new TimeSpan();
            try
            {
                // TimeSpan.FromSeconds throws on NaN or out-of-range values; the text then shows
                // zero.
                start = TimeSpan.FromSeconds(positionInSeconds);
            }
            catch (Exception ex) { DebugWrite(ex); }
            StartTime.Text = Utils.FormatTime(start);
        }

        /// <summary>
        /// Sets a text of the end scale textblock
        /// </summary>
        private void SetEndTime()
        {
            TimeSpan end = TimeSpan.Zero;
            try
            {
                // A zero-length timeline gives NaN seconds. The exception is caught and the end
                // time shows zero.
                end = TimeSpan.FromSeconds(SecondsFromPixels(_videoEndPoint));
            }
            catch (Exception ex) { DebugWrite(ex); }
            EndTime.Text = Utils.FormatTime(end);
        }

        /// <summary>
        /// Changes the active state of the start slider handle
        /// </summary>
        /// <param name="active"></param>
        private void StartPointActive(bool active)
        {
            // Activating one handle marks the other as active in _activeHandle; callers always
            // pair this with EndPointActive.
            _activeHandle = active ? ActiveHandle.Start : ActiveHandle.End;
            _isStartPointMoving = active;
            StartHandleActive.Opacity = (active ? 1 : 0); // Opacity must be 0, to avoid graphical bugs
        }

        /// <summary>
        /// Triggers when start slider handle touch area is pressed and pauses the video
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartPointTouchArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CancelHidingControlPanel();
            EndPointActive(false);
            StartPointActive(true);
            // Capture keeps move events coming to this ellipse while the finger drags along the
            // timeline.
            StartPointTouchArea.CaptureMouse();
            VideoPauseAt(_videoStartPoint);
            SetStartTime(SecondsFromPixels(_videoStartPoint));
        }

        /// <summary>
        /// Moves the start handle
        /// </summary>
        /// <param name="touchPoint"></param>
        private void MoveStartPoint(double touchPoint)
        {
            // The start handle stays between 0 and the end handle. MinWidth stops the clip stack
            // from shrinking below the start handle.
            Utils.ClampToRange(ref touchPoint, 0.0, VideoClipLength.Width);
            SliderWidth.Width = VideoClipLength.Width;
            VideoStartHandlePosition.Width = VideoClipLength.MinWidth = _videoStartPoint = touchPoint;
            VideoPauseAt(_videoStartPoint);
            SetStartTime(SecondsFromPixels(_videoStartPoint));
        }

        /// <summary>
        /// Triggers when mouse is moved over start touch area and stops the video updates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartPointTouchArea_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag is ignored while the other handle is moving, so both handles cannot be
            // dragged at once.
            if (!_isEndPointMoving)
            {
                // The touch position is taken relative to the timeline grid, and one handle width
                // is subtracted so the handle centres match the timeline.
                double diff = e.GetPosition(VideoTimeline).X - StartHandleActive.Width;
                MoveStartPoint(diff);
            }
        }

        /// <summary>
        /// Triggers when start handle touch area is released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartPointTouchArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StartPointReleased();
        }

        /// <summary>
        /// Handles MouseLeave event to prevent tilting x-axis when "dragging" the slider.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartPointTouchArea_MouseLeave(object sender, MouseEventArgs e)
        {
            StartPointReleased();
        }

        /// <summary>
        /// Handles MouseCaptureLost. Requires CaptureMouse().
        /// http://msdn.microsoft.com/en-us/library/system.windows.uielement.losting.mousecapture.aspx
        /// Rise when calling ReleaseMouseCapture() (e.g On MouseUp/Leave)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartPointTouchArea_LostMouseCapture(object sender, MouseEventArgs e)
        {
            StartPointReleased();
        }

        /// <summary>
        /// Handles the slider release event (prevents Tilt when "dragging" the slider) Released MouseUp,Leave,CaptureLost.
        /// </summary>
        private void StartPointReleased()
        {
            _isStartPointMoving = false;
        }

        /// <summary>
        /// Moves the end handle
        /// </summary>
        /// <param name="touchPoint"></param>
        private void MoveEndPoint(double touchPoint)
        {
            // The end handle stays between the start handle and the end of the timeline. MaxWidth
            // stops the clip stack from growing past it.
            Utils.ClampToRange(ref touchPoint, VideoStartHandlePosition.Width, TimeLine.ActualWidth);
            VideoClipLength.Width = VideoClipLength.MaxWidth = SliderWidth.Width = _videoEndPoint = touchPoint;
            VideoPauseAt(_videoEndPoint);
            SetEndTime();
        }

        /// <summary>
        /// Triggers when mouse is moved over end slider handle touch area and pauses the updating
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EndPointTouchArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isStartPointMoving)
            {
                // The end handle is offset by the start handle width (the 40 px margin) as well as
                // its own width.
                double diff = e.GetPosition(VideoTimeline).X - StartHandle.Width - EndHandleActive.Width;
                MoveEndPoint(diff);
            }
        }

        /// <summary>
        /// Changes the active state of the end slider handle
        /// </summary>
        /// <param name="active"></param>
        private void EndPointActive(bool active)
        {
            _activeHandle = active ? ActiveHandle.End : ActiveHandle.Start;
            _isEndPointMoving = active;
            EndHandleActive.Opacity = (active ? 1 : 0); // Opacity must be 0, to avoid graphical bugs
        }

        /// <summary>
        /// Triggers when end slider handle touch area is pressed and pauses the video
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EndPointTouchArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CancelHidingControlPanel();
            StartPointActive(false);
            EndPointActive(true);
            EndPointTouchArea.CaptureMouse();
            VideoPauseAt(_videoEndPoint);
            // The start time label always shows the start handle time, even while the end handle
            // is active.
            SetStartTime(SecondsFromPixels(_videoStartPoint)); //Must be - Otherwise bugs out
        }

        /// <summary>
        /// Triggers when end slider handle touch area is released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EndPointTouchArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EndPointReleased();
        }

        /// <summary>
        /// Handles MouseLeave event to prevent tilting x-axis when "dragging" the slider.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EndPointTouchArea_MouseLeave(object sender, MouseEventArgs e)
        {
            EndPointReleased();
        }

        /// <summary>
        /// Handles MouseCaptureLost. Requires CaptureMouse().
        /// http://msdn.microsoft.com/en-us/library/system.windows.uielement.losting.mousecapture.aspx
        /// Rise when calling ReleaseMouseCapture() (e.g On MouseUp/Leave)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EndPointTouchArea_LostMouseCapture(object sender, MouseEventArgs e)
        {
            EndPointReleased();
        }

        /// <summary>
        /// Handles the slider release event (prevents Tilt when "dragging" the slider) Released MouseUp,Leave,CaptureLost.
        /// </summary>
        private void EndPointReleased()
        {
            _isEndPointMoving = false;
        }

        /// <summary>
        /// Triggers when timeline canvas is tapped and cancels the control panel auto-hide
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimelineCanvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CancelHidingControlPanel();
            Utils.NACLogUserActivityData(App.Current.AsyncAnalytic, "MainPage", "TimelineCanvas_Tap", null, null);
        }

        /// <summary>
        /// Changes the visibility of the playback position indicator
        /// </summary>
        /// <param name="visible"></param>
        private void PlaybackPositionVisibility(bool visible)
        {
            var opacity = (visible ? 1 : 0);
            // Opacity is only written when it changes.
            if (PlaybackPosition.Opacity != opacity) // SetValue penalty prevention
            {
                PlaybackPosition.Opacity = opacity;
            }
        }
        #endregion

        #region Button events - BT

        /// <summary>
        /// Triggers when user clicks on Play button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            switch (Video.CurrentState)
            {
                case MediaElementState.Playing:
                    CancelHidingControlPanel();
                    VideoPauseAtStart();
                    break;

                // Play always starts from the start handle, not from where playback stopped.
                case MediaElementState.Paused:
                case MediaElementState.Stopped:
                    PlaybackPositionVisibility(false);
                    VideoPlayFrom(_videoStartPoint);
                    break;
            }
        }

        /// <summary>
        /// Triggers when user clicks on Rewind button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RewindButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CancelHidingControlPanel();
            MoveHandle(MoveDirection.Rewind);
            HighlightActiveHandle();
        }

        /// <summary>
        /// Triggers when user clicks on Forward button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForwardButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CancelHidingControlPanel();
            MoveHandle(MoveDirection.Forward);
            HighlightActiveHandle();
        }

        /// <summary>
        /// Triggers when user clicks on Save video button and starts the saving process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A second tap while saving is ignored, so only one trim worker runs at a time.
            if (_videoState != VideoState.Trimming)
            {
                _videoState = VideoState.Trimming;
                _isTrimmingCancelled = false;
                CancelHidingControlPanel();
                VideoPauseAtStart();
                ShowTrimmingProgress();
                // The handle pixels are changed to seconds here. The engine gets the range in
                // seconds.
                TrimVideo(SecondsFromPixels(_videoStartPoint), SecondsFromPixels(_videoEndPoint));
            }
        }

        #endregion

        #region Timer events - TM
        /// <summary>
        /// Event for Timer responsible for auto-hiding control panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutohideControlPanelTimer_Tick(object sender, EventArgs e)
        {
            _autohideControlPanelTimer.Stop();
            HideControlPanelStoryboard.Begin();
        }

        /// <summary>
        /// Looks for update every few milliseconds, if it is found, it stops
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoRandomAccessTimer_Tick(object sender, EventArgs e)
        {
            _videoRandomAccessTimerTicks++;

            // A seek runs only when the threshold has passed since the last successful one. Failed
            // or skipped seeks do not reset the timestamp.
            if ((DateTime.Now - _previousVideoUpdateTime).TotalMilliseconds > UpdateIntervalThreshold(Video.NaturalVideoHeight)
                && UpdateVideoPosition(_currentPlaybackPosition))
            {
                _previousVideoUpdateTime = DateTime.Now;
            }

            // At 100 ms per tick the timer stops after the third tick, about 300 ms after the last
            // handle move, and then shows the panel again.
            if(_videoRandomAccessTimerTicks > 2)//Every 3rd tick
            {
                ShowControlPanel();
                _videoRandomAccessTimer.Stop();
                _videoRandomAccessTimerTicks = 0;
            }
        }
        #endregion

        #region ManipulationStarted & ManipulationCompleted events - PRESSED BUTTON GFX

        /// <summary>
        /// The pressed icons are shown only when the icon in place is the matching normal one. The
        /// Equals checks depend on the shared static BitmapImage instances.
        /// </summary>
        private void PlayButton_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (PlayPauseIcon.Source.Equals(_stopIcon))
            {
                PlayPauseIcon.Source = _stopIconPressed;
            }
            else if(PlayPauseIcon.Source.Equals(_playIcon))
            {
                PlayPauseIcon.Source = _playIconPressed;
            }
        }

        private void PlayButton_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if(PlayPauseIcon.Source.Equals(_stopIconPressed))
            {
                PlayPauseIcon.Source = _stopIcon;
            }
            else if(PlayPauseIcon.Source.Equals(_playIconPressed))
            {
                PlayPauseIcon.Source = _playIcon;
            }
        }

        private void RewindButton_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (RewindButtonIcon.Source.Equals(_rewindIcon))
            {
                RewindButtonIcon.Source = _rewindIconPressed;
            }
        }

        private void RewindButton_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (RewindButtonIcon.Source.Equals(_rewindIconPressed))
            {
                RewindButtonIcon.Source = _rewindIcon;
            }
        }

        private void ForwardButton_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (ForwardButtonIcon.Source.Equals(_forwardIcon))
            {
                ForwardButtonIcon.Source = _forwardIconPressed;
            }
        }

        private void ForwardButton_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (ForwardButtonIcon.Source.Equals(_forwardIconPressed))
            {
                ForwardButtonIcon.Source = _forwardIcon;
            }
        }

        private void SaveButton_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (SaveButtonIcon.Source.Equals(_saveIcon))
            {
                SaveButtonIcon.Source = _saveIconPressed;
            }
        }

        private void SaveButton_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (SaveButtonIcon.Source.Equals(_saveIconPressed))
            {
                SaveButtonIcon.Source = _saveIcon;
            }
        }
        #endregion
    }
}
