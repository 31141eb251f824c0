/*
 * Checks that, with only one portrait Camera Roll video, the app starts at SelectRecentVideo,
 * lists a single item, and previews that video turned 90.
 */
using Xunit;

namespace VideoTrimmer.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsAtSelectRecentVideoPreviewingTheCameraRollsVideo()
        {
            var phone = new Phone();
            Samples.Video(phone.CameraRoll("portrait.mp4"), 2, true);

            string output = phone.Run("wait 1000", "show", "quit");

            Assert.Contains("page /SelectRecentVideo.xaml", output);
            Assert.Contains("Video1", output);
            Assert.DoesNotContain("Video2", output);
            Assert.Matches("Video: Playing " + phone.CameraRoll("portrait.mp4") + " at .* turned 90", output);
        }
    }
}
