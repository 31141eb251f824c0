/*
 * Stand-in for the phone itself: the settings that point the platform stand-in at this machine
 * (read from the environment) and the channel through which it tells the host what the phone
 * would show outside the app (message boxes, launched tasks, player actions, navigations).
 */
using System;
using System.IO;

namespace PhoneStandIn
{
    public static class Device
    {
        /// <summary>PHONE_ROOT: the phone's storage; default ./phone.</summary>
        public static string Root
        {
            get { return Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_ROOT") ?? "phone"); }
        }

        /// <summary>PHONE_FIRMWARE: the OS version the device reports.</summary>
        public static string Firmware
        {
            get { return Environment.GetEnvironmentVariable("PHONE_FIRMWARE") ?? "8.0.10521.155"; }
        }

        /// <summary>PHONE_BATTERY: remaining charge in percent.</summary>
        public static int Battery
        {
            get { return int.Parse(Environment.GetEnvironmentVariable("PHONE_BATTERY") ?? "100"); }
        }

        /// <summary>PHONE_MUSIC: playing, paused or none (the user's own music at launch).</summary>
        public static string Music
        {
            get { return Environment.GetEnvironmentVariable("PHONE_MUSIC") ?? "none"; }
        }

        /// <summary>PHONE_RESOLUTION: WVGA (default), WXGA or 720p.</summary>
        public static string Resolution
        {
            get { return Environment.GetEnvironmentVariable("PHONE_RESOLUTION") ?? "WVGA"; }
        }

        /// <summary>A folder under Root, created when missing.</summary>
        public static string Folder(params string[] parts)
        {
            string path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Raised for everything the phone shows outside the app; the host prints it.</summary>
        public static event Action<string> Reported;

        public static void Report(string line)
        {
            Action<string> handler = Reported;
            if (handler != null)
            {
                handler(line);
            }
        }
    }
}
