/*
 * Stand-in for Silverlight for Windows Phone's base types (System.Windows): dependency objects
 * and properties, the value types the app and its XAML use, routed event arguments and the
 * message box, which is reported to the host and answered OK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        private readonly Dictionary<object, object> _values = new Dictionary<object, object>();

        /// <summary>Raised with the property's name whenever a value changes (bindings listen).</summary>
        internal event Action<string> Changed;

        /// <summary>The XAML namescope this object was created in.</summary>
        internal Dictionary<string, object> Scope { get; set; }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // There is no type check here: Silverlight throws ArgumentException when the value
            // does not suit the property's type, while this stub stores anything.
            object old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value))
            {
                if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                {
                    dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
                }
                OnChanged(dp.Name);
            }
        }

        internal bool HasLocal([CallerMemberName] string name = null)
        {
            return _values.ContainsKey(name);
        }

        internal T Get<T>(T fallback = default(T), [CallerMemberName] string name = null)
        {
            object value;
            return _values.TryGetValue(name, out value) ? (T)value : fallback;
        }

        internal void Set<T>(T value, [CallerMemberName] string name = null)
        {
            object old;
            bool had = _values.TryGetValue(name, out old);
            _values[name] = value;
            if (!had || !Equals(old, value))
            {
                OnChanged(name);
            }
        }

        internal void OnChanged(string name)
        {
            Action<string> handler = Changed;
            if (handler != null)
            {
                handler(name);
            }
        }
    }

    public class DependencyProperty
    {
        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null)
                {
                    return Metadata.DefaultValue;
                }
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum TextWrapping { Wrap = 2, NoWrap = 1 }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum MessageBoxButton { OK, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Size
    {
        /// <summary>
        /// Negative sizes are accepted here, while Silverlight's Size throws ArgumentException for
        /// a negative width or height.
        /// </summary>
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this()
        {
            TimeSpan = timeSpan;
            HasTimeSpan = true;
        }

        public static Duration Automatic
        {
            get { return new Duration(); }
        }

        public bool HasTimeSpan { get; private set; }
        public TimeSpan TimeSpan { get; private set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            // pathParameters are dropped, so a placeholder such as "(0)" stays as text, unlike
            // Silverlight, which fills it from these parameters.
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>The property's name: "(UIElement.Opacity)" gives "Opacity".</summary>
        internal string Name
        {
            get
            {
                string name = Path.Trim('(', ')');
                return name.Substring(name.LastIndexOf('.') + 1);
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }

        internal bool IsHandled { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>The host prints the box; it is answered OK.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // This returns at once, while the phone's message box blocks the calling thread until
            // the user closes it.
            PhoneStandIn.Device.Report("message box: " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class Deployment
    {
        private static readonly Deployment Instance = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return Instance; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }

    internal static class Invariant
    {
        internal static double Number(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
