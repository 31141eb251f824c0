using System;
using System.Diagnostics;
using System.IO;

namespace VideoTrimmer.Tests
{
    /// <summary>Sample videos made with ffmpeg at run time, and a temporary phone storage.</summary>
    public static class Samples
    {
        /// <summary>A new empty PHONE_ROOT folder.</summary>
        public static string NewPhoneRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>
        /// An MP4 (H.264, testsrc) of the given length with a key frame each second, written to path;
        /// portrait makes it 240x320 instead of 320x240. The file's last-write time is set when given.
        /// </summary>
        public static string Video(string path, int seconds = 10, bool portrait = false, DateTime? written = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string size = portrait ? "240x320" : "320x240";
            Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=" + size + ":rate=25:duration=" + seconds +
                " -c:v libx264 -pix_fmt yuv420p -g 25 -keyint_min 25 -sc_threshold 0 \"" + path + "\"");
            if (written.HasValue)
            {
                File.SetLastWriteTime(path, written.Value);
            }
            return path;
        }

        public static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " failed: " + error);
                }
                return output;
            }
        }

        /// <summary>The length of a media file in seconds, read with ffprobe.</summary>
        public static double Duration(string path)
        {
            return double.Parse(Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + path + "\"").Trim(),
                System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
