/*
 * Helpers shared by the app's pages, with no state between calls other than the fixed minimum OS
 * version. Error reporting runs in two steps: a parser status is mapped to a message kind, and
 * each kind to a pair of localized strings shown with one OK button. Both picture-folder readers
 * pass their folder to one private filter that keeps the .mp4 files. The thumbnail helper first
 * awaits the file and then its thumbnail stream, and disposes the stream once the bitmap has been
 * given it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Info;
using Nokia.Analytics;
using VideoTrimmer.Device;
using VideoTrimmer.Resources;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace VideoTrimmer
{
    /// <summary>
    /// Helpers the pages share: thumbnails and the video lists from the phone's storage, time
    /// formatting, message boxes, device checks and analytics logging.
    /// </summary>
    public static class Utils
    {
        // The oldest OS version the app supports
        private static readonly Version _minimumFirmwareVersion = new Version(8, 0, 10327, 77);

        /// <summary>
        /// The screen-size classes that ResolutionHelper picks from, chosen by the display height
        /// alone.
        /// </summary>
        public enum Resolutions { WVGA, WXGA, HD720p };

        /// <summary>
        /// Every value has its own case in SelectAndInvokeMessageBox, which picks the text and
        /// title to show.
        /// </summary>
        public enum MessageboxType
        {
            INFO_TRIMMING_NOT_SUPPORTED,
            INFO_TRIMMING_NOT_ENOUGH_SPACE,
            INFO_LOW_BATTERY,
            INFO_TRIMMING_MISC_ERROR,
            INFO_OPEN_WRONG_FORMAT,
            INFO_OPEN_CORRUPTED,
            INFO_VIDEO_OPEN_ERROR
        };

        public static class AsyncHelpers
        {
            /// <summary>
            /// Runs the task away from the UI thread and waits for its result, so its continuations
            /// don't wait for the blocked UI thread.
            /// </summary>
            public static T RunSync<T>(Func<Task<T>> task)
            {
                // Task.Run starts the delegate on the thread pool. GetAwaiter().GetResult() then
                // blocks the caller until it finishes and rethrows a failure as the task's own
                // exception, not as an AggregateException.
                return Task.Run(task).GetAwaiter().GetResult();
            }
        }

        public static class ResolutionHelper
        {
            public static Resolutions CurrentResolution
            {
                get
                {
                    // The height is cast to an int before matching: 480 gives WVGA, 768 gives
                    // WXGA, and any other height, such as 720 or 1080, falls to HD720p.
                    switch ((int)Screen.DisplayResolution.Height)
                    {
                        case 480:
                            return Resolutions.WVGA;
                        case 768:
                            return Resolutions.WXGA;
                        default:
                            return Resolutions.HD720p;
                    }
                }
            }
        }

        /// <summary>A frame of the video at path as a bitmap.</summary>
        public static async Task<BitmapImage> GetThumbnailAsync(string path, ThumbnailMode mode = ThumbnailMode.VideosView)
        {
            StorageFile file = await StorageFile.GetFileFromPathAsync(path);
            // A missing file faults the returned task at the first await. The using block disposes
            // the thumbnail stream when the method returns, after SetSource has been called on it.
            using (StorageItemThumbnail thumbnail = await file.GetThumbnailAsync(mode))
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(thumbnail);
                return bitmap;
            }
        }

        /// <summary>"portrait" when the image shown is taller than wide, else "landscape".</summary>
        public static string VideoOrientation(Image image)
        {
            BitmapSource bitmap = image.Source as BitmapSource;
            // Only a strictly greater height gives portrait, so a square frame counts as
            // landscape. So does an image whose source is null or not a BitmapSource.
            return bitmap != null && bitmap.PixelHeight > bitmap.PixelWidth ? "portrait" : "landscape";
        }

        /// <summary>
        /// With no proxy, nothing is logged. The key and value pair is added only when key is not
        /// null, so a value passed without a key is dropped, while a key with a null value is added
        /// as it is.
        /// </summary>
        public static void NACLogUserActivityData(AnalyticsHandleAsyncProxy proxy, string screen, string activity, string key = null, string value = null)
        {
            if (proxy == null)
            {
                return;
            }
            AnalyticsCustomParameters parameters = new AnalyticsCustomParameters();
            if (key != null)
            {
                parameters.Add(key, value);
            }
            proxy.LogActivity(screen, activity, parameters);
        }

        public static void ClampToRange(ref double value, double min, double max)
        {
            // Min caps at max, then Max lifts to min. With min 0 and max 10, 12 becomes 10 and -3
            // becomes 0. If min exceeds max, min wins: min 5, max 3 and value 4 give Min(4,3)=3,
            // then Max(5,3)=5.
            value = Math.Max(min, Math.Min(value, max));
        }

        public static bool IsSeekingInPausedStateSupported()
        {
            return true;
        }

        public static string FormatTime(TimeSpan time)
        {
            // Under an hour the hours are dropped and minutes are padded to two digits, so 75
            // seconds gives "01:15". From one hour on, the hours appear: 1 h 2 min 3 s gives
            // "1:02:03".
            return time.ToString(time.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");
        }

        public static void SelectAndInvokeMessageBox(MessageboxType type)
        {
            // A value outside the enum matches no case and shows nothing.
            switch (type)
            {
                case MessageboxType.INFO_TRIMMING_NOT_SUPPORTED:
                    MessageBox.Show(AppResources.NLVideoTrimmerTrimWrongFormatDialogText, AppResources.NLVideoTrimmerTrimWrongFormatDialogTitleText, MessageBoxButton.OK);
                    break;
                case MessageboxType.INFO_TRIMMING_NOT_ENOUGH_SPACE:
                    MessageBox.Show(AppResources.NLVideoTrimmerMemoryfullText, AppResources.NLVideoTrimmerMemoryfullTitleText, MessageBoxButton.OK);
                    break;
                case MessageboxType.INFO_LOW_BATTERY:
                    MessageBox.Show(AppResources.NLVideoTrimmerLowBatteryDialogText, AppResources.NLVideoTrimmerLowBatteryDialogTitleText, MessageBoxButton.OK);
                    break;
                case MessageboxType.INFO_TRIMMING_MISC_ERROR:
                    MessageBox.Show(AppResources.NLVideoTrimmerTrimCorruptedDialogText, AppResources.NLVideoTrimmerTrimCorruptedDialogTitleText, MessageBoxButton.OK);
                    break;
                case MessageboxType.INFO_OPEN_WRONG_FORMAT:
                    MessageBox.Show(AppResources.NLVideoTrimmerOpenWrongFormatDialogText, AppResources.NLVideoTrimmerOpenWrongFormatDialogTitleText, MessageBoxButton.OK);
                    break;
                case MessageboxType.INFO_OPEN_CORRUPTED:
                    MessageBox.Show(AppResources.NLVideoTrimmerOpenCorruptedDialogText, AppResources.NLVideoTrimmerOpenCorruptedDialogTitleText, MessageBoxButton.OK);
                    break;
                case MessageboxType.INFO_VIDEO_OPEN_ERROR:
                    MessageBox.Show(AppResources.NLVideoTrimmerVideoOpenDialogText, AppResources.NLVideoTrimmerVideoOpenDialogTitleText, MessageBoxButton.OK);
                    break;
            }
        }

        public static void ShowParsingErrorMessage(VideoTrimmerEngine.ParsingStatus status)
        {
            // InvalidMP4 and IncompatibleMP4 share the wrong-format message and CorruptMP4 gets
            // the corrupted one. Any other status falls to the generic open error.
            switch (status)
            {
                case VideoTrimmerEngine.ParsingStatus.InvalidMP4:
                case VideoTrimmerEngine.ParsingStatus.IncompatibleMP4:
                    SelectAndInvokeMessageBox(MessageboxType.INFO_OPEN_WRONG_FORMAT);
                    break;
                case VideoTrimmerEngine.ParsingStatus.CorruptMP4:
                    SelectAndInvokeMessageBox(MessageboxType.INFO_OPEN_CORRUPTED);
                    break;
                default:
                    SelectAndInvokeMessageBox(MessageboxType.INFO_VIDEO_OPEN_ERROR);
                    break;
            }
        }

        /// <summary>
        /// Version compares components in order, so a firmware of 8.0.10328.0 passes and
        /// 8.0.10327.76 fails. A three-part string such as "8.0.10327" has revision -1 and ranks
        /// below 8.0.10327.77. A string that Version cannot parse throws.
        /// </summary>
        public static bool IsFirmwareSupported()
        {
            return new Version(DeviceStatus.DeviceFirmwareVersion) >= _minimumFirmwareVersion;
        }

        /// <summary>The version in the app's manifest.</summary>
        public static Version GetApplicationVersion()
        {
            // The manifest is loaded again on each call, and nothing is cached. Element and
            // attribute names are matched with no XML namespace.
            XDocument manifest = XDocument.Load(Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative)).Stream);
            return new Version((string)manifest.Root.Element("App").Attribute("Version"));
        }

        /// <summary>The videos in Saved Pictures.</summary>
        public static Task<List<StorageFile>> ReadSavedPicturesAsync()
        {
            return ReadVideosAsync(KnownFolders.SavedPictures);
        }

        /// <summary>The videos in the Camera Roll.</summary>
        public static Task<List<StorageFile>> ReadPicturesLibraryAsync()
        {
            return ReadVideosAsync(KnownFolders.CameraRoll);
        }

        /// <summary>
        /// The extension must be exactly .mp4 in any letter case: "Clip.MP4" is kept, while
        /// "clip.mov" and "clip.mp4.tmp" are dropped. The files keep the order GetFilesAsync gives.
        /// </summary>
        private static async Task<List<StorageFile>> ReadVideosAsync(StorageFolder folder)
        {
            IReadOnlyList<StorageFile> files = await folder.GetFilesAsync();
            return files.Where(file => string.Equals(file.FileType, ".mp4", StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
