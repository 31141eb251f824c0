/*
 * Stand-in for Silverlight's controls (System.Windows.Controls) as the app's XAML and code use
 * them: properties store their values and children know their parent; nothing is measured or
 * drawn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>Children that are told their parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            // An element that already has a parent is silently moved here, while Silverlight
            // throws InvalidOperationException when the element is already the child of another
            // element.
            item.VisualParent = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            this[index].VisualParent = null;
            item.VisualParent = _owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].VisualParent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                item.VisualParent = null;
            }
            base.ClearItems();
        }
    }

    public class Control : FrameworkElement
    {
        /// <summary>
        /// These values are not inherited from parent elements the way Silverlight's Foreground,
        /// FontSize and FontFamily are, and an unset FontSize reads 0 here instead of Silverlight's
        /// nonzero default.
        /// </summary>
        public Brush Background { get { return Get<Brush>(); } set { Set(value); } }
        public Brush Foreground { get { return Get<Brush>(); } set { Set(value); } }
        public double FontSize { get { return Get<double>(); } set { Set(value); } }
        public FontFamily FontFamily { get { return Get<FontFamily>(); } set { Set(value); } }
        public bool IsEnabled { get { return Get(true); } set { Set(value); } }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>(); }
            set
            {
                Adopt(this, Content as UIElement, value as UIElement);
                Set(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Content is UIElement ? new[] { (UIElement)Content } : Enumerable.Empty<UIElement>(); }
        }

        internal static void Adopt(UIElement owner, UIElement old, UIElement child)
        {
            if (old != null)
            {
                old.VisualParent = null;
            }
            if (child != null)
            {
                child.VisualParent = owner;
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return Get<UIElement>(); }
            set
            {
                ContentControl.Adopt(this, Content, value);
                Set(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Content != null ? new[] { Content } : Enumerable.Empty<UIElement>(); }
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        public Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        public Brush Background { get { return Get<Brush>(); } set { Set(value); } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _children; }
        }
    }

    public class Grid : Panel
    {
        private static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        private static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        private static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), null);
        private static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), null);

        private readonly Collection<RowDefinition> _rows = new Collection<RowDefinition>();
        private readonly Collection<ColumnDefinition> _columns = new Collection<ColumnDefinition>();

        public Collection<RowDefinition> RowDefinitions { get { return _rows; } }
        public Collection<ColumnDefinition> ColumnDefinitions { get { return _columns; } }

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get { return Get<Orientation>(); } set { Set(value); } }
    }

    public class Canvas : Panel
    {
    }

    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public string Text { get { return Get(""); } set { Set(value ?? ""); } }
        public Brush Foreground { get { return Get<Brush>(); } set { Set(value); } }
        public double FontSize { get { return Get<double>(); } set { Set(value); } }
        public FontFamily FontFamily { get { return Get<FontFamily>(); } set { Set(value); } }
        public TextWrapping TextWrapping { get { return Get(TextWrapping.NoWrap); } set { Set(value); } }
    }

    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get { return Get<ImageSource>(); } set { Set(value); } }
        public Stretch Stretch { get { return Get(Stretch.Uniform); } set { Set(value); } }
    }

    public sealed class ProgressBar : Control
    {
        public double Minimum { get { return Get<double>(); } set { Set(value); } }
        public double Maximum { get { return Get(100.0); } set { Set(value); } }
        public double Value { get { return Get<double>(); } set { Set(value); } }
        public bool IsIndeterminate { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// Silverlight's ProgressBar gives its type name from ToString; this stub gives a line
        /// describing its state instead.
        /// </summary>
        public override string ToString()
        {
            return IsIndeterminate ? "progress busy" : "progress " + Value;
        }
    }

    public sealed class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return Get(ScrollBarVisibility.Visible); } set { Set(value); } }
        public double VerticalOffset { get { return Get<double>(); } private set { Set(value); } }

        public double ViewportHeight
        {
            get { return ActualHeight; }
        }

        public void ScrollToVerticalOffset(double offset)
        {
            // The offset is stored as given, with no clamping to the scrollable range and no
            // layout pass, unlike Silverlight.
            VerticalOffset = offset;
        }
    }

    public class ListBoxItem : ContentControl
    {
    }
}
