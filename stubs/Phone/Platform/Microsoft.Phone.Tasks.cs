/*
 * Stand-in for Microsoft.Phone.Tasks (Windows Phone launchers): the share and media player tasks
 * are reported to the host.
 */
using System;
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    public sealed class ShareMediaTask
    {
        public string FilePath { get; set; }

        public void Show()
        {
            Device.Report("share " + FilePath);
        }
    }

    public sealed class MediaPlayerLauncher
    {
        public Uri Media { get; set; }

        public void Show()
        {
            Device.Report("play " + Media.OriginalString);
        }
    }
}
