/*
 * Code-behind for a compiled XAML view whose base class is NavContentView, aliased here as
 * ContentView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContentView = ObnoLin.Controls.NavContentView;

namespace ObnoLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : ContentView
    {
        public MainView()
        {
            // Builds the view's XAML element tree, so named elements are null until this call
            // runs.
            InitializeComponent();
        }
    }
}
