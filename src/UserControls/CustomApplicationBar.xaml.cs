using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VideoTrimmer.Device;

namespace VideoTrimmer.UserControls
{
    public partial class CustomApplicationBar : UserControl
    {
        #region Variables and Constants

        // Sizes and offsets
        private const int menuItemLandscapeInitialOffset = 250;
        /// <summary>
        /// Portrait items start 300 below their resting place and slide up to 0; landscape items
        /// start 250 to the right and slide left.
        /// </summary>
        private const int menuItemPortraitInitialOffset = 300;

        private const int menuItemFontSize = 32;

        // Sliding animation settings
        private const int menuItemSlidingDelayIncrement = 30;
        /// <summary>
        /// Item n (counting from 1) slides for n*100 ms and starts after n*30 ms, so the third item
        /// starts at 90 ms and ends at 390 ms.
        /// </summary>
        private const int menuItemSlidingDurationMultiplier = 100;

        // Menu sizes
        private const int gridHolderLandscapeWidth = 400;
        /// <summary>
        /// Used instead of 400 once any item text is wider than textLengthAfterWhichSizeGetsMax,
        /// giving long labels 144 more pixels.
        /// </summary>
        private const int gridHolderLandscapeMaxWidth = 544;
        private const int gridHolderLandscapeHeight = 72;
        private const int gridHolderPortraitWidth = 72;
        private const int gridHolderPortraitHeight = 450;

        /// <summary>
        /// Landscape closed offset: 400 - 72 = 328, which leaves only the 72-wide button strip on
        /// screen.
        /// </summary>
        private const int gridHolderLandscapeClosedOffset = 328; // GridHolder.Width - GridScroller.Width+ButtonGrid.Width/2;
        /// <summary>
        /// Same rule for the wide holder: 544 - 72 = 472.
        /// </summary>
        private const int gridHolderLandscapeClosedMaxOffset = 472; // Max GridHolder.Width - GridScroller.Width+ButtonGrid.Width/2;
        /// <summary>
        /// Portrait closed offset: 450 - 378 = 72 of the holder stays visible, the button row. It
        /// must match the TranslateY and the close and show targets in the XAML.
        /// </summary>
        private const int gridHolderPortraitClosedOffset = 378; // GridHolder.Height - GridScroller.Height+ButtonGrid.Height/2;

        private const int gridScrollerLandscapeWidth = 300;
        private const int gridScrollerLandscapeMaxWidth = 444;
        private const int gridScrollerLandscapeHeight = 480;

        private const int gridScrollerPortraitWidth = 450;
        private const int gridScrollerPortraitHeight = 378;

        // Button image position
        private Thickness menuItemMargin = new Thickness(0, 30, 0, 0);
        private Thickness imagePortraitMargin = new Thickness(0, 0, 24, 0);
        private Thickness imageLandscapeMargin = new Thickness(0, 24, 0, 0);
        private Thickness scrollerPortraitMargin = new Thickness(0, -22, 0, 0);

        private const int imageSettingPortraitRotationAngle = 90;
        /// <summary>
        /// Compared against a text's ActualWidth right after it is added, when the text may not be
        /// measured yet and can read 0.
        /// </summary>
        private const int textLengthAfterWhichSizeGetsMax = 290;

        // Font for the menu
        private FontFamily menuItemFont = new FontFamily("Segoe WP Light");

        // Landscape or Portrait size
        private bool isMaxWidthLandscapeSize = false;

        // Utility stuff for animation
        private Storyboard storyboardSliding = new Storyboard();

        // List of menu items
        private List<CustomApplicationBarMenuItem> itemsList = new List<CustomApplicationBarMenuItem>();

        // Animation completed events
        public event EventHandler OpenCompleted;
        public event EventHandler CloseCompleted;

        #endregion

        #region Properties

        //  Visible and open state
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Only changed by Open, Close and orientation changes, never by the close animation
        /// finishing, so it turns false as soon as closing starts.
        /// </summary>
        public bool IsOpen { get; private set; }

        public bool IsRightToLeft
        {
            // The direction is read from the Stack, so the setter and the landscape Stack margin
            // stay in step.
            get { return this.Stack.FlowDirection == FlowDirection.RightToLeft; }
            set
            {
                this.Stack.FlowDirection =
                    value ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }
        }

        // Return the menu items list
        public CustomApplicationBarMenuItem[] Items
        {
            // Returns a copy, so callers cannot add or remove items behind the visual Stack.
            get { return itemsList.ToArray(); }
        }

        #endregion

        #region Public Methods

        public CustomApplicationBar()
        {
            this.InitializeComponent();

            // Set visible
            IsVisible = true;
        }

