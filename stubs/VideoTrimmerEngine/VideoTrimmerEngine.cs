/*
 * Stand-in for the app's native trimming component. It reads an MP4's key frames and duration with
 * ffprobe and writes a trimmed copy (cut at a key frame, no re-encoding) with ffmpeg into the
 * phone's Saved Pictures folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace VideoTrimmer
{
    public class VideoTrimmerEngine
    {
        public enum ParsingStatus { ParsingDone, ParsingError, StreamNotReadable, InvalidMP4, IncompatibleMP4, CorruptMP4 }

        public enum TrimmingStatus { TrimmingDone, TrimmingNotPossible, TrimmingError, NotEnoughSpaceToWrite, NotEnoughBattery, InputStreamNotReadable, TrimmingCancelled, TrimmingNotSupported }

        public class SavingStatusChangedEventArgs : EventArgs
        {
            public SavingStatusChangedEventArgs(int value)
            {
                progressValue = value;
            }

            /// <summary>Share of the trim written so far, 0..100.</summary>
            public int progressValue { get; private set; }
        }

        /// <summary>Raised from the thread running TrimVideo while it writes.</summary>
        public event EventHandler<SavingStatusChangedEventArgs> ProgressPercentage;

        /// <summary>Below this charge (percent) no trim is started.</summary>
        private const int MinimumBatteryPercent = 10;

        /// <summary>Added to the input's name (before the extension) to name the trimmed copy.</summary>
        private const string TrimmedNameSuffix = "_trimmed";

        // ffmpeg's words when a stream's codec has no place in an MP4 file
        private const string _NOT_SUPPORTED_IN_MP4 = "codec not currently supported in container";

        // Key frames closer than this (seconds) to a looked-up time count as at that time
        private const double _TIME_TOLERANCE = 0.000001;

        // Seconds past the key frame given to ffmpeg's seek, so that rounding never takes it to the
        // key frame before
        private const double _SEEK_MARGIN = 0.001;

        // First bytes 4..7 of a file in the MP4/MOV family: the type of its first box
        private static readonly string[] _mp4FirstBoxes = { "ftyp", "moov", "mdat", "wide", "free", "skip" };

        private string _path;
        private double _duration;
        private readonly List<double> _keyFrames = new List<double>();

        private readonly object _sync = new object();
        private Process _trimProcess;
        private bool _cancelRequested;

        /// <summary>Reads the file's duration and the times of its video key frames.</summary>
        public ParsingStatus InitEngine(string path)
        {
            _path = null;
            _duration = 0.0;
            _keyFrames.Clear();

            byte[] head = new byte[8];
            int headLength;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    headLength = stream.Read(head, 0, head.Length);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return ParsingStatus.StreamNotReadable;
            }
            bool looksLikeMp4 = headLength == 8 && Array.IndexOf(_mp4FirstBoxes, Encoding.ASCII.GetString(head, 4, 4)) >= 0;

            string errors;
            int exitCode;
            string output = Run("ffprobe", new[] { "-v", "error", "-select_streams", "v:0",
                "-show_entries", "format=format_name,duration:stream=codec_type:packet=pts_time,flags",
                "-of", "compact=p=1", path }, out errors, out exitCode);
            if (exitCode != 0)
            {
                // ffprobe could not open it: a file that starts like an MP4 is a broken one.
                return looksLikeMp4 ? ParsingStatus.CorruptMP4 : ParsingStatus.InvalidMP4;
            }

            string formatName = null;
            string duration = null;
            bool hasVideo = false;
            foreach (string line in output.Split('\n'))
            {
                Dictionary<string, string> fields = Fields(line);
                if (line.StartsWith("format|"))
                {
                    fields.TryGetValue("format_name", out formatName);
                    fields.TryGetValue("duration", out duration);
                }
                else if (line.StartsWith("stream|"))
                {
                    hasVideo = hasVideo || (fields.ContainsKey("codec_type") && fields["codec_type"] == "video");
                }
                else if (line.StartsWith("packet|") && fields.ContainsKey("flags") && fields["flags"].Contains("K"))
                {
                    double time;
                    if (double.TryParse(fields["pts_time"], NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                    {
                        _keyFrames.Add(time);
                    }
                }
            }

            if (formatName == null || Array.IndexOf(formatName.Split(','), "mp4") < 0)
            {
                return ParsingStatus.InvalidMP4;
            }
            if (!hasVideo || _keyFrames.Count == 0)
            {
                _keyFrames.Clear();
                return ParsingStatus.IncompatibleMP4;
            }
            if (errors.Trim().Length > 0)
            {
                // It opened, but reading its packets through failed (e.g. the file was cut short).
                _keyFrames.Clear();
                return ParsingStatus.CorruptMP4;
            }
            if (duration == null || !double.TryParse(duration, NumberStyles.Float, CultureInfo.InvariantCulture, out _duration))
            {
                _keyFrames.Clear();
                return ParsingStatus.ParsingError;
            }

            _keyFrames.Sort();
            _path = path;
            return ParsingStatus.ParsingDone;
        }

        /// <summary>Length of the video in seconds.</summary>
        public double GetDuration()
        {
            return _duration;
        }

        public int KeyFrameCount()
        {
            return _keyFrames.Count;
        }

        /// <summary>Time of a key frame in milliseconds; index == KeyFrameCount() gives the end of the video.</summary>
        public double KeyFrameTimeStamp(int index)
        {
            return (index >= _keyFrames.Count ? _duration : _keyFrames[index]) * 1000.0;
        }

        /// <summary>Index of the last key frame at or before the time (seconds); 0 before the first.</summary>
        public int GetKeyFrameIndex(double seconds)
        {
            int index = 0;
            for (int i = 1; i < _keyFrames.Count; i++)
            {
                if (_keyFrames[i] <= seconds + _TIME_TOLERANCE)
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Writes start..end (seconds), from the key frame at or before start and without
        /// re-encoding, to a new file in Saved Pictures; blocks until it is written.
        /// </summary>
        public TrimmingStatus TrimVideo(double start, double end, ref string outputPath)
        {
            try
            {
                // Empty or reversed, also once start is taken back to its key frame
                end = Math.Min(end, _duration);
                double from = _path == null ? 0 : _keyFrames[GetKeyFrameIndex(start)];
                if (_path == null || !(end > start) || !(end > from))
                {
                    return TrimmingStatus.TrimmingNotPossible;
                }
                if (!File.Exists(_path))
                {
                    return TrimmingStatus.InputStreamNotReadable;
                }
                if (PhoneStandIn.Device.Battery < MinimumBatteryPercent)
                {
                    return TrimmingStatus.NotEnoughBattery;
                }

                string folder = PhoneStandIn.Device.Folder("Pictures", "Saved Pictures");
                long expectedSize = (long)(new FileInfo(_path).Length * (end - from) / _duration);
                if (new DriveInfo(folder).AvailableFreeSpace < expectedSize)
                {
                    return TrimmingStatus.NotEnoughSpaceToWrite;
                }

                string target = NewFileName(folder, Path.GetFileNameWithoutExtension(_path));
                string errors;
                int exitCode;
                bool cancelled = !RunTrim(new[] { "-v", "error", "-nostdin",
                    "-ss", (from + _SEEK_MARGIN).ToString("0.######", CultureInfo.InvariantCulture), "-i", _path,
                    "-t", (end - from).ToString("0.######", CultureInfo.InvariantCulture),
                    "-map", "0:v:0", "-map", "0:a?", "-c", "copy", "-f", "mp4", "-y",
                    "-progress", "pipe:1", "-nostats", target }, end - from, out errors, out exitCode);

                if (cancelled || exitCode != 0)
                {
                    // No partial file is left behind.
                    File.Delete(target);
                }
                if (cancelled)
                {
                    return TrimmingStatus.TrimmingCancelled;
                }
                if (exitCode != 0)
                {
                    if (errors.Contains(_NOT_SUPPORTED_IN_MP4))
                    {
                        return TrimmingStatus.TrimmingNotSupported;
                    }
                    return File.Exists(_path) ? TrimmingStatus.TrimmingError : TrimmingStatus.InputStreamNotReadable;
                }

                OnProgress(100);
                outputPath = target;
                return TrimmingStatus.TrimmingDone;
            }
            finally
            {
                lock (_sync)
                {
                    _cancelRequested = false;
                }
            }
        }

        /// <summary>
        /// Stops the running trim (its ffmpeg is killed); called when no trim runs yet, it stops
        /// the next one.
        /// </summary>
        public void CancelTrimming()
        {
            lock (_sync)
            {
                _cancelRequested = true;
                if (_trimProcess != null)
                {
                    try
                    {
                        _trimProcess.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // It had already ended.
                    }
                }
            }
        }

        // Runs ffmpeg for a trim of the given length, reporting progress; false when cancelled
        private bool RunTrim(string[] arguments, double length, out string errors, out int exitCode)
        {
            StringBuilder errorText = new StringBuilder();
            using (Process process = NewProcess("ffmpeg", arguments))
            {
                process.ErrorDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                    {
                        errorText.AppendLine(e.Data);
                    }
                };
                lock (_sync)
                {
                    if (_cancelRequested)
                    {
                        errors = "";
                        exitCode = -1;
                        return false;
                    }
                    process.Start();
                    _trimProcess = process;
                }
                process.BeginErrorReadLine();
                OnProgress(0);

                int percent = 0;
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    long microseconds;
                    if (line.StartsWith("out_time_us=") &&
                        long.TryParse(line.Substring("out_time_us=".Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out microseconds))
                    {
                        // 100 is left for the end, once the file is complete
                        int value = (int)Math.Max(0.0, Math.Min(99.0, microseconds / 10000.0 / length));
                        if (value > percent)
                        {
                            percent = value;
                            OnProgress(percent);
                        }
                    }
                }
                process.WaitForExit();

                lock (_sync)
                {
                    _trimProcess = null;
                    errors = errorText.ToString();
                    exitCode = process.ExitCode;
                    return !_cancelRequested;
                }
            }
        }

        private void OnProgress(int value)
        {
            EventHandler<SavingStatusChangedEventArgs> handler = ProgressPercentage;
            if (handler != null)
            {
                handler(this, new SavingStatusChangedEventArgs(value));
            }
        }

        // name_trimmed.mp4, or name_trimmed_2.mp4, _3, ... when taken; the file is created empty
        // to hold the name, so only this engine's own file is ever overwritten or deleted
        private static string NewFileName(string folder, string name)
        {
            string path = Path.Combine(folder, name + TrimmedNameSuffix + ".mp4");
            for (int number = 2; File.Exists(path); number++)
            {
                path = Path.Combine(folder, name + TrimmedNameSuffix + "_" + number.ToString(CultureInfo.InvariantCulture) + ".mp4");
            }
            new FileStream(path, FileMode.CreateNew).Dispose();
            return path;
        }

        private static Process NewProcess(string program, string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            return new Process { StartInfo = start };
        }

        // Runs a program to its end and gives its standard output
        private static string Run(string program, string[] arguments, out string errors, out int exitCode)
        {
            using (Process process = NewProcess(program, arguments))
            {
                process.Start();
                System.Threading.Tasks.Task<string> errorText = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                errors = errorText.Result;
                exitCode = process.ExitCode;
                return output;
            }
        }

        // "section|key=value|key=value" into its keys and values
        private static Dictionary<string, string> Fields(string line)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string part in line.Trim().Split('|'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0)
                {
                    fields[part.Substring(0, equals)] = part.Substring(equals + 1);
                }
            }
            return fields;
        }
    }
}
