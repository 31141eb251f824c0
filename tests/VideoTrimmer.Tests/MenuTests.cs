/*
 * Drives the app bar menu through the host and checks what each entry hands to the phone: share,
 * the player, About, the feedback link and analytics. Menu entries are tapped by their label text
 * after ButtonGrid opens the menu. Tests that work on the editor or the preview open it first with
 * Phone.InEditor or the save button.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace VideoTrimmer.Tests
{
    /// <summary>The app bar menu, the phone's share task and player, About, feedback and analytics.</summary>
    public class MenuTests
    {
        [Fact]
        public void TheMenuOpensAndClosesWithoutLeavingThePage()
        {
            var phone = new Phone();
            phone.Clip();

            // ButtonGrid opens the menu, and TapGrabber, shown only while the menu is open, closes
            // it. Reopening the menu and pressing back closes only the menu, and the page stays.
            string output = phone.Run("tap ButtonGrid", "show", "tap TapGrabber", "show", "tap ButtonGrid", "back", "show", "quit");

            string[] shows = output.Split("> show");
            Assert.Contains("TapGrabber", shows[1]);
            Assert.Contains("\"about\"", shows[1]);
            Assert.DoesNotContain("TapGrabber", shows[2]);
            Assert.DoesNotContain("TapGrabber", shows[3]);
            Assert.Contains("page /SelectRecentVideo.xaml", shows[3]);
        }

        [Fact]
        public void ShareInTheEditorPausesAtTheStartAndSharesTheFile()
        {
            var phone = new Phone();
            string clip = phone.Clip();

            string output = phone.Run(Phone.InEditor("tap ButtonGrid", "tap share", "wait 500", "show", "quit"));

            Assert.Contains("share " + clip, output);
            // Sharing pauses the editor's video at 0.0 s.
            Assert.Contains("Video: Paused " + clip + " at 0.0 s", Phone.LastShow(output));
        }

        [Fact]
        public void ThePreviewSharesAndPlaysTheTrimmedFile()
        {
            var phone = new Phone();
            phone.Clip();

            // Save, wait for the preview page, then share and play the trimmed file from there.
            string output = phone.Run(Phone.InEditor("tap SaveButton", "wait 3000", "tap share", "tap PlayPauseIcon", "show", "quit"));

            // Single requires exactly one trimmed file in Saved Pictures.
            string trimmed = Directory.GetFiles(phone.SavedPictures()).Single();
            Assert.Contains("share " + trimmed, output);
            Assert.Contains("play " + trimmed, output);
            // The phone's player is used to play the file, so the preview's own icon still shows
            // play.
            Assert.Contains("PlayPauseIcon: /Icons/play_large_normal.png", Phone.LastShow(output));
        }

        [Fact]
        public void AboutShowsTitleVersionAndCopyright()
        {
            string show = Phone.LastShow(new Phone().Run("tap ButtonGrid", "tap about", "show", "quit"));

            Assert.Contains("page /VideoTrimmer;component/About.xaml", show);
            Assert.Contains("AppTitle: \"VIDEO TRIMMER\"", show);
            Assert.Contains("VersionText: \"Version 1.0.0.0\"", show);
            Assert.Contains("CopyrightText: \"Copyright", show);
        }

        [Fact]
        public void FeedbackLaunchesTheSurveyWithTheAppsVersionAndNames()
        {
            string output = new Phone().Run("tap ButtonGrid", "tap feedback", "quit");

            // The feedback link carries the app's version, its names escaped for a URI, and its
            // supported orientations.
            Assert.Contains("launch nokiafeedback://app/?projectId=YOUR_PROJECT_ID&sourceId=YOUR_SOURCE_ID&release=1.0.0.0"
                + "&appNameCap=VIDEO%20TRIMMER&appName=Video%20Trimmer&supportedOrientations=PortraitOrLandscape&environment=PROD&forceRTLForAppName=false", output);
        }

        [Fact]
        public void AnalyticsLogsTheSessionAndEachActivity()
        {
            var phone = new Phone();
            string clip = phone.Clip();

            // About and feedback are opened from the start page, then the editor is opened for a
            // timeline tap and a share.
            phone.Run(new[] { "tap about", "back", "tap feedback" }.Concat(Phone.InEditor("tap TimelineCanvas", "tap share", "quit")).ToArray());

            string[] log = File.ReadAllLines(Path.Combine(phone.Root, "analytics.log"));
            // Each log line has three tab-separated fields: event, page, and parameters. Entries
            // are in the order of the actions, with Start and Stop around the session.
            Assert.Equal(new[]
            {
                "Start\tStartUpScreen\tVideoTrimmerSessionParamKey=VideoTrimmerSessionParamValue",
                "GoToAboutPage\tSelectRecentVideo\t",
                "NPSFeedback\tSelectRecentVideo\t",
                "TimelineCanvas_Tap\tMainPage\t",
                "PlatformShare\tMainPage\tFilePath=" + clip,
                "Stop\tMainPage\t"
            }, log);
        }
    }
}
