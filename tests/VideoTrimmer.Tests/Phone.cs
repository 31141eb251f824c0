using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace VideoTrimmer.Tests
{
    /// <summary>A phone with its own storage; runs the host program on it with typed commands.</summary>
    public sealed class Phone
    {
        public readonly string Root = Samples.NewPhoneRoot();
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

        public string CameraRoll(string name)
        {
            Directory.CreateDirectory(Path.Combine(Root, "Pictures", "Camera Roll"));
            return Path.Combine(Root, "Pictures", "Camera Roll", name);
        }

        public string SavedPictures(string name = "")
        {
            return Path.Combine(Root, "Pictures", "Saved Pictures", name);
        }

        /// <summary>Starts the app (with the launch query), types the commands, returns what the host printed.</summary>
        public string Launch(string query, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"));
            if (query != null)
            {
                start.ArgumentList.Add(query);
            }
            start.Environment["PHONE_ROOT"] = Root;
            foreach (var setting in Settings)
            {
                start.Environment[setting.Key] = setting.Value;
            }
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the host did not end");
                Assert.False(output.Contains("unhandled exception"), output);
                Assert.True(process.ExitCode == 0, output + error.Result);
                return output;
            }
        }

        public string Run(params string[] commands)
        {
            return Launch(null, commands);
        }

        /// <summary>A 10 s video in the Camera Roll; the start page shows it first when it is the newest.</summary>
        public string Clip(string name = "clip.mp4", DateTime? written = null)
        {
            return Samples.Video(CameraRoll(name), 10, false, written);
        }

        /// <summary>Opens the newest video in the editor from the start page after a second of its preview, then the commands.</summary>
        public static string[] InEditor(params string[] commands)
        {
            return new[] { "wait 1000", "tap VideoOverlay", "wait 1000" }.Concat(commands).ToArray();
        }

        /// <summary>What the host printed after the last "show" command.</summary>
        public static string LastShow(string output)
        {
            return output.Substring(output.LastIndexOf("> show", StringComparison.Ordinal));
        }
    }
}
