/*
 * Tappable view with a text label and an icon that raises Clicked on tap only while enabled. Both
 * Active and IsEnabled write Opacity (1.0 or 0.5), so whichever changed last decides how bright it
 * looks.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using ObnoLin.Utility;

namespace ObnoLin.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppBarButton : ContentView
	{
		string imageName;
		bool active;

		public string Text
		{
			get
			{
				return lblText.Text;
			}
			set
			{
				lblText.Text = value;
			}
		}

		public string Image
		{
			get
			{
				return imageName;
			}
			set
			{
				// Only a new name reloads the icon; setting the same name again keeps the current
				// source.
				if (imageName != value)
				{
					imageName = value;
					LoadImage();
				}
			}
		}

		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				active = value;
				Opacity = active ? 1.0f : 0.5f;
			}
		}

		public event EventHandler Clicked;

		public AppBarButton()
		{
			InitializeComponent();
			// Starts inactive, so a new button shows at half opacity.
			Active = false;

			var gestureReco = new TapGestureRecognizer ();
			gestureReco.Tapped += Tap_Tapped;
			GestureRecognizers.Add (gestureReco);
		}

		private void Tap_Tapped (object sender, EventArgs e)
		{
            if (IsEnabled)
            {
                Clicked?.Invoke(this, e);
            }
		}

	    private void LoadImage()
		{
			imgIcon.Source = ImageResourceExtension.LoadImage(imageName);
		}

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "IsEnabled")
            {
                // This can override the dimming set by Active, for example making an inactive
                // button fully opaque when it is re-enabled.
                Opacity = IsEnabled ? 1.0f : 0.5f;
            }
        }
    }
}
