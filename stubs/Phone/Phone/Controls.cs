/*
 * Stand-in for the phone's own controls (Microsoft.Phone.Controls: Pivot, LongListSelector), the
 * two toolkit pieces the app names (TiltEffect, ThemeManager) and the system tray
 * (Microsoft.Phone.Shell.SystemTray). LongListSelector builds its items from its templates;
 * ThemeManager holds the phone's theme resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    [ContentProperty("Items")]
    public class Pivot : Control
    {
        private readonly UIElementCollection _items;

        public Pivot()
        {
            _items = new UIElementCollection(this);
        }

        public UIElementCollection Items
        {
            get { return _items; }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _items; }
        }
    }

    public class PivotItem : ContentControl
    {
    }

    /// <summary>Builds one element per item (and a header per group when grouping) from its templates.</summary>
    public class LongListSelector : Control
    {
        private readonly UIElementCollection _realized;

        public LongListSelector()
        {
            _realized = new UIElementCollection(this);
        }

        public IList ItemsSource { get { return Get<IList>(); } set { Set(value); Realize(); } }
        public DataTemplate ItemTemplate { get { return Get<DataTemplate>(); } set { Set(value); Realize(); } }
        public DataTemplate GroupHeaderTemplate { get { return Get<DataTemplate>(); } set { Set(value); Realize(); } }
        public bool IsGroupingEnabled { get { return Get<bool>(); } set { Set(value); Realize(); } }

        // The item or group last scrolled into view
        private object _scrolledTo;

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _realized; }
        }

        /// <summary>
        /// In this stub, ScrollTo only records the item for ToString, whereas the phone's
        /// LongListSelector brings the item into view.
        /// </summary>
        public void ScrollTo(object item)
        {
            _scrolledTo = item;
        }

        public override string ToString()
        {
            return ItemsSource == null ? "no items" : ItemsSource.Count + " items, at item " + (ItemsSource.IndexOf(_scrolledTo) + 1);
        }

        /// <summary>
        /// In this stub, every item gets an element at once and each property set rebuilds them
        /// all, unlike the phone's LongListSelector, which realizes elements only near the visible
        /// area.
        /// </summary>
        private void Realize()
        {
            _realized.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (object entry in ItemsSource)
            {
                if (IsGroupingEnabled)
                {
                    Add(GroupHeaderTemplate, entry);
                    foreach (object item in (IEnumerable)entry)
                    {
                        Add(ItemTemplate, item);
                    }
                }
                else
                {
                    Add(ItemTemplate, entry);
                }
            }
        }

        private void Add(DataTemplate template, object item)
        {
            var element = template == null ? null : template.LoadContent() as FrameworkElement;
            if (element != null)
            {
                _realized.Add(element);
                element.DataContext = item;
            }
        }
    }

    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), null);

        /// <summary>
        /// In this stub the flag is only stored, while the toolkit's TiltEffect makes enabled
        /// controls tilt when touched.
        /// </summary>
        public static void SetIsTiltEnabled(DependencyObject source, bool value)
        {
            source.SetValue(IsTiltEnabledProperty, value);
        }
    }

    /// <summary>The phone's theme resources; the light theme until ToDarkTheme.</summary>
    public static class ThemeManager
    {
        internal static readonly ResourceDictionary Theme = new ResourceDictionary();

        static ThemeManager()
        {
            Theme["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            Theme["PhoneFontFamilySemiLight"] = new FontFamily("Segoe WP SemiLight");
            Theme["PhoneFontSizeNormal"] = 20.0;
            Theme["PhoneFontSizeMedium"] = 22.0;
            Theme["PhoneFontSizeLarge"] = 32.0;
            Theme["PhoneFontSizeExtraLarge"] = 42.0;
            Theme["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1B, 0xA1, 0xE2));
            SetColors(Colors.Black, Colors.White, Color.FromArgb(255, 0xDD, 0xDD, 0xDD), Color.FromArgb(0x66, 0, 0, 0));
        }

        public static void ToDarkTheme()
        {
            SetColors(Colors.White, Colors.Black, Color.FromArgb(255, 0x1F, 0x1F, 0x1F), Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF));
        }

        private static void SetColors(Color foreground, Color background, Color chrome, Color subtle)
        {
            Theme["PhoneForegroundBrush"] = new SolidColorBrush(foreground);
            Theme["PhoneBackgroundBrush"] = new SolidColorBrush(background);
            Theme["PhoneChromeBrush"] = new SolidColorBrush(chrome);
            Theme["PhoneSubtleBrush"] = new SolidColorBrush(subtle);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), null);

        /// <summary>
        /// Here the flag is only stored, whereas on the phone it shows or hides the status bar at
        /// the top of the page.
        /// </summary>
        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
        }
    }
}