        //  Adds a text item to the menu
        public void AddMenuItem(CustomApplicationBarMenuItem item)
        {
            // Add item to list
            itemsList.Add(item);

            // Create a wrapper item
            ListBoxItem wrapperItem = new ListBoxItem();

            // Tilt effect
            wrapperItem.SetValue(TiltEffect.IsTiltEnabledProperty, true);

            // Set margin of menu item from options
            item.TextItem.Margin = menuItemMargin;

            // Set render transform of menu item text
            TranslateTransform renderTransformMenuItem = new TranslateTransform();
            // Each text needs its own TranslateTransform; the slide-in code casts RenderTransform
            // to this type and sets X or Y on it.
            item.TextItem.RenderTransform = renderTransformMenuItem;

            // Set font of menu item
            item.TextItem.FontSize = menuItemFontSize;
            item.TextItem.FontFamily = menuItemFont;

            // Set the Text in the bar
            item.TextItem.Text = item.Text;

            // Handle Tap event of item
            wrapperItem.Tap += (sender, e) =>
            {
                // The lambda captures this item, so each wrapper calls only its own item.
                item.OnClick();
            };

            // Add it to the wrapper
            wrapperItem.Content = item.TextItem;

            // Add this item to Stack
            Stack.Children.Add(wrapperItem);

            // Max width for menu landscape resolution
            if ((int)item.TextItem.ActualWidth > textLengthAfterWhichSizeGetsMax)
            {
                // The flag is only ever set, never cleared, and it takes effect at the next
                // orientation change.
                isMaxWidthLandscapeSize = true;
            }
        }
        
        // Adds a text item to the menu with a description
        public void AddMenuItem(CustomApplicationBarMenuItem item, string description)
        {
            // Add item to list
            itemsList.Add(item);

            // Create a wrapper item
            ListBoxItem wrapperItem = new ListBoxItem();

            // Tilt effect
            wrapperItem.SetValue(TiltEffect.IsTiltEnabledProperty, true);

            // Set margin of menu item from options
            item.TextItem.Margin = menuItemMargin;

            // Set render transform of menu item text
            TranslateTransform renderTransformMenuItem = new TranslateTransform();
            // Each text needs its own TranslateTransform; the slide-in code casts RenderTransform
            // to this type and sets X or Y on it.
            item.TextItem.RenderTransform = renderTransformMenuItem;

            // Set font of menu item
            item.TextItem.FontSize = menuItemFontSize;
            item.TextItem.FontFamily = menuItemFont;

            // Set the Text in the bar
            item.TextItem.Text = item.Text;

            // Handle Tap event of item
            wrapperItem.Tap += (sender, e) =>
            {
                item.OnClick();
            };
            
            // Add it to the wrapper
            wrapperItem.Content = item.TextItem;

            // Add this item to Stack
            Stack.Children.Add(wrapperItem);

            // Max width for menu landscape resolution
            if ((int)item.TextItem.ActualWidth > textLengthAfterWhichSizeGetsMax)
            {
                // The flag is only ever set, never cleared, and it takes effect at the next
                // orientation change.
                isMaxWidthLandscapeSize = true;
            }
        }

        /// <summary>
        /// Rebuilds the layout and points every animation at the new axis. Any state it resets to
        /// closed is snapped into place without animation. Only PortraitUp and the two landscape
        /// orientations are handled; other values leave the layout unchanged.
        /// </summary>
        public void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            // Set status to close
            IsOpen = false;

