/*
 * Stand-in for Silverlight for Windows Phone's page navigation (System.Windows.Navigation and
 * Microsoft.Phone.Controls' frame and page): pages are found by their XAML path, navigations run
 * on the UI queue, the back stack keeps the page instances, and each page fills the screen in
 * its orientation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri, NavigationMode mode, object content)
        {
            Uri = uri;
            NavigationMode = mode;
            Content = content;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public object Content { get; private set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Microsoft.Phone.Controls.PhoneApplicationPage page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }

        internal Microsoft.Phone.Controls.PhoneApplicationPage Page { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            QueryString = new Dictionary<string, string>();
            string[] parts = uri.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length == 2)
            {
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] keyValue = pair.Split(new[] { '=' }, 2);
                    QueryString[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length == 2 ? Uri.UnescapeDataString(keyValue[1]) : "";
                }
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// <summary>The frame's navigation as a page sees it.</summary>
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return _frame.BackStack; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return _frame.RemoveBackEntry();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public IApplicationBar ApplicationBar { get; set; }
        /// <summary>
        /// Left unset it stays 0, which names no orientation, while the phone's page defaults to
        /// Portrait. Supports then returns false for either way the device is held, and Arrive
        /// still stands the page in PortraitUp.
        /// </summary>
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }

        /// <summary>
        /// A plain dictionary that can be read and written at any time. On the phone, using a
        /// page's State outside OnNavigatedTo through OnNavigatedFrom throws
        /// InvalidOperationException.
        /// </summary>
        public IDictionary<string, object> State
        {
            get { return _state; }
        }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        internal override Size? ScreenSize
        {
            get
            {
                var screen = Application.Current.Host.Content;
                bool landscape = (Orientation & PageOrientation.Landscape) != 0;
                return landscape ? new Size(screen.ActualHeight, screen.ActualWidth) : new Size(screen.ActualWidth, screen.ActualHeight);
            }
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            EventHandler<OrientationChangedEventArgs> handler = OrientationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
        internal void OrientationChange(OrientationChangedEventArgs e) { OnOrientationChanged(e); }

        /// <summary>Whether the page turns to stand as the device is held.</summary>
        internal bool Supports(PageOrientation device)
        {
            return ((int)SupportedOrientations & ((device & PageOrientation.Landscape) != 0 ? 2 : 1)) != 0;
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();
        private Uri _source;

        public PhoneApplicationFrame()
        {
            Current = this;
            DeviceOrientation = PageOrientation.PortraitUp;
        }

        /// <summary>The frame the app made; the host drives it.</summary>
        internal static PhoneApplicationFrame Current { get; private set; }

        /// <summary>How the device is held.</summary>
        internal PageOrientation DeviceOrientation { get; private set; }

        public UriMapperBase UriMapper { get; set; }

        public PageOrientation Orientation
        {
            get
            {
                var page = Content as PhoneApplicationPage;
                return page == null ? DeviceOrientation : page.Orientation;
            }
        }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        /// <summary>Newest first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(_backStack).ToList(); }
        }

        internal Uri CurrentSource
        {
            get { return _source; }
        }

        public event NavigatingCancelEventHandler Navigating;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            UiQueue.Post(() => Go(source, NavigationMode.New, null), 0);
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("No entry in the back stack.");
            }
            JournalEntry entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            UiQueue.Post(() => Go(entry.Source, NavigationMode.Back, entry.Page), 0);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (_backStack.Count == 0)
            {
                return null;
            }
            JournalEntry entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        /// <summary>The page leaves and comes back (suspend / resume), or is navigated again by Reset.</summary>
        internal void LeaveApp()
        {
            var page = Content as PhoneApplicationPage;
            if (page != null)
            {
                Uri external = new Uri("app://external/");
                page.NavigatingFrom(new NavigatingCancelEventArgs(external, NavigationMode.New));
                page.NavigatedFrom(new NavigationEventArgs(external, NavigationMode.New, null));
            }
        }

        internal void Return(NavigationMode mode)
        {
            var page = Content as PhoneApplicationPage;
            if (page != null)
            {
                Arrive(page, _source, mode);
            }
        }

        /// <summary>The device turned: pages that support the new way turn with it.</summary>
        internal void Rotate(PageOrientation orientation)
        {
            DeviceOrientation = orientation;
            var page = Content as PhoneApplicationPage;
            if (page != null && page.Supports(orientation) && orientation != page.Orientation)
            {
                page.Orientation = orientation;
                page.OrientationChange(new OrientationChangedEventArgs(page.Orientation));
            }
        }

        private void Go(Uri source, NavigationMode mode, PhoneApplicationPage page)
        {
            var navigating = new NavigatingCancelEventArgs(source, mode);
            NavigatingCancelEventHandler handler = Navigating;
            if (handler != null)
            {
                handler(this, navigating);
            }
            var current = Content as PhoneApplicationPage;
            if (!navigating.Cancel && current != null)
            {
                current.NavigatingFrom(navigating);
            }
            if (navigating.Cancel || Application.Current.IsTerminated)
            {
                return;
            }
            Uri mapped = UriMapper == null ? source : UriMapper.MapUri(source);
            if (page == null)
            {
                try
                {
                    page = (PhoneApplicationPage)XamlLoader.CreatePage(mapped);
                }
                catch (Exception ex)
                {
                    var failed = new NavigationFailedEventArgs(source, ex);
                    NavigationFailedEventHandler failedHandler = NavigationFailed;
                    if (failedHandler != null)
                    {
                        failedHandler(this, failed);
                    }
                    if (!failed.Handled)
                    {
                        throw;
                    }
                    return;
                }
                page.NavigationContext = new NavigationContext(mapped);
            }
            if (current != null)
            {
                current.NavigatedFrom(new NavigationEventArgs(source, mode, page));
                if (mode == NavigationMode.New)
                {
                    _backStack.Add(new JournalEntry(_source, current));
                }
            }
            _source = mapped;
            PhoneStandIn.Device.Report("navigated " + mode + " " + mapped.OriginalString);
            Arrive(page, mapped, mode);
        }

        private void Arrive(PhoneApplicationPage page, Uri source, NavigationMode mode)
        {
            page.Orientation = page.Supports(DeviceOrientation) ? DeviceOrientation
                : page.SupportedOrientations == SupportedPageOrientation.Landscape ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp;
            page.NavigationService = new NavigationService(this);
            Content = page;
            var args = new NavigationEventArgs(source, mode, page);
            page.NavigatedTo(args);
            NavigatedEventHandler handler = Navigated;
            if (handler != null)
            {
                handler(this, args);
            }
            page.RaiseLoaded();
        }
    }
}
