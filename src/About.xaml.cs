using Microsoft.Phone.Controls;
using VideoTrimmer.Resources;

namespace VideoTrimmer.Views
{
    /// <summary>
    /// Shows the app's title, its version and the copyright line. The static texts are bound in
    /// the XAML; only the version needs the running assembly, so it is filled in here.
    /// </summary>
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();

            VersionText.Text = string.Format(AppResources.NLPVideoTrimmerAboutVersionTextblockText, Utils.GetApplicationVersion());
        }
    }
}
