/*
 * Lists videos and opens one for trimming. On first load, it builds a VideosViewModel as the data
 * context and scrolls the list to its last item. Tapping an item navigates to MainPage with that
 * item's VideoSource as the filePath query value.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace VideoTrimmer
{
    public partial class SelectAllVideos : PhoneApplicationPage
    {
        // Determine if this is a new instance of the page.
        private bool _newPageInstance { get; set; }

        public SelectAllVideos()
        {
            InitializeComponent();
            // Loaded fires on every visit, so this flag limits model creation to the first visit.
            _newPageInstance = true;
            this.Loaded += SelectAllVideos_Loaded;
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            // Clearing the flag on leaving means a later Loaded for this same instance keeps the
            // existing view model.
            _newPageInstance = false;
        }

        private void SelectAllVideos_Loaded(object sender, RoutedEventArgs e)
        {
            if (_newPageInstance)
            {
                VideoTrimmer.ViewModels.VideosViewModel vModel = new VideoTrimmer.ViewModels.VideosViewModel();
                this.DataContext = vModel;
                if (VideosLongListSelector.ItemsSource != null && VideosLongListSelector.ItemsSource.Count > 0)
                {
                    // Count - 1 selects the last item; with 5 items the list scrolls to index 4.
                    VideosLongListSelector.ScrollTo(VideosLongListSelector.ItemsSource[VideosLongListSelector.ItemsSource.Count - 1]);
                }
            }
        }

        private void VideoItemControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VideoTrimmer.Components.VideoItem.VideoItemControl SelectedVideoItemControl = sender as VideoTrimmer.Components.VideoItem.VideoItemControl;
            // Escaping keeps characters such as spaces, '&' or '?' in the source path from
            // breaking the query string.
            NavigationService.Navigate(new Uri("/MainPage.xaml?filePath=" + Uri.EscapeDataString(SelectedVideoItemControl.VideoSource), UriKind.Relative));
        }
    }
}
