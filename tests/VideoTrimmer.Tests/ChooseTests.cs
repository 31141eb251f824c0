/*
 * Runs the host program through Phone with typed commands and checks each route by which a video
 * reaches the editor: the start page's recent list, the month-grouped all-videos list, and a
 * launch query carrying an edit action and a file id. FourteenVideos builds the storage that the
 * list tests share. Each test reads the host's printed output, cutting it at "> show" markers, and
 * one test also reads the analytics log under the phone root.
 */
using System;
using System.IO;
using Xunit;

namespace VideoTrimmer.Tests
{
    /// <summary>The ways a video reaches the editor: recent videos, all videos, the Photos hub's edit link.</summary>
    public class ChooseTests
    {
        /// <summary>13 landscape videos in the Camera Roll over three months, and the newest, a portrait one, in Saved Pictures.</summary>
        private static Phone FourteenVideos()
        {
            var phone = new Phone();
            // c1 is the only file ffmpeg makes here, dated 1 January 2026, so it is the oldest of
            // the fourteen.
            string clip = Samples.Video(phone.CameraRoll("c1.mp4"), 2, false, new DateTime(2026, 1, 1));
            for (int i = 2; i <= 13; i++)
            {
                // The copies reuse c1's content, so the thirteen Camera Roll files differ only in
                // name and write time.
                File.Copy(clip, phone.CameraRoll("c" + i + ".mp4"));
                // The month is 1 + i % 3 and the day is i. For example, i = 2 gives 2 March, i = 3
                // gives 3 January and i = 11 gives 11 March. The copies spread over January to
                // March, and c11 is the newest of them.
                File.SetLastWriteTime(phone.CameraRoll("c" + i + ".mp4"), new DateTime(2026, 1 + i % 3, i));
            }
            // Dated 1 April, so this portrait file is newer than every Camera Roll copy and comes
            // first in the recent list.
            Samples.Video(phone.SavedPictures("portrait.mp4"), 2, true, new DateTime(2026, 4, 1));
            return phone;
        }

        [Fact]
        public void RecentVideosShowsThirteenNewestFirstAndPreviewsTheNewest()
        {
            var phone = FourteenVideos();

            // The first show comes a second after start, while the preview plays. The second comes
            // fifteen seconds later, and then the second item in the list is tapped.
            string output = phone.Run("wait 1000", "show", "wait 15000", "show", "tap Video2", "wait 500", "quit");

            // Index 1 is the text between the first and second "> show".
            string first = output.Split("> show")[1];
            Assert.Contains("Video13", first);
            Assert.Contains("AllVideos: \"all videos\"", first);
            Assert.DoesNotContain("NoVideos", first);
            Assert.Contains("Image1: image 240x320", first);
            Assert.Contains("VideoThumbnail: image 200x150", first);
            // The preview plays the newest video, the portrait one in Saved Pictures, turned 90.
            Assert.Contains("Video: Playing " + phone.SavedPictures("portrait.mp4") + " at 1.0 s turned 90", first);
            Assert.Contains("Video: Paused", Phone.LastShow(output));
            // Video2 is the second newest, c11 dated 11 March, so tapping it opens the editor on
            // that file.
            Assert.Contains("navigated New /MainPage.xaml?filePath=" + Uri.EscapeDataString(phone.CameraRoll("c11.mp4")), output);
        }

        [Fact]
        public void WithNoVideosTheStartPageSaysSo()
        {
            string show = Phone.LastShow(new Phone().Run("show", "quit"));

            Assert.Contains("NoVideos", show);
            Assert.DoesNotContain("RecentVideos", show);
            Assert.DoesNotContain("AllVideos", show);
        }

        [Fact]
        public void AllVideosGroupsThemByMonthAndOpensTheTappedOne()
        {
            var phone = FourteenVideos();

            string output = phone.Run("wait 1000", "tap AllVideos", "wait 500", "show", "tap VideoThumbnail", "wait 500", "quit");

            string show = Phone.LastShow(output);
            // Four groups: January to March from the Camera Roll, plus April for the portrait
            // file.
            Assert.Contains("VideosLongListSelector: 4 items, at item 4", show);
            int january = show.IndexOf("\"2026 January\""), february = show.IndexOf("\"2026 February\"");
            int march = show.IndexOf("\"2026 March\""), april = show.IndexOf("\"2026 April\"");
            // Each IndexOf must find its header (the show text starts with "> show", so a match is
            // never at 0), and the headers must appear in ascending month order.
            Assert.True(0 < january && january < february && february < march && march < april, show);
            Assert.Contains("VideoThumbnail: image 150x200", show.Substring(april));
            // The tapped thumbnail opened c1, the 1 January file in the earliest group.
            Assert.Contains("navigated New /MainPage.xaml?filePath=" + Uri.EscapeDataString(phone.CameraRoll("c1.mp4")), output);
        }

        [Fact]
        public void ThePhotosHubsEditLinkOpensTheEditor()
        {
            var phone = new Phone();
            string clip = phone.Clip();

            // The query alone picks the file, so the editor opens without any taps on the start
            // page.
            string output = phone.Launch("?Action=EditVideoContent&FileId=Camera Roll/clip.mp4", "wait 1000", "show", "suspend", "resume", "quit");

            Assert.Contains("navigated New /MainPage.xaml?Action=EditVideoContent&FileId=Camera Roll/clip.mp4", output);
            Assert.Contains("Video: Playing " + clip, output);
            Assert.Contains("EndTime: \"00:10\"", output);
            Assert.Contains("TriggeredFromEditPicker\tMainPage\tFilePath=" + clip, File.ReadAllText(Path.Combine(phone.Root, "analytics.log")));
        }

        [Fact]
        public void AnEditLinkToNoFileShowsTheFailureMessageAndTheAppEnds()
        {
            // gone.mp4 is never created, so the file id points at nothing.
            string output = new Phone().Launch("?Action=EditVideoContent&FileId=Camera Roll/gone.mp4", "wait 1500", "quit");

            Assert.Contains("navigated New /ParsingFailureMessageBox.xaml", output);
            Assert.Contains("message box: Can't open video: The video couldn't be opened. Try again.", output);
            Assert.EndsWith("app terminated\n", output);
        }
    }
}
