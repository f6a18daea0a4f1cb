/*
 * Shows a play or pause icon in one of two sizes and re-raises taps as its own Tapped event. Two
 * bindable booleans, IsPlaying and IsMaxiIcon, share one change callback that calls UpdateIcon.
 * UpdateIcon picks one of four lazily loaded image sources and assigns it to the icon element on
 * the main thread. The constructor calls UpdateIcon after InitializeComponent, so the icon element
 * exists before its source is set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaybackButton : ContentView
    {
        /// <summary>
        /// Defaults to false, so a new control shows the mini play icon.
        /// </summary>
        public static readonly BindableProperty IsPlayingProperty
            = BindableProperty.Create(
                "IsPlaying",
                typeof(bool),
                typeof(PlaybackButton),
                false,
                BindingMode.OneWay,
                null,
                Icon_PropertyChanged);

        public static readonly BindableProperty IsMaxiIconProperty
            = BindableProperty.Create(
                "IsMaxiIcon",
                typeof(bool),
                typeof(PlaybackButton),
                false,
                BindingMode.OneWay,
                null,
                Icon_PropertyChanged);

        /// <summary>
        /// Caches filled on first read by the properties below, so each image file is loaded at
        /// most once per control.
        /// </summary>
        ImageSource miniPlayImage;
        ImageSource miniPauseImage;
        ImageSource maxiPlayImage;
        ImageSource maxiPauseImage;

        ImageSource MiniPlayImage =>
            miniPlayImage ??
            (miniPlayImage = ImageSource.FromFile("ico_playbutton.png"));
        ImageSource MiniPauseImage =>
            miniPauseImage ??
            (miniPauseImage = ImageSource.FromFile("ico_pause_list_1.png"));
        ImageSource MaxiPlayImage =>
            maxiPlayImage ??
            (maxiPlayImage = ImageSource.FromFile("ico_playbutton_maxiplayer.png"));
        ImageSource MaxiPauseImage =>
            maxiPauseImage ??
            (maxiPauseImage = ImageSource.FromFile("ico_pause_maxiplayer.png"));

        public event EventHandler Tapped;

        public PlaybackButton()
        {
            InitializeComponent();
            UpdateIcon();
        }

        void Button_Tapped(object sender, EventArgs e)
        {
            // Raised with this control as sender rather than the inner element that was tapped.
            Tapped?.Invoke(this, e);
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }

        public bool IsMaxiIcon
        {
            get { return (bool)GetValue(IsMaxiIconProperty); }
            set { SetValue(IsMaxiIconProperty, value); }
        }

        static void Icon_PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PlaybackButton)bindable).UpdateIcon();
        }

        void UpdateIcon()
        {
            // Property values are read when the queued action runs, not when UpdateIcon is called.
            Device.BeginInvokeOnMainThread(() => { icon.Source = GetIcon(!IsPlaying, IsMaxiIcon); });
        }

        /// <summary>
        /// The icon shows the action a tap would take: IsPlaying true with IsMaxiIcon false gives
        /// isPlayIcon false, so MiniPauseImage.
        /// </summary>
        ImageSource GetIcon(bool isPlayIcon, bool isMaxiIcon)
        {
            if (isPlayIcon)
                return isMaxiIcon ? MaxiPlayImage : MiniPlayImage;

            return isMaxiIcon ? MaxiPauseImage : MiniPauseImage;
        }
    }
}
