/*
 * Acts as a short-lived page that reports a parsing failure and then leaves itself. A one-shot
 * DispatcherTimer started in the constructor shows the message built from the app's ParsingStatus.
 * It then removes the back-stack entry and goes back one further page, or terminates the app if no
 * earlier page remains. Navigation exceptions are swallowed.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;

namespace VideoTrimmer
{
    public partial class ParsingFailureMessageBox : PhoneApplicationPage
    {
        private DispatcherTimer dispatcherTimer;

        public ParsingFailureMessageBox()
        {
            InitializeComponent();

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // A one-second delay means the message and navigation run after construction rather
            // than inside the constructor.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            App app = App.Current;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                Utils.ShowParsingErrorMessage(app.ParsingStatus);

                try
                {
                    if (this.NavigationService.CanGoBack)
                    {
                        // This drops the page that navigated here, so the GoBack below lands one
                        // page earlier than it.
                        this.NavigationService.RemoveBackEntry();
                        if (this.NavigationService.CanGoBack)
                        {
                            this.NavigationService.GoBack();
                        }
                        else
                        {
                            App.Current.Terminate();
                        }
                    }
                }
                catch (System.Exception)
                { }
            });
            // Stopping on the first tick means the message is shown only once.
            dispatcherTimer.Stop();
        }

        private static void sleep(int ms)
        {
            new ManualResetEvent(false).WaitOne(ms);
        }
    }

}
