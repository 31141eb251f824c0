/*
 * Stand-in for Silverlight for Windows Phone's touch input (System.Windows.Input): the event
 * arguments the host hands to the app's handlers when it taps or drags an element.
 */
using System;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return IsHandled; } set { IsHandled = value; } }

        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _position;

        internal MouseEventArgs(Point position)
        {
            _position = position;
        }

        /// <summary>The host gives one position: where the finger is along the element's container.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return _position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point position) : base(position)
        {
        }

        public bool Handled { get { return IsHandled; } set { IsHandled = value; } }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return IsHandled; } set { IsHandled = value; } }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return IsHandled; } set { IsHandled = value; } }
    }
}
