/*
 * Page code-behind that passes close, playback and seek-bar events to the MaxiPlayerViewModel in
 * its binding context, after loading that view model with the page itself.
 */
using System;
using Xamarin.Forms;
using ObnoLin.ViewModels;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaxiPlayerModal : ContentPage
	{
		public MaxiPlayerModal ()
		{
			InitializeComponent ();

			(this.BindingContext as MaxiPlayerViewModel).Load (this);
		}

		async void CloseModal_Tapped (object sender, EventArgs e)
		{
			try{
				await Application.Current.MainPage.Navigation.PopModalAsync (true);
			}catch{
			}
		}

		void PlaybackButton_Tapped (object sender, EventArgs e)
		{
			(this.BindingContext as MaxiPlayerViewModel).TogglePlayback ();
		}

		void seekbar_ValueChanged (object sender, ValueChangedEventArgs e)
		{
			(this.BindingContext as MaxiPlayerViewModel).Seek((int) e.NewValue);
		}

		public void SetSeekBarValue(int value)
		{
			// Unhooking the handler first stops a value set from code from firing ValueChanged and
			// calling Seek on the view model again.
			seekBar.ValueChanged -= seekbar_ValueChanged;
			seekBar.Value = value;
			seekBar.ValueChanged += seekbar_ValueChanged;
		}

		public double GetSeekBarValue()
		{
			return seekBar.Value;
		}

	}
}
