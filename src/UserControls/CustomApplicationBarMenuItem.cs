/*
 * A menu entry built around one TextBlock: Text, TextForground and TextIsHitTestable read and
 * write that block's text, foreground brush and hit-test visibility, and TextItem hands out the
 * block itself. Clicked is raised only when a caller invokes OnClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VideoTrimmer.UserControls
{
    public class CustomApplicationBarMenuItem
    {
        private TextBlock textItem = new TextBlock();

        public string Text
        {
            get { return textItem.Text; }
            set { textItem.Text = value; }
        }

        public event EventHandler Clicked;

        public TextBlock TextItem { get { return textItem; } }

        public Brush TextForground
        {
            get { return textItem.Foreground; }
            set { textItem.Foreground = value; }
        }

        public bool TextIsHitTestable
        {
            get { return textItem.IsHitTestVisible; }
            set { textItem.IsHitTestVisible = value; }
        }

        /// <summary>
        /// With no subscribers this does nothing; otherwise each handler gets this entry as sender
        /// and fresh, empty EventArgs.
        /// </summary>
        public void OnClick()
        {
            if (Clicked != null)
            {
                Clicked(this, new EventArgs());
            }
        }
    }
}
