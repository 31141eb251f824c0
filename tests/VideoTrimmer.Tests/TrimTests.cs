/*
 * Opens a 10 s clip in the editor through Phone.InEditor, then taps or drags the controls and
 * saves. Tests check the times and playback state printed after each show, the files written to
 * Saved Pictures, and the navigations. Splitting the output at "> show" gives one chunk for each
 * show command. The failure tests use a low PHONE_BATTERY setting or a text file named .mp4.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VideoTrimmer.Tests
{
    /// <summary>The editor (MainPage) on a 10 s video with a key frame each second, opened from the start page.</summary>
    public class TrimTests
    {
        [Fact]
        public void OpeningAVideoShowsItsTimesAndPlaysIt()
        {
            var phone = new Phone();
            string clip = phone.Clip();

            string show = Phone.LastShow(phone.Run(Phone.InEditor("show", "quit")));

            Assert.Contains("page /MainPage.xaml?filePath=" + System.Uri.EscapeDataString(clip), show);
            Assert.Contains("Video: Playing " + clip, show);
            Assert.Contains("EndTime: \"00:10\"", show);
            // After a second in the editor, the loading indicator is gone.
            Assert.DoesNotContain("LoadingVideo", show);
        }

        [Fact]
        public void TheHandlesMoveByKeyFramesAndByDragging()
        {
            var phone = new Phone();
            phone.Clip();

            // Starting from 0, three forward taps and one rewind leave the start at 00:02. That is
            // one key frame per tap on this clip, which has a key frame each second.
            string output = phone.Run(Phone.InEditor("tap PlayButton", "tap ForwardButton", "tap ForwardButton", "tap ForwardButton", "tap RewindButton", "show",
                "drag EndPointTouchArea 428", "wait 500", "show", "drag StartPointTouchArea 110", "wait 500", "show", "quit"));

            string[] shows = output.Split("> show");
            Assert.Contains("StartTime: \"00:02\"", shows[1]);
            Assert.Contains("EndTime: \"00:05\"", shows[2]);
            Assert.Contains("StartTime: \"00:01\"", shows[3]);
            // Dragging the start handle leaves the end at 00:05.
            Assert.Contains("EndTime: \"00:05\"", shows[3]);
        }

        [Fact]
        public void PlaybackStopsAtTheEndHandle()
        {
            var phone = new Phone();
            phone.Clip();

            // The end handle is dragged before playback starts again.
            string output = phone.Run(Phone.InEditor("tap PlayButton", "drag EndPointTouchArea 219", "wait 500", "tap PlayButton", "wait 500", "show", "wait 2500", "show", "quit"));

            string[] shows = output.Split("> show");
            Assert.Contains("Video: Playing", shows[1]);
            // While playing, the button shows the stop icon.
            Assert.Contains("PlayPauseIcon: Icons/stop.png", shows[1]);
            Assert.Contains("Video: Paused", shows[2]);
            // Once playback reaches the end handle, the video pauses back at 0.0 s and the icon
            // returns to play.
            Assert.Contains("at 0.0 s", shows[2]);
            Assert.Contains("PlayPauseIcon: Icons/play.png", shows[2]);
        }

        [Fact]
        public void SavingWritesTheRangeAndOpensThePreview()
        {
            var phone = new Phone();
            phone.Clip();

            // Two forward taps put the start at 2 s. Save is followed by a three-second wait for
            // the trim and the preview.
            string output = phone.Run(Phone.InEditor("tap PlayButton", "tap ForwardButton", "tap ForwardButton", "drag EndPointTouchArea 498", "wait 500",
                "tap SaveButton", "wait 3000", "show", "back", "wait 500", "quit"));

            string trimmed = Directory.GetFiles(phone.SavedPictures()).Single();
            Assert.InRange(Samples.Duration(trimmed), 3.0, 5.0);
            Assert.Contains("navigated New /TrimmedVideoPreview.xaml?filePath=" + System.Uri.EscapeDataString(trimmed), output);
            // The preview reports the trimmed length as 00:04.
            Assert.Contains("VideoDuration: \"00:04\"", Phone.LastShow(output));
            // Back from the preview returns to the start page, not to the editor.
            Assert.EndsWith("navigated Back /SelectRecentVideo.xaml\n> wait 500\n> quit\napp closed\n", output);
        }

        [Fact]
        public void BackWhileSavingCancelsIt()
        {
            var phone = new Phone();
            phone.Clip();

            // Back is pressed right after save, before the trim finishes.
            string output = phone.Run(Phone.InEditor("tap SaveButton", "back", "wait 2000", "show", "quit"));

            Assert.Empty(Directory.GetFiles(phone.SavedPictures()));
            Assert.DoesNotContain("TrimmedVideoPreview", output);
            string show = Phone.LastShow(output);
            Assert.Contains("page /MainPage.xaml", show);
            Assert.Contains("SaveButton", show);
            // Cancelling brings back the save button and hides the progress panel.
            Assert.DoesNotContain("TrimmingProgressStackPanel", show);
        }

        [Fact]
        public void AFailedTrimShowsItsMessageAndReturnsToTheControls()
        {
            var phone = new Phone();
            phone.Clip();
            // Battery 5 makes the engine refuse the trim as NotEnoughBattery.
            phone.Settings["PHONE_BATTERY"] = "5";

            string output = phone.Run(Phone.InEditor("tap SaveButton", "wait 2000", "show", "quit"));

            Assert.Contains("message box: Battery low", output);
            Assert.Contains("SaveButton", Phone.LastShow(output));
            // The refusal is logged with its status.
            Assert.Contains("TrimmingError\tMainPage\tTrimmingStatus=NotEnoughBattery", File.ReadAllText(Path.Combine(phone.Root, "analytics.log")));
        }

        [Fact]
        public void AFileThatIsNotAnMp4OpensTheParsingFailureMessageAndGoesBack()
        {
            var phone = new Phone();
            // A text file with an .mp4 name becomes the newest video, so InEditor opens it.
            File.WriteAllText(phone.CameraRoll("notes.mp4"), "not a video");

            string output = phone.Run(Phone.InEditor("wait 1500", "show", "quit"));

            Assert.Contains("navigated New /ParsingFailureMessageBox.xaml", output);
            Assert.Contains("message box: Can't open video: This video format isn't supported.", output);
            // After the message, the app goes back to the start page.
            Assert.Contains("navigated Back /SelectRecentVideo.xaml", output);
            Assert.Contains("page /SelectRecentVideo.xaml", Phone.LastShow(output));
        }
    }
}
