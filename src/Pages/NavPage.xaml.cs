/*
 * Hosts a page whose main content and bottom bar are swapped through two presenters, with a busy
 * overlay and a dialog overlay faded in and out above them. Dialogs are added on the main thread
 * and removed by HideDialogs. The back button closes open dialogs before handing the press to
 * NavigationService. The miniplayer stays attached only while the page is showing.
 */
using System;
using System.Threading.Tasks;
using ObnoLin.Controls;
using ObnoLin.Services;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ObnoLin.Pages
{
	public partial class NavPage : ContentPage
	{
		bool inTransition = false;
		/// <summary>
		/// Set when a dialog view is added and cleared as soon as HideDialogs starts, so back
		/// presses know whether to close dialogs.
		/// </summary>
		bool dialogOpen = false;

		public NavPage()
		{
			InitializeComponent();
		}

		public View Content
		{
			get { return contentPresenter.Content; }
			set
			{
				contentPresenter.Content = value;
			}
		}

		public View BottomAppBar
		{
			get { return bottomBarPresenter.Content; }
			set
			{
				bottomBarPresenter.Content = value;
			}
		}

		public bool InTransition
		{
			get { return inTransition; }
			set
			{
				// Raises the change only on a real change, so bindings are not refreshed by
				// repeated sets.
				if (value != inTransition)
				{
					inTransition = value;
					OnPropertyChanged("InTransition");
				}
			}
		}

		public async void SetIsBusy(bool isBusy, string busyText)
		{
			// The text is updated even when visibility is unchanged, so an overlay already showing
			// can change its message.
			lblBusyText.Text = busyText;

			if (busyGrid.IsVisible == isBusy)
				return;

			if (isBusy)
			{
				// Opacity is reset before showing, so the fade always starts from transparent.
				busyGrid.Opacity = 0;
				busyGrid.IsVisible = true;
				activityIndicator.IsRunning = true;

				await busyGrid.FadeTo(1.0, 250, Easing.CubicOut);
			}
			else
			{
				await busyGrid.FadeTo(0, 250, Easing.CubicOut);
				activityIndicator.IsRunning = false;
				busyGrid.IsVisible = false;
			}
		}

		public void ShowDialogView(View view, bool clearExisting = true)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				SetIsBusy(false, "");
				// With clearExisting false, the new view is stacked on dialogs already shown;
				// otherwise they fade out and are removed first.
				if (dialogOpen && clearExisting)
				{
					await HideDialogs();
				}

				dialogGrid.Opacity = 0;
				dialogGrid.IsVisible = true;
				dialogGrid.Children.Add(view);
				view.TranslationY = -100.0;

				dialogOpen = true;

				await Task.WhenAll(view.TranslateTo(0, 0, 250, Easing.CubicOut),
								   dialogGrid.FadeTo(1.0, 250, Easing.CubicOut));
			});
		}

		public async Task HideDialogs()
		{
			var tcs = new TaskCompletionSource<bool>();
			Device.BeginInvokeOnMainThread(async () =>
			{
				dialogOpen = false;
                await dialogGrid.FadeTo(0, 250);
				dialogGrid.IsVisible = false;
				dialogGrid.Children.Clear();
				tcs.TrySetResult(true);
			});
			// Awaiting the completion source lets callers wait until the fade and clearing on the
			// main thread have finished.
			await tcs.Task;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			miniplayer.Attach();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			miniplayer.Detach();
		}

		protected override bool OnBackButtonPressed()
		{
			if (dialogOpen)
			{
				HideDialogs();
				return true;
			}

			return NavigationService.Current.HandleBackPress();
		}
	}
}
