/*
 * Code-behind for a settings page whose two tap handlers each create a fresh page and push it
 * through the shared NavigationService.Current, passing null as the second argument.
 */
namespace ObnoLin.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ObnoLin.Controls;
    using ObnoLin.Services;
    using ObnoLin.Views.Settings;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : NavContentView {
        public SettingsView() {
            // Loads the compiled XAML layout for this view.
            InitializeComponent();
        }

        private void AboutTapped(object sender, EventArgs args) {
            NavigationService.Current.PushView(new AboutView(), null);
        }

        private void ImprintTapped(object sender, EventArgs args) {
            NavigationService.Current.PushView(new ImprintView(), null);
        }
    }
}
