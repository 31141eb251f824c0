/*
 * The host program: plays the phone's part for the app. It creates App, raises Launching,
 * navigates to the manifest's start page (with the optional launch query), then pumps the UI
 * queue and runs the commands read from standard input, printing what the phone would show.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Program
    {
        private static PhoneApplicationFrame _frame;
        private static string _startPage;
        private static bool _suspended;

        public static int Main(string[] args)
        {
            PhoneStandIn.Device.Reported += line => Console.WriteLine(line);
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            try
            {
                UiQueue.Attach();
                Start(args.Length > 0 ? args[0] : "");
                while (!lines.IsCompleted && !Application.Current.IsTerminated)
                {
                    string line;
                    if (!lines.TryTake(out line, 20))
                    {
                        UiQueue.RunDue();
                        continue;
                    }
                    Console.WriteLine("> " + line);
                    if (!Run(line.Trim()))
                    {
                        Console.WriteLine("app closed");
                        return 0;
                    }
                }
                if (Application.Current.IsTerminated)
                {
                    Console.WriteLine("app terminated");
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("unhandled exception: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex));
                return 1;
            }
        }

        /// <summary>Starts the app as the phone does, at the manifest's start page.</summary>
        private static void Start(string query)
        {
            new VideoTrimmer.App();
            _frame = PhoneApplicationFrame.Current;
            XDocument manifest = XDocument.Load(Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative)).Stream);
            _startPage = "/" + (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            PhoneApplicationService.Current.RaiseLaunching();
            _frame.Navigate(new Uri(_startPage + query, UriKind.Relative));
            Settle();
        }

        /// <summary>Runs one command; false when the app has closed.</summary>
        private static bool Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            string argument = words.Length > 1 ? words[1] : "";
            // While suspended, every command except resume, quit and wait is refused and the UI
            // queue is not settled for it, so nothing on the page changes until resume.
            if (_suspended && command != "resume" && command != "quit" && command != "wait")
            {
                Console.WriteLine("the app is suspended");
                return true;
            }
            try
            {
                switch (command)
                {
                    case "tap":
                        Tap(argument);
                        break;
                    case "drag":
                        int space = argument.LastIndexOf(' ');
                        Drag(argument.Substring(0, space), double.Parse(argument.Substring(space + 1), System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "back":
                        if (!Back())
                        {
                            return false;
                        }
                        break;
                    case "wait":
                        Wait(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "show":
                        Show();
                        break;
                    case "suspend":
                        _frame.LeaveApp();
                        PhoneApplicationService.Current.RaiseDeactivated();
                        _suspended = true;
                        break;
                    case "resume":
                        _suspended = false;
                        PhoneApplicationService.Current.RaiseActivated();
                        // Resuming from the tile returns with NavigationMode.Reset and then
                        // navigates to the start page again; any other resume returns with
                        // NavigationMode.Back to the page that was left.
                        _frame.Return(argument == "tile" ? NavigationMode.Reset : NavigationMode.Back);
                        if (argument == "tile")
                        {
                            _frame.Navigate(new Uri(_startPage, UriKind.Relative));
                        }
                        break;
                    case "rotate":
                        _frame.Rotate((PageOrientation)Enum.Parse(typeof(PageOrientation), argument));
                        break;
                    case "quit":
                        PhoneApplicationService.Current.RaiseClosing();
                        return false;
                    case "":
                        break;
                    default:
                        Console.WriteLine("unknown command " + command);
                        break;
                }
            }
            catch (Exception ex)
            {
                Application.RaiseUnhandled(ex);
            }
            Settle();
            return true;
        }

        private static PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)_frame.Content; }
        }

        /// <summary>The shown element with that x:Name, else the shown text block with that text.</summary>
        private static UIElement Find(string nameOrText)
        {
            var shown = new[] { Page }.Concat(Page.Descendants()).Where(e => e.IsShown).ToList();
            return shown.OfType<FrameworkElement>().FirstOrDefault(e => e.Name == nameOrText)
                ?? shown.OfType<TextBlock>().FirstOrDefault(t => t.Text == nameOrText);
        }

        private static void Tap(string target)
        {
            // The element is found by name or text, not by hit-testing a screen point as a real
            // touch is, so a tap here reaches an element even when another element lies over it.
            UIElement element = Find(target);
            if (element != null)
            {
                element.RaiseBubbling("ManipulationStarted", new ManipulationStartedEventArgs());
                element.RaiseBubbling("ManipulationCompleted", new ManipulationCompletedEventArgs());
                element.RaiseBubbling("Tap", new GestureEventArgs());
                return;
            }
            ApplicationBarIconButton button = Page.ApplicationBar == null ? null
                : Page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == target);
            if (button == null)
            {
                Console.WriteLine("nothing to tap: " + target);
                return;
            }
            button.PerformClick();
        }

        /// <summary>Press on the element, move to x (along the element's container), release.</summary>
        private static void Drag(string target, double x)
        {
            UIElement element = Find(target);
            if (element == null)
            {
                Console.WriteLine("nothing to drag: " + target);
                return;
            }
            // A real finger drag delivers a stream of move events at changing positions; this host
            // sends one press, one move and one release, all at the same point with y fixed at 0.
            var position = new Point(x, 0);
            element.RaiseBubbling("MouseLeftButtonDown", new MouseButtonEventArgs(position));
            element.RaiseBubbling("MouseMove", new MouseEventArgs(position));
            element.RaiseBubbling("MouseLeftButtonUp", new MouseButtonEventArgs(position));
            element.ReleaseMouseCapture();
        }

        /// <summary>The back key: the page may cancel it; else back, or the app closes.</summary>
        private static bool Back()
        {
            var args = new CancelEventArgs();
            Page.BackKeyPress(args);
            if (args.Cancel)
            {
                return true;
            }
            if (_frame.CanGoBack)
            {
                _frame.GoBack();
                return true;
            }
            PhoneApplicationService.Current.RaiseClosing();
            return false;
        }

        /// <summary>Runs what is due now.</summary>
        private static void Settle()
        {
            UiQueue.RunDue();
        }

        /// <summary>Lets time pass, running what falls due.</summary>
        private static void Wait(double milliseconds)
        {
            double end = UiQueue.Now + milliseconds;
            while (UiQueue.Now < end && !Application.Current.IsTerminated)
            {
                UiQueue.RunDue();
                Thread.Sleep(5);
            }
            UiQueue.RunDue();
        }

        /// <summary>The page's URI and its shown named elements, with their text, image or media.</summary>
        private static void Show()
        {
            Console.WriteLine("page " + _frame.CurrentSource.OriginalString + " (" + Page.Orientation + ")");
            Print(Page, 0);
            if (Page.ApplicationBar != null)
            {
                foreach (ApplicationBarIconButton button in Page.ApplicationBar.Buttons)
                {
                    Console.WriteLine("app bar button " + button.Text);
                }
            }
        }

        private static void Print(UIElement element, int depth)
        {
            foreach (UIElement child in element.VisualChildren.Where(c => c.IsShown))
            {
                var framework = (FrameworkElement)child;
                var text = child as TextBlock;
                string detail = text != null ? "\"" + text.Text + "\""
                    : child is Image ? "" + ((Image)child).Source
                    : child is MediaElement || child is ProgressBar || child is LongListSelector ? child.ToString()
                    : null;
                double turn = child.RenderTransform is RotateTransform ? ((RotateTransform)child.RenderTransform).Angle
                    : child.RenderTransform is CompositeTransform ? ((CompositeTransform)child.RenderTransform).Rotation : 0;
                if (turn != 0)
                {
                    detail = (detail == null ? "" : detail + " ") + "turned " + turn;
                }
                if (!string.IsNullOrEmpty(framework.Name) || (text != null && text.Text.Length > 0))
                {
                    Console.WriteLine(new string(' ', 2 * depth) + framework.Name + (detail == null ? "" : (framework.Name == null ? "" : ": ") + detail));
                    Print(child, depth + 1);
                }
                else
                {
                    Print(child, depth);
                }
            }
        }
    }
}
