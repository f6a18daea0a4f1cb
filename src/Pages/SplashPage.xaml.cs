/*
 * Replaces the app's main page with a NavPage, loads the audio file store, sets the bottom bar,
 * then chooses the first view.
 */
using System;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Views;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using System.Net.Http;
using ObnoLin.Services;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Controls;

namespace ObnoLin.Pages
{
	public partial class SplashPage : ContentPage
	{
		public SplashPage()
		{
			InitializeComponent();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			StartApp();
		}

		public async void StartApp()
		{
			Application.Current.MainPage = new NavPage();

			var audioFS = SimpleIoc.Default.GetInstance<IAudioFileService>();
			// Load is awaited so that the IsMusicAvailable check below sees the loaded data.
			await audioFS.Load();

			await NavigationService.Current.SetBottomAppBar(new BotNavBar());

			// A launch URI takes precedence and opens the scanner. Without one, the music library
			// is shown when music is available, and otherwise the feeds.
			if (!string.IsNullOrEmpty(LaunchUriService.LaunchUri))
			{
				await NavigationService.Current.SetView(new ScannerView(LaunchUriService.LaunchUri));
			}
			else
			{
				if (audioFS.IsMusicAvailable())
				{
					await NavigationService.Current.SetView(new MusicLibraryView());
				}
				else
				{
					await NavigationService.Current.SetView(new FeedsView());
				}
			}
		}
	}
}
