/*
 * A tile that shows a preview picture for the video path held in VideoSource. Every change to that
 * dependency property runs the static change callback, whether the value comes from code or a
 * binding. The callback asks Utils.GetThumbnailAsync for a list-view sized thumbnail of the new
 * path. It puts the resulting BitmapImage into the VideoThumbnail image declared in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Windows.Storage.FileProperties;
using System.Windows.Media.Imaging;

namespace VideoTrimmer.Components.VideoItem
{
    public partial class VideoItemControl : UserControl
    {
        public string VideoSource
        {
            get { return GetValue(VideoSourceProperty) as string; }
            set { SetValue(VideoSourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for VideoSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VideoSourceProperty =
            DependencyProperty.Register("VideoSource", typeof(string), typeof(VideoItemControl), 
                                        new PropertyMetadata(null, OnVideoSourceChanged));

        public VideoItemControl()
        {
            InitializeComponent();
        }

        private static void OnVideoSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for VideoItemControl, so d is always this control.
            var videoItemControl = d as VideoItemControl;
            // A non-string or null new value reaches GetThumbnailAsync as null.
            videoItemControl.VideoThumbnail.Source = Utils.AsyncHelpers.RunSync<BitmapImage>(() => Utils.GetThumbnailAsync(
                e.NewValue as string, ThumbnailMode.ListView));
        }
    }
}
