/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadDialog : ContentView
    {
        public DownloadDialog()
        {
            // Builds the elements declared in the XAML; they are not set up until this runs.
            InitializeComponent();
        }
    }
}