            // Landscape orientation
            if (e.Orientation == PageOrientation.LandscapeLeft
                || e.Orientation == PageOrientation.LandscapeRight)
            {
                // Image position
                imageSetting.HorizontalAlignment = HorizontalAlignment.Left;
                imageSettingTrnasform.Rotation = 0;
                imageSetting.Margin = imageLandscapeMargin;

                // Grid holder
                GridHolder.Width = isMaxWidthLandscapeSize ? gridHolderLandscapeMaxWidth
                                                           : gridHolderLandscapeWidth;
                GridHolder.Height = gridHolderLandscapeHeight;
                GridHolder.VerticalAlignment = VerticalAlignment.Top;

                // Set grid holder transform
                if (!IsVisible)
                {
                    // When hidden, the bar is moved right by its full width, which puts it fully
                    // off screen.
                    GridHolderTransform.TranslateX = GridHolder.Width;
                }
                else
                {
                    GridHolderTransform.TranslateX = isMaxWidthLandscapeSize ? gridHolderLandscapeClosedMaxOffset
                                                                             : gridHolderLandscapeClosedOffset;
                }
                // Clears the portrait offset so it does not add to the X slide.
                GridHolderTransform.TranslateY = 0;

                // Grid scroller
                GridScroller.VerticalAlignment = VerticalAlignment.Top;
                GridScroller.Height = gridScrollerLandscapeHeight;
                GridScroller.Width = isMaxWidthLandscapeSize ? gridScrollerLandscapeMaxWidth
                                                             : gridScrollerLandscapeWidth;
                // Clears the portrait -22 top margin.
                Scroller.Margin = new Thickness(0);

                // Stack
                Stack.Margin = IsRightToLeft ? new Thickness(0, 0, 30, 0) : new Thickness(0);

                ButtonGrid.HorizontalAlignment = HorizontalAlignment.Left;

                // Open animation
                StoryboardOpen.Stop();
                // In landscape the bar slides along X and the size keyframe changes Height. The
                // storyboards are stopped first so their current values are released before they
                // are pointed at the new axis.
                Storyboard.SetTargetProperty(AnimationOpen, new PropertyPath("TranslateX"));
                Storyboard.SetTargetProperty(GridHolderSizeAnimationOpen, new PropertyPath("Height"));

                // Close animation
                StoryboardClose.Stop();
                Storyboard.SetTargetProperty(AnimationClose, new PropertyPath("TranslateX"));
                Storyboard.SetTargetProperty(GridHolderSizeAnimationClose, new PropertyPath("Height"));

                // Show animation
                StoryboardShow.Stop();
                Storyboard.SetTargetProperty(AnimationShow, new PropertyPath("TranslateX"));

                // Hide animation
                StoryboardHide.Stop();
                Storyboard.SetTargetProperty(AnimationHide, new PropertyPath("TranslateX"));

                // Set animations destination
                AnimationClose.To = isMaxWidthLandscapeSize ? gridHolderLandscapeClosedMaxOffset
                                                            : gridHolderLandscapeClosedOffset;
                AnimationShow.To = isMaxWidthLandscapeSize ? gridHolderLandscapeClosedMaxOffset
                                                           : gridHolderLandscapeClosedOffset;
                // Read after Width is set above, so it hides by the width used in this
                // orientation.
                AnimationHide.To = GridHolder.Width;
            }
            // Protrait orientation
            else if (e.Orientation == PageOrientation.PortraitUp)
            {
                // Image position
                imageSetting.HorizontalAlignment = HorizontalAlignment.Right;
                imageSettingTrnasform.Rotation = imageSettingPortraitRotationAngle;
                imageSetting.Margin = imagePortraitMargin;

                // Grid holder
                GridHolder.Width = gridHolderPortraitWidth;
                GridHolder.Height = gridHolderPortraitHeight;
                GridHolder.VerticalAlignment = VerticalAlignment.Bottom;

                // Set grid holder transform
                GridHolderTransform.TranslateX = 0;
                if (!IsVisible)
                {
                    // 450 is the full holder height, so a hidden bar sits entirely below the
                    // screen.
                    GridHolderTransform.TranslateY = gridHolderPortraitHeight;
                }
                else
                {
                    GridHolderTransform.TranslateY = gridHolderPortraitClosedOffset;
                }

                // Grid scroller
                GridScroller.VerticalAlignment = VerticalAlignment.Bottom;
                GridScroller.Height = gridScrollerPortraitHeight;
                GridScroller.Width = gridScrollerPortraitWidth;

                Scroller.Margin = scrollerPortraitMargin;

                ButtonGrid.HorizontalAlignment = HorizontalAlignment.Right;

                // Open animation
                StoryboardOpen.Stop();
                Storyboard.SetTargetProperty(AnimationOpen, new PropertyPath("TranslateY"));
                Storyboard.SetTargetProperty(GridHolderSizeAnimationOpen, new PropertyPath("Width"));

                // Close animation
                StoryboardClose.Stop();
                Storyboard.SetTargetProperty(AnimationClose, new PropertyPath("TranslateY"));
                Storyboard.SetTargetProperty(GridHolderSizeAnimationClose, new PropertyPath("Width"));

                // Show animation
                StoryboardShow.Stop();
                Storyboard.SetTargetProperty(AnimationShow, new PropertyPath("TranslateY"));

                // Hide animation
                StoryboardHide.Stop();
                Storyboard.SetTargetProperty(AnimationHide, new PropertyPath("TranslateY"));

                // Set animations destination
                AnimationClose.To = gridHolderPortraitClosedOffset;
                AnimationShow.To = gridHolderPortraitClosedOffset;
                AnimationHide.To = gridHolderPortraitHeight;
            }
        }

