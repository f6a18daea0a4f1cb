/*
 * A settings subview where both the back press override and the back arrow tap push SettingsView
 * through the shared NavigationService instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Views.Settings
{
	using ObnoLin.Services;
    using ObnoLin.Controls;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : NavContentView
	{
		public AboutView()
		{
			InitializeComponent();
		}

        public override bool HandleBackPress()
        {
            NavigationService.Current.PushView(typeof(SettingsView), null, true);
            return true;
        }

        private void BackArrow_Tapped(object sender, System.EventArgs e)
        {
            // The arrow goes through the same override so both back paths navigate identically;
            // the returned flag is not needed here.
            HandleBackPress();
        }
	}
}
