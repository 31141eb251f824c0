/*
 * Calls VideoTrimmerEngine directly in the test process instead of through the host. Every engine
 * in this class therefore works against a fresh phone storage set by the PHONE_ROOT environment
 * variable. The constructor points PHONE_ROOT at the new folder and clears PHONE_BATTERY. Dispose
 * puts back the earlier values and deletes the folder. The "Phone" collection makes xUnit run its
 * tests one at a time, which matters because environment variables are shared by the whole
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace VideoTrimmer.Tests
{
    /// <summary>The trimming engine's rules, on videos made by ffmpeg in a fresh phone storage.</summary>
    [Collection("Phone")]
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Both old values are read in field initializers, before the constructor body overwrites
        /// them, so that Dispose can restore them.
        /// </summary>
        private readonly string _oldRoot = Environment.GetEnvironmentVariable("PHONE_ROOT");
        private readonly string _oldBattery = Environment.GetEnvironmentVariable("PHONE_BATTERY");
        private readonly string _root = Samples.NewPhoneRoot();
        private readonly string _savedPictures;

        public EngineTests()
        {
            Environment.SetEnvironmentVariable("PHONE_ROOT", _root);
            // Each test starts with no battery setting. Only the low-battery test sets one.
            Environment.SetEnvironmentVariable("PHONE_BATTERY", null);
            _savedPictures = Path.Combine(_root, "Pictures", "Saved Pictures");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PHONE_ROOT", _oldRoot);
            Environment.SetEnvironmentVariable("PHONE_BATTERY", _oldBattery);
            Directory.Delete(_root, true);
        }

        private string CameraRoll(string name)
        {
            return Path.Combine(_root, "Pictures", "Camera Roll", name);
        }

        private VideoTrimmerEngine Engine()
        {
            var engine = new VideoTrimmerEngine();
            // Every test that uses this helper starts from a parsed 10 s clip with one key frame
            // each second.
            Assert.Equal(VideoTrimmerEngine.ParsingStatus.ParsingDone, engine.InitEngine(Samples.Video(CameraRoll("clip.mp4"))));
            return engine;
        }

        [Fact]
        public void InitEngineTellsWhatTheFileIs()
        {
            string video = Samples.Video(CameraRoll("clip.mp4"));
            string text = CameraRoll("text.mp4");
            // Plain text given an .mp4 name, to test the InvalidMP4 case.
            File.WriteAllText(text, "not a video at all");
            string audio = CameraRoll("audio.mp4");
            // An audio-only MP4, which the engine reports as IncompatibleMP4.
            Samples.Run("ffmpeg", "-v error -f lavfi -i sine=duration=2 -c:a aac \"" + audio + "\"");
            string cut = CameraRoll("cut.mp4");
            File.Copy(video, cut);
            using (var stream = new FileStream(cut, FileMode.Open))
            {
                // Cutting the copy to half its length gives the CorruptMP4 case.
                stream.SetLength(stream.Length / 2);
            }

            // One engine gets all five files in turn, so InitEngine can be called again on the
            // same instance.
            var engine = new VideoTrimmerEngine();
            Assert.Equal(VideoTrimmerEngine.ParsingStatus.ParsingDone, engine.InitEngine(video));
            Assert.Equal(VideoTrimmerEngine.ParsingStatus.StreamNotReadable, engine.InitEngine(CameraRoll("missing.mp4")));
            Assert.Equal(VideoTrimmerEngine.ParsingStatus.InvalidMP4, engine.InitEngine(text));
            Assert.Equal(VideoTrimmerEngine.ParsingStatus.IncompatibleMP4, engine.InitEngine(audio));
            Assert.Equal(VideoTrimmerEngine.ParsingStatus.CorruptMP4, engine.InitEngine(cut));
        }

        [Fact]
        public void KeyFramesAreLookedUpAtOrBeforeATime()
        {
            var engine = Engine();

            // Ten key frames: the sample is 10 s long with a key frame every 25 frames at 25 fps.
            Assert.Equal(10, engine.KeyFrameCount());
            Assert.Equal(10.0, engine.GetDuration(), 1);
            Assert.Equal(0.0, engine.KeyFrameTimeStamp(0), 1);
            // Timestamps are in milliseconds, so key frame 3 is at 3000.
            Assert.Equal(3000.0, engine.KeyFrameTimeStamp(3), 1);
            // The lookup gives the key frame at or before the time and clamps: -1 gives 0, 3.5
            // gives 3, and 20 gives the last index, 9.
            Assert.Equal(0, engine.GetKeyFrameIndex(-1.0));
            Assert.Equal(3, engine.GetKeyFrameIndex(3.0));
            Assert.Equal(3, engine.GetKeyFrameIndex(3.5));
            Assert.Equal(9, engine.GetKeyFrameIndex(20.0));
            // Index KeyFrameCount, one past the last key frame, gives the full duration in
            // milliseconds, 10000 here.
            Assert.Equal(engine.GetDuration() * 1000.0, engine.KeyFrameTimeStamp(engine.KeyFrameCount()));
        }

        [Fact]
        public void TrimWritesANewFileToSavedPicturesWithProgress()
        {
            var engine = Engine();
            var progress = new List<int>();
            engine.ProgressPercentage += (s, e) => progress.Add(e.progressValue);

            string first = null;
            Assert.Equal(VideoTrimmerEngine.TrimmingStatus.TrimmingDone, engine.TrimVideo(2.0, 6.0, ref first));
            string second = null;
            // Trimming the same range twice must not overwrite the first output file.
            Assert.Equal(VideoTrimmerEngine.TrimmingStatus.TrimmingDone, engine.TrimVideo(2.0, 6.0, ref second));

            Assert.Equal(_savedPictures, Path.GetDirectoryName(first));
            Assert.NotEqual(first, second);
            Assert.True(File.Exists(first) && File.Exists(second));
            // A range of 2 to 6 asks for 4 s. The check allows one second either way.
            Assert.InRange(Samples.Duration(first), 3.0, 5.0);
            Assert.Equal(0, progress[0]);
            Assert.Equal(100, progress[progress.Count - 1]);
            // Progress is reported as whole percentages, starting at 0 and ending at 100.
            Assert.All(progress, value => Assert.InRange(value, 0, 100));
        }

        [Fact]
        public void TrimIsRefusedForAnEmptyRangeOrLowBattery()
        {
            var engine = Engine();
            string output = null;

            // An end time before the start time is refused.
            Assert.Equal(VideoTrimmerEngine.TrimmingStatus.TrimmingNotPossible, engine.TrimVideo(6.0, 2.0, ref output));
            Environment.SetEnvironmentVariable("PHONE_BATTERY", "5");
            // With PHONE_BATTERY at 5, the trim is refused before it starts. After both refusals,
            // output is still null.
            Assert.Equal(VideoTrimmerEngine.TrimmingStatus.NotEnoughBattery, engine.TrimVideo(2.0, 6.0, ref output));
            Assert.Null(output);
        }

        [Fact]
        public void CancelledTrimLeavesNoFile()
        {
            var engine = Engine();
            // Cancels on the first progress event. It calls CancelTrimming from another thread and
            // blocks until that call returns.
            engine.ProgressPercentage += (s, e) => Task.Run(engine.CancelTrimming).Wait();

            string output = null;
            Assert.Equal(VideoTrimmerEngine.TrimmingStatus.TrimmingCancelled, engine.TrimVideo(0.0, 10.0, ref output));
            Assert.Null(output);
            // A cancelled trim sets no output path and leaves Saved Pictures empty.
            Assert.Empty(Directory.GetFiles(_savedPictures));
        }
    }
}
