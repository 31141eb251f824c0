using Microsoft.Phone.Controls;
using System;
using System.Windows;

namespace VideoTrimmer.Device
{
    /// <summary>
    /// Reports sizes in the current orientation, with width and height swapped in landscape.
    /// </summary>
    public static class Screen
    {
        // Current device screen width
        public static double Width
        {
            get
            {
                return Size.Width;
            }
        }

        // Current device screen height
        public static double Height
        {
            get
            {
                return Size.Height;
            }
        }

        // Current device screen size
        public static Size Size
        {
            get
            {
                // The host content always reports portrait values, hence the swap below.
                double height = Application.Current.Host.Content.ActualHeight;
                double width = Application.Current.Host.Content.ActualWidth;

                // Remember to check landscape status first!
                if (IsLandscape)
                {
                    // Swap height and width
                    height = Application.Current.Host.Content.ActualWidth;
                    width = Application.Current.Host.Content.ActualHeight;
                }

                return new Size(width, height);
            }
        }

        // Screen resolution, currently this method only detects WVGA, WXGA, 720p
        public static Size DisplayResolution
        {
            get
            {
                // Resolution WVGA (480x800) & Scale factor 100
                if (Application.Current.Host.Content.ActualHeight == 800 && Application.Current.Host.Content.ScaleFactor == 100)
                {
                    // ScaleFactor 160 maps to 768x1280 and every other factor falls through to
                    // 720x1280, so an unknown factor is reported as 720p.
                    return new Size(800, 480);
                }
                // Resolution WXGA (768x1280) & Scale factor 160
                else if (Application.Current.Host.Content.ScaleFactor == 160)
                {
                    return new Size(1280, 768);
                }
                // Resolution 720p (720x1280) & Scale factor 150
                else
                {
                    return new Size(1280, 720);
                }
            }
        }

        // Current orientation, any orientation
        public static PageOrientation Orientation
        {
            get
            {
                PageOrientation orientation = PageOrientation.None;

                try
                {
                    // Before the frame exists, or when the root visual is not a
                    // PhoneApplicationFrame, None is returned, so neither IsLandscape nor
                    // IsPortrait is true.
                    if (Application.Current.RootVisual != null)
                    {
                        orientation = (Application.Current.RootVisual as PhoneApplicationFrame).Orientation;
                    }
                }
                catch (NullReferenceException) { }

                return orientation;
            }
        }

        // Currently in landscape
        public static bool IsLandscape
        {
            // Reads Orientation up to three times, so the result could mix values if it changes
            // during the call.
            get { return Orientation == PageOrientation.Landscape || Orientation == PageOrientation.LandscapeLeft || Orientation == PageOrientation.LandscapeRight; }
        }

        // Currently in portrait
        public static bool IsPortrait
        {
            get { return Orientation == PageOrientation.Portrait || Orientation == PageOrientation.PortraitUp || Orientation == PageOrientation.PortraitDown; }
        }
    }
}
