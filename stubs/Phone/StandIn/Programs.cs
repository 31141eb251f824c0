/*
 * Part of the phone stand-in: runs the programs it hands real work to (ffmpeg, ffprobe).
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PhoneStandIn
{
    internal static class Programs
    {
        /// <summary>What the program wrote to its standard output, or null when it failed.</summary>
        internal static byte[] Run(string program, IEnumerable<string> arguments)
        {
            var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            using (Process process = Process.Start(start))
            {
                process.StandardError.ReadToEndAsync();
                var output = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                return process.ExitCode != 0 || output.Length == 0 ? null : output.ToArray();
            }
        }
    }
}