        // Open the menu
        public void Open()
        {
            if (!IsOpen)
            {
                // Enable Scrolling on open only if it exceeds the viewport height
                if (Stack.ActualHeight > Scroller.ViewportHeight)
                {
                    // Scrolling is only enabled when the items are taller than the viewport, so a
                    // short list does not fight the tap gestures.
                    Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
                else
                {
                    Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }

                // Pause any open or close animation
                StoryboardClose.Pause();
                // Pausing first lets Begin restart cleanly when the user taps again during a
                // running close.
                StoryboardOpen.Pause();

                // Set items position for animation
                MenuItemsSetInitialPositionBeforeAnimation();

                // Animation open
                StoryboardOpen.Begin();
                // The items are moved to their start offsets before the slide begins, otherwise
                // they would flash in their final place.
                MenuItemsSlide();

                // Set status to open
                IsOpen = true;
            }
        }

        // Close the menu
        public void Close()
        {
            if (IsOpen)
            {
                // Pause any open or close animation
                StoryboardClose.Pause();
                StoryboardOpen.Pause();

                // Animation close
                StoryboardClose.Begin();

                // Set status to close
                IsOpen = false;
            }
        }

        // Show the menu
        public void Show()
        {
            if (IsVisible == false)
            {
                // Pause any hide animation
                StoryboardHide.Pause();

                // Animation show
                StoryboardShow.Begin();

                // Set visible
                IsVisible = true;
            }
        }

        // Hide the menu
        public void Hide()
        {
            if (IsVisible)
            {
                // Pause any show animation
                StoryboardShow.Pause();

                // Animation hide
                StoryboardHide.Begin();

                // Set hidden
                IsVisible = false;
            }
        }

        #endregion

        #region Private Methods

        // Set initial position of items
        private void MenuItemsSetInitialPositionBeforeAnimation()
        {
            // Reset to the top so the first items are the ones seen sliding in.
            Scroller.ScrollToVerticalOffset(0);

            // Page controls elements
            foreach (ListBoxItem wrapperItem in Stack.Children)
            {
                TextBlock item = wrapperItem.Content as TextBlock;

                if (Screen.IsLandscape)
                {
                    (item.RenderTransform as TranslateTransform).X = menuItemLandscapeInitialOffset;
                    (item.RenderTransform as TranslateTransform).Y = 0;
                }
                else
                {
                    (item.RenderTransform as TranslateTransform).X = 0;
                    (item.RenderTransform as TranslateTransform).Y = menuItemPortraitInitialOffset;
                }
            }

        }

        // Sliding animation for menu items
        private void MenuItemsSlide()
        {
            // Stops and clear the previous sliding animation
            storyboardSliding.Stop();
            // The shared storyboard is rebuilt on each open; without clearing it, animations from
            // earlier opens would pile up.
            storyboardSliding.Children.Clear();            

            // Delay increment value
            int delay = menuItemSlidingDelayIncrement;
            // The slide time grows with the item's position (1, 2, 3...), so later items take
            // longer.
            int duration = 1;

            // Page controls elements
            foreach (ListBoxItem wrapperItem in Stack.Children)
            {
                TextBlock item = wrapperItem.Content as TextBlock;

                // Create animation
                DoubleAnimation itemAnimationSlide = new DoubleAnimation();
                itemAnimationSlide.From = (Screen.IsLandscape ?
                                          menuItemLandscapeInitialOffset : menuItemPortraitInitialOffset);
                itemAnimationSlide.To = 0;
                itemAnimationSlide.Duration = new Duration(TimeSpan.FromMilliseconds(
                                              menuItemSlidingDurationMultiplier * duration));
                itemAnimationSlide.BeginTime = new TimeSpan(0, 0, 0, 0, delay);

                // Easing function
                PowerEase ease = new PowerEase();
                ease.EasingMode = EasingMode.EaseOut;
                itemAnimationSlide.EasingFunction = ease;

                delay += menuItemSlidingDelayIncrement;

                // Set animation properties
                Storyboard.SetTarget(itemAnimationSlide, item.RenderTransform);
                if (Screen.IsLandscape)
                {
                    Storyboard.SetTargetProperty(itemAnimationSlide, new PropertyPath("X"));
                }
                else
                {
                    Storyboard.SetTargetProperty(itemAnimationSlide, new PropertyPath("Y"));
                }

                storyboardSliding.Children.Add(itemAnimationSlide);

                duration++;
            }

            // Start of animation menu items sliding
            storyboardSliding.Begin();
        }

        #endregion

        #region Button Event Handlers

        // Menu tapped
        private void MenuButton_tap(object sender, RoutedEventArgs e)
        {
            if (IsOpen)
            {
                this.Close();
            }
            else
            {
                this.Open();
            }
        }

        // Tap grabber tapped
        void TapGrabber_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (IsOpen)
            {
                this.Close();
            }
        }

        #endregion

        #region Animation Event Handlers
        
        // On StoryboardOpen completed
        void StoryboardOpen_Completed(object sender, EventArgs e)
        {
            if (OpenCompleted != null)
            {
                // Fire the event
                this.OpenCompleted(this, new EventArgs());
            }
        }

        // On StoryboardClose completed
        void StoryboardClose_Completed(object sender, EventArgs e)
        {
            if (CloseCompleted != null)
            {
                // Fire the event
                this.CloseCompleted(this, new EventArgs());
            }
        }
        #endregion

    }
}
