/*
 * Runs the host program under phone conditions set through Phone.Settings and typed commands: old
 * firmware, first launch, music playing, suspend and resume, and rotation. Each test checks the
 * host's printed lines, or a file the app writes under the phone root. Several tests open the
 * editor through Phone.InEditor before sending their own commands.
 */
using System.IO;
using Xunit;

namespace VideoTrimmer.Tests
{
    /// <summary>The app's life as the phone drives it: firmware, tile, music, suspend and resume, orientation.</summary>
    public class LifecycleTests
    {
        [Fact]
        public void AnOldFirmwareGetsTheUpdateMessageAndTheAppEnds()
        {
            var phone = new Phone();
            phone.Settings["PHONE_FIRMWARE"] = "8.0.10211.204";

            string output = phone.Run("show", "quit");

            // With the firmware value set, the app shows its message, navigates to no page, and
            // ends before quit.
            Assert.Contains("message box: VIDEO TRIMMER: This app needs a newer phone software version.", output);
            Assert.DoesNotContain("navigated", output);
            Assert.EndsWith("app terminated\n", output);
        }

        [Fact]
        public void TheFirstLaunchRetitlesTheTileOnce()
        {
            var phone = new Phone();
            string tile = Path.Combine(phone.Root, "tiles", "primary.txt");

            // Only the first run sets the tile title. The second run leaves the renamed tile file
            // as it is.
            Assert.Contains("tile title Video Trimmer", phone.Run("quit"));
            File.WriteAllText(tile, "Renamed");
            Assert.DoesNotContain("tile title", phone.Run("quit"));
            Assert.Equal("Renamed", File.ReadAllText(tile));
        }

        [Fact]
        public void TheUsersMusicThatTheEditorPausedResumesWhenTheAppCloses()
        {
            var phone = new Phone();
            phone.Clip();
            phone.Settings["PHONE_MUSIC"] = "playing";
            // Staying on the start page while music plays neither pauses nor resumes it.
            Assert.DoesNotContain("music", phone.Run("wait 1000", "quit"));

            string output = phone.Run(Phone.InEditor("quit"));

            // Checks only the output after the editor's navigation, since the music is paused
            // there.
            string editor = output.Substring(output.IndexOf("/MainPage.xaml?filePath=" + System.Uri.EscapeDataString(phone.CameraRoll("clip.mp4")), System.StringComparison.Ordinal));
            Assert.Contains("music paused\n", editor);
            Assert.EndsWith("> quit\nmusic resumed\napp closed\n", output);
        }

        [Fact]
        public void TheEditorComesBackPausedWithItsRange()
        {
            var phone = new Phone();
            string clip = phone.Clip();

            // Forward twice moves the start to 2 s before suspending. The drag sets the end, which
            // is then shown as 00:05.
            string output = phone.Run(Phone.InEditor("tap PlayButton", "tap ForwardButton", "tap ForwardButton",
                "drag EndPointTouchArea 428", "wait 500", "suspend", "wait 3000", "resume", "wait 1000", "show", "quit"));

            string show = Phone.LastShow(output);
            // After resume, the editor is paused at the start handle's time, not where playback
            // had reached.
            Assert.Contains("Video: Paused " + clip + " at 2.0 s", show);
            Assert.Contains("StartTime: \"00:02\"", show);
            Assert.Contains("EndTime: \"00:05\"", show);
        }

        [Fact]
        public void ATileLaunchWhileSuspendedResetsToTheStartPage()
        {
            var phone = new Phone();
            phone.Clip();

            string output = phone.Run(Phone.InEditor("suspend", "resume tile", "wait 500", "show", "back"));

            Assert.Contains("page /SelectRecentVideo.xaml", Phone.LastShow(output));
            // Back from the start page closes the app, so the editor is no longer on the back
            // stack.
            Assert.EndsWith("> back\napp closed\n", output);
        }

        [Fact]
        public void APortraitVideoTurnsTheEditorAndTheDeviceTurnsItBack()
        {
            var phone = new Phone();
            Samples.Video(phone.CameraRoll("portrait.mp4"), 2, true);

            // A portrait clip opens the editor turned. Each device rotation is followed by a show.
            string output = phone.Run(Phone.InEditor("show", "rotate LandscapeRight", "show", "rotate LandscapeLeft", "show", "quit"));

            string[] shows = output.Split("> show");
            Assert.Contains("LayoutRoot: turned -90", shows[1]);
            Assert.Matches("Video: Playing .* turned 90", shows[1]);
            Assert.Contains("imageSetting: /Assets/ApplicationBar/menu.png turned 90", shows[1]);
            // After LandscapeRight, the layout turns 90. After LandscapeLeft, it turns back to
            // -90.
            Assert.Contains("(LandscapeRight)\nLayoutRoot: turned 90", shows[2]);
            Assert.Contains("(LandscapeLeft)\nLayoutRoot: turned -90", shows[3]);
        }
    }
}
