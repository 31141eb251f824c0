/*
 * Stand-in for Silverlight's media types (System.Windows.Media, .Imaging, System.Windows.Shapes):
 * brushes, colours, fonts and transforms only store their values; a bitmap knows its pixel size
 * from its PNG header, read from the file, the app's resources or the stream it was given.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get { return Get<Color>(); } set { Set(value); } }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>"#AARRGGBB", "#RRGGBB" or a name of <see cref="Colors"/>.</summary>
        internal static Color Parse(string text)
        {
            if (text.StartsWith("#"))
            {
                uint value = Convert.ToUInt32(text.Substring(1), 16);
                if (text.Length == 7)
                {
                    value |= 0xFF000000;
                }
                return FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            }
            var property = typeof(Colors).GetProperty(text);
            if (property == null)
            {
                throw new FormatException("Unknown colour " + text);
            }
            return (Color)property.GetValue(null);
        }

        public override string ToString()
        {
            return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class Transform : DependencyObject
    {
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get { return Get<double>(); } set { Set(value); } }
        public double CenterX { get { return Get<double>(); } set { Set(value); } }
        public double CenterY { get { return Get<double>(); } set { Set(value); } }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get { return Get<double>(); } set { Set(value); } }
        public double Y { get { return Get<double>(); } set { Set(value); } }
    }

    public sealed class CompositeTransform : Transform
    {
        public double TranslateX { get { return Get<double>(); } set { Set(value); } }
        public double TranslateY { get { return Get<double>(); } set { Set(value); } }
        public double Rotation { get { return Get<double>(); } set { Set(value); } }
    }

    public sealed class TimelineMarker : DependencyObject
    {
        public TimeSpan Time { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
    }

    public sealed class TimelineMarkerCollection : Collection<TimelineMarker>
    {
    }

    public class TimelineMarkerRoutedEventArgs : RoutedEventArgs
    {
        public TimelineMarker Marker { get; internal set; }
    }

    public delegate void TimelineMarkerRoutedEventHandler(object sender, TimelineMarkerRoutedEventArgs e);
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        private int? _width;
        private int? _height;

        public int PixelWidth
        {
            get { ReadSize(); return _width.Value; }
        }

        public int PixelHeight
        {
            get { ReadSize(); return _height.Value; }
        }

        /// <summary>
        /// Width and height come from the PNG IHDR at bytes 16 and 20, read big-endian. A JPEG, or
        /// any stream shorter than 24 bytes, gives 0 by 0 here, unlike Silverlight, which decodes
        /// both formats.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var header = new byte[24];
            int read = streamSource.Read(header, 0, header.Length);
            bool png = read == header.Length && header[1] == 'P' && header[2] == 'N' && header[3] == 'G';
            _width = png ? BigEndian(header, 16) : 0;
            _height = png ? BigEndian(header, 20) : 0;
        }

        /// <summary>Opens the image a URI names, when it has one.</summary>
        internal virtual Stream Open()
        {
            return null;
        }

        /// <summary>
        /// Here the size is read synchronously on the first read of PixelWidth or PixelHeight, and
        /// a bitmap with no URI reads an empty stream and gets 0 by 0. Silverlight's BitmapImage
        /// loads a URI source asynchronously and reports 0 until the image has opened.
        /// </summary>
        private void ReadSize()
        {
            if (_width.HasValue)
            {
                return;
            }
            using (Stream stream = Open() ?? new MemoryStream())
            {
                SetSource(stream);
            }
        }

        private static int BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        internal override Stream Open()
        {
            return UriSource == null ? null : Application.OpenContent(UriSource);
        }

        public override string ToString()
        {
            return UriSource != null ? UriSource.OriginalString : "image " + PixelWidth + "x" + PixelHeight;
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get { return Get<Brush>(); } set { Set(value); } }
    }

    public sealed class Rectangle : Shape
    {
    }

    public sealed class Ellipse : Shape
    {
    }
}
