/*
 * Stand-in for Windows.System (WinRT): launching a URI is reported to the host.
 */
using System;
using System.Threading.Tasks;
using PhoneStandIn;

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            Device.Report("launch " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }
}
