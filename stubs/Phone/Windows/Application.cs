/*
 * Stand-in for Silverlight's Application (System.Windows): the running app, its resources (with
 * the phone's theme resources behind them), lifetime objects, XAML loading from the app
 * assembly, content files (embedded in the app assembly by their relative path) and the screen
 * the host reports (PHONE_RESOLUTION).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        private readonly ResourceDictionary _resources = new ResourceDictionary { Fallback = Microsoft.Phone.Controls.ThemeManager.Theme };
        private readonly List<object> _lifetimeObjects = new List<object>();
        private readonly SilverlightHost _host = new SilverlightHost();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources
        {
            get { return _resources; }
        }

        public IList ApplicationLifetimeObjects
        {
            get { return _lifetimeObjects; }
        }

        public SilverlightHost Host
        {
            get { return _host; }
        }

        public UIElement RootVisual { get; set; }

        /// <summary>Set once Terminate was called; the host ends the app.</summary>
        internal bool IsTerminated { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public void Terminate()
        {
            IsTerminated = true;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream stream = OpenContent(uriResource);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        /// <summary>Gives the exception to UnhandledException; rethrows it when nobody handled it.</summary>
        internal static void RaiseUnhandled(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex, false);
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = Current == null ? null : Current.UnhandledException;
            if (handler != null)
            {
                handler(Current, args);
            }
            if (!args.Handled)
            {
                throw new TargetInvocationException(args.ExceptionObject);
            }
        }

        /// <summary>The app assembly and the resource name a URI such as "/Icons/play.png" or "/VideoTrimmer;component/About.xaml" names.</summary>
        internal static Tuple<Assembly, string> ResolveContent(Uri uri)
        {
            string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            path = Uri.UnescapeDataString(path.Split('?')[0]).TrimStart('/');
            Assembly assembly = Current.GetType().Assembly;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
            {
                assembly = Assembly.Load(path.Substring(0, component));
                path = path.Substring(component + ";component/".Length);
            }
            return Tuple.Create(assembly, path);
        }

        /// <summary>A file on the phone's storage when the URI names one, else the app's content file.</summary>
        internal static Stream OpenContent(Uri uri)
        {
            string file = ContentPath(uri);
            if (File.Exists(file))
            {
                return File.OpenRead(file);
            }
            if (Current == null)
            {
                return null;
            }
            Tuple<Assembly, string> content = ResolveContent(uri);
            return content.Item1.GetManifestResourceStream(content.Item2);
        }

        /// <summary>The file path a media or image URI names.</summary>
        internal static string ContentPath(Uri uri)
        {
            return uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath : uri.OriginalString;
        }
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        private readonly Content _content = new Content();

        public Content Content
        {
            get { return _content; }
        }
    }

    /// <summary>The screen in portrait, as PHONE_RESOLUTION sets it.</summary>
    public sealed class Content
    {
        public double ActualWidth
        {
            get { return 480; }
        }

        public double ActualHeight
        {
            get { return PhoneStandIn.Device.Resolution == "720p" ? 853 : 800; }
        }

        public int ScaleFactor
        {
            get
            {
                switch (PhoneStandIn.Device.Resolution)
                {
                    case "WXGA":
                        return 160;
                    case "720p":
                        return 150;
                    default:
                        return 100;
                }
            }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
