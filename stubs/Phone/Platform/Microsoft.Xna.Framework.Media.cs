/*
 * Stand-in for Microsoft.Xna.Framework.Media (XNA media on the phone): the player that the
 * user's own music (PHONE_MUSIC at launch) holds, and the media library.
 */
using PhoneStandIn;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused
    }

    public static class MediaPlayer
    {
        private static MediaState? _state;

        /// <summary>False while the user's own music (playing or paused) holds the player.</summary>
        public static bool GameHasControl
        {
            get { return State == MediaState.Stopped; }
        }

        public static MediaState State
        {
            get
            {
                if (!_state.HasValue)
                {
                    _state = Device.Music == "playing" ? MediaState.Playing : Device.Music == "paused" ? MediaState.Paused : MediaState.Stopped;
                }
                return _state.Value;
            }
        }

        public static void Resume()
        {
            _state = MediaState.Playing;
            Device.Report("music resumed");
        }

        /// <summary>A MediaElement that plays with sound pauses the user's own music, as on the phone.</summary>
        internal static void PauseForVideo()
        {
            if (State == MediaState.Playing)
            {
                _state = MediaState.Paused;
                Device.Report("music paused");
            }
        }
    }

    public sealed class MediaLibrary
    {
    }
}
