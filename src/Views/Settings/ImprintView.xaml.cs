/*
 * Code-behind for the imprint settings page: the phone and email taps give the device a tel: or
 * mailto: URI to open, and the back arrow reuses HandleBackPress, which goes to SettingsView.
 */
using System;
using GalaSoft.MvvmLight;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObnoLin.Services;
using ObnoLin.ViewModels;

using ObnoLin.Controls;

namespace ObnoLin.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImprintView : NavContentView
    {        

		public ImprintView()
        {            
            InitializeComponent();
        }
		
		#region BASECLASS METHODS
		/// <summary>
		/// Handles the back press.
		/// </summary>
		/// <returns>Always true.</returns>
		public override bool HandleBackPress()
		{
			// Opens SettingsView explicitly by its type.
			NavigationService.Current.PushView(typeof(SettingsView));
			return true;
		}
		#endregion
		
		private void PhoneCallTapped(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("tel:+493012345678"));
		}

		private void EmailTapped(object sender, EventArgs e)
		{
            Device.OpenUri(new Uri("mailto:info@contact.example"));
        }





        void BackArrow_Tapped(object sender, EventArgs e)
        {
            // The tap follows the same path as a back press; the returned flag is ignored here.
            HandleBackPress();
        }
    }
}
