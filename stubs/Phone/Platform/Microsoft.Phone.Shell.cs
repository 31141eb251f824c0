/*
 * Stand-in for Microsoft.Phone.Shell (Windows Phone shell): the primary tile (its title kept in
 * PHONE_ROOT/tiles/primary.txt), the application lifetime events that the host raises, and the
 * application bar with its icon buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class FlipTileData : ShellTileData
    {
    }

    public sealed class ShellTile
    {
        private ShellTile()
        {
        }

        /// <summary>The app's tiles: the primary tile only.</summary>
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return new[] { new ShellTile() }; }
        }

        public void Update(ShellTileData data)
        {
            if (data.Title != null)
            {
                File.WriteAllText(Path.Combine(Device.Folder("tiles"), "primary.txt"), data.Title);
                Device.Report("tile title " + data.Title);
            }
        }
    }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            UserIdleDetectionMode = IdleDetectionMode.Enabled;
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// In this stub the mode is only stored, while on the phone Disabled keeps the screen from
        /// locking while the user is idle.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            EventHandler<LaunchingEventArgs> handler = Launching;
            if (handler != null)
            {
                handler(this, new LaunchingEventArgs());
            }
        }

        /// <summary>Back to the app from the background; the instance was kept.</summary>
        internal void RaiseActivated()
        {
            EventHandler<ActivatedEventArgs> handler = Activated;
            if (handler != null)
            {
                handler(this, new ActivatedEventArgs(true));
            }
        }

        internal void RaiseDeactivated()
        {
            EventHandler<DeactivatedEventArgs> handler = Deactivated;
            if (handler != null)
            {
                handler(this, new DeactivatedEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            EventHandler<ClosingEventArgs> handler = Closing;
            if (handler != null)
            {
                handler(this, new ClosingEventArgs());
            }
        }
    }

    public interface IApplicationBar
    {
        IList Buttons { get; }

        bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList _buttons = new ArrayList();

        public IList Buttons
        {
            get { return _buttons; }
        }

        public bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }

        public Uri IconUri { get; set; }

        public event EventHandler Click;

        /// <summary>The user taps the button.</summary>
        internal void PerformClick()
        {
            EventHandler handler = Click;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
