using System;
using Xunit;

namespace VideoTrimmer.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsAtSelectRecentVideoWithTheCameraRollsVideos()
        {
            var phone = new Phone();
            Samples.Video(phone.CameraRoll("old.mp4"), 2, written: new DateTime(2026, 1, 1));
            Samples.Video(phone.CameraRoll("new.mp4"), 2, written: new DateTime(2026, 2, 1));

            string output = phone.Run("show", "quit");

            Assert.Contains("page /SelectRecentVideo.xaml", output);
            Assert.Contains("Video1", output);
            Assert.Contains("Video2", output);
            Assert.DoesNotContain("Video3", output);
            Assert.Contains("Video: Playing " + phone.CameraRoll("new.mp4"), output);
        }
    }
}
