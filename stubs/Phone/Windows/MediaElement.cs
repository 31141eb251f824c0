/*
 * Stand-in for Silverlight's MediaElement (System.Windows.Controls): nothing is decoded or shown.
 * Opening reads the video's facts with ffprobe; while playing, Position follows the UI queue's
 * clock, and MarkerReached / MediaEnded are raised when it passes a marker / the end. Playing
 * with sound pauses the user's own music. As on the phone, media set on an element that is not in
 * the page the frame shows is not opened.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped, Individualizing, AcquiringLicense }

    public sealed class MediaElement : FrameworkElement
    {
        private const double TickMilliseconds = 50;

        private readonly TimelineMarkerCollection _markers = new TimelineMarkerCollection();
        private int _generation;
        private double _basePosition;
        private double _playStart;
        private double _lastCheck;

        public Uri Source
        {
            get { return Get<Uri>(); }
            set
            {
                Set(value);
                Open();
            }
        }

        public bool AutoPlay { get { return Get(true); } set { Set(value); } }
        public bool IsMuted { get { return Get<bool>(); } set { Set(value); } }
        public Stretch Stretch { get { return Get(Stretch.Uniform); } set { Set(value); } }
        public MediaElementState CurrentState { get { return Get(MediaElementState.Closed); } private set { Set(value); } }
        public Duration NaturalDuration { get { return Get(Duration.Automatic); } private set { Set(value); } }
        public int NaturalVideoHeight { get { return Get<int>(); } private set { Set(value); } }

        public TimelineMarkerCollection Markers
        {
            get { return _markers; }
        }

        public TimeSpan Position
        {
            get
            {
                double position = _basePosition;
                if (CurrentState == MediaElementState.Playing)
                {
                    position += (UiQueue.Now - _playStart) / 1000.0;
                }
                return TimeSpan.FromSeconds(Math.Min(position, Length));
            }
            set
            {
                _basePosition = _lastCheck = Math.Max(0, Math.Min(value.TotalSeconds, Length));
                _playStart = UiQueue.Now;
            }
        }

        public event RoutedEventHandler MediaOpened { add { AddHandler("MediaOpened", value); } remove { RemoveHandler("MediaOpened", value); } }
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed { add { AddHandler("MediaFailed", value); } remove { RemoveHandler("MediaFailed", value); } }
        public event RoutedEventHandler MediaEnded { add { AddHandler("MediaEnded", value); } remove { RemoveHandler("MediaEnded", value); } }
        public event TimelineMarkerRoutedEventHandler MarkerReached { add { AddHandler("MarkerReached", value); } remove { RemoveHandler("MarkerReached", value); } }
        public event RoutedEventHandler CurrentStateChanged { add { AddHandler("CurrentStateChanged", value); } remove { RemoveHandler("CurrentStateChanged", value); } }

        private double Length
        {
            get { return NaturalDuration.HasTimeSpan ? NaturalDuration.TimeSpan.TotalSeconds : 0; }
        }

        private bool InShownPage
        {
            get
            {
                UIElement element = this;
                while (element != null && element != Microsoft.Phone.Controls.PhoneApplicationFrame.Current)
                {
                    element = element.VisualParent;
                }
                return element != null;
            }
        }

        public void Play()
        {
            if (CurrentState == MediaElementState.Playing || CurrentState == MediaElementState.Closed)
            {
                return;
            }
            if (!IsMuted)
            {
                Microsoft.Xna.Framework.Media.MediaPlayer.PauseForVideo();
            }
            _playStart = UiQueue.Now;
            _lastCheck = _basePosition;
            ChangeState(MediaElementState.Playing);
            int generation = _generation;
            UiQueue.Post(() => Tick(generation), TickMilliseconds);
        }

        public void Pause()
        {
            if (CurrentState == MediaElementState.Playing)
            {
                _basePosition = Position.TotalSeconds;
            }
            if (CurrentState != MediaElementState.Closed && CurrentState != MediaElementState.Paused)
            {
                ChangeState(MediaElementState.Paused);
            }
        }

        public override string ToString()
        {
            return Source == null ? "no media" : CurrentState + " " + Source.OriginalString + " at " + Position.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " s";
        }

        private void Open()
        {
            int generation = ++_generation;
            _basePosition = _lastCheck = 0;
            NaturalDuration = Duration.Automatic;
            if (Source == null)
            {
                ChangeState(MediaElementState.Closed);
                return;
            }
            ChangeState(MediaElementState.Opening);
            Uri source = Source;
            UiQueue.Post(() =>
            {
                if (generation != _generation || !InShownPage)
                {
                    return;
                }
                string[] facts = Probe(Application.ContentPath(source));
                if (facts == null)
                {
                    ChangeState(MediaElementState.Closed);
                    Raise("MediaFailed", new ExceptionRoutedEventArgs { OriginalSource = this, ErrorException = new InvalidOperationException("AG_E_NETWORK_ERROR") });
                    return;
                }
                NaturalVideoHeight = int.Parse(facts[1], CultureInfo.InvariantCulture);
                NaturalDuration = new Duration(TimeSpan.FromSeconds(Invariant.Number(facts[2])));
                ChangeState(MediaElementState.Stopped);
                Raise("MediaOpened", new RoutedEventArgs { OriginalSource = this });
                if (AutoPlay && generation == _generation && CurrentState == MediaElementState.Stopped)
                {
                    Play();
                }
            }, 0);
        }

        private void Tick(int generation)
        {
            if (generation != _generation || CurrentState != MediaElementState.Playing)
            {
                return;
            }
            double position = Position.TotalSeconds;
            foreach (TimelineMarker marker in _markers.OrderBy(m => m.Time).ToList())
            {
                double time = marker.Time.TotalSeconds;
                if (time > _lastCheck && time <= position && CurrentState == MediaElementState.Playing)
                {
                    Raise("MarkerReached", new TimelineMarkerRoutedEventArgs { OriginalSource = this, Marker = marker });
                }
            }
            _lastCheck = position;
            if (CurrentState == MediaElementState.Playing && position >= Length)
            {
                _basePosition = Length;
                ChangeState(MediaElementState.Paused);
                Raise("MediaEnded", new RoutedEventArgs { OriginalSource = this });
            }
            if (generation == _generation && CurrentState == MediaElementState.Playing)
            {
                UiQueue.Post(() => Tick(generation), TickMilliseconds);
            }
        }

        /// <summary>The state changes now; CurrentStateChanged follows on the UI queue, as on the phone.</summary>
        private void ChangeState(MediaElementState state)
        {
            CurrentState = state;
            UiQueue.Post(() => Raise("CurrentStateChanged", new RoutedEventArgs { OriginalSource = this }), 0);
        }

        /// <summary>Width, height and duration of the first video stream, or null when ffprobe can't read one.</summary>
        private static string[] Probe(string path)
        {
            byte[] output = PhoneStandIn.Programs.Run("ffprobe", new[] { "-v", "error", "-select_streams", "v:0", "-show_entries", "stream=width,height:format=duration", "-of", "default=nw=1:nk=1", path });
            string[] lines = output == null ? new string[0] : System.Text.Encoding.UTF8.GetString(output).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // All three facts must be present, so a file without a video stream fails to open
            // here, unlike Silverlight's MediaElement, which also plays audio-only media.
            return lines.Length == 3 ? lines : null;
        }
    }
}
