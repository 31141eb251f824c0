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
        private static readonly object _lock = new object();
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
                lock (_lock)
                {
                    if (!_state.HasValue)
                    {
                        _state = FromMusic(Device.Music);
                    }
                    return _state.Value;
                }
            }
        }

        public static void Resume()
        {
            lock (_lock)
            {
                _state = MediaState.Playing;
            }
            Device.Report("music resumed");
        }

        /// <summary>Forgets the state so that it is read again from PHONE_MUSIC (a new launch).</summary>
        internal static void Reset()
        {
            lock (_lock)
            {
                _state = null;
            }
        }

        private static MediaState FromMusic(string music)
        {
            switch ((music ?? "none").Trim().ToLowerInvariant())
            {
                case "playing":
                    return MediaState.Playing;
                case "paused":
                    return MediaState.Paused;
                default:
                    return MediaState.Stopped;
            }
        }
    }

    public sealed class MediaLibrary
    {
        public MediaLibrary()
        {
        }
    }
}
