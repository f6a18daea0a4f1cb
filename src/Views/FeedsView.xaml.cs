/*
 * Shows a genre-tabbed list of news entries and slides a detail panel over it when an entry is
 * picked. OnAppearing stores an optional genre argument, and DidAppear uses it to choose what the
 * shared feeds view model loads, falling back to "Pop" when nothing has loaded yet. Selecting an
 * entry runs ShowNewsDetails, and the back arrow or a back press reverses those animations through
 * HideNewsDetail.
 */
using System.Threading.Tasks;
using ObnoLin.Controls;
using ObnoLin.Models;
using ObnoLin.Services;
using ObnoLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FeedsView : NavContentView {
		private const uint translateDuration = 500;
		private string genreParameter;

		public FeedsView() {
			InitializeComponent();
		}

		public override void OnAppearing(object param = null) {
			// Reset on each appearance so a genre from an earlier navigation isn't reused when no
			// string is passed.
			genreParameter = null;
			if (param is string genre) {
				genreParameter = genre;
			}
		}

		public override async void DidAppear() {
			await Task.Delay(500);
			FeedsViewModel feedVM = App.ViewModelLocator.FeedsViewModel;
			// A passed genre that differs from the current one is loaded; otherwise the default
			// loads only while the list is empty, so returning keeps existing entries.
			if (!string.IsNullOrEmpty(genreParameter) && feedVM.CurrentGenre != genreParameter) {
				tabControl.LoadTabs(this.Bounds.Width);
				tabControl.SetActiveGenre(genreParameter);
				await feedVM.LoadGenre(genreParameter);
			} else if (feedVM.Entries.Count == 0) {
				tabControl.SetActiveGenre("Pop");
				await feedVM.Load();
			}
			if (NavigationService.Current.GetBottomAppBar() is BotNavBar bottomBar) {
				bottomBar.SetActiveButton(1);
			}
			feedVM.UpdateHeaderImage();
		}

		protected override void LayoutChildren(double x, double y, double width, double height) {
			// Runs on every layout pass, so tabs are rebuilt for the new width and the current
			// genre re-marked.
			tabControl.LoadTabs(base.Bounds.Width);
			tabControl.SetActiveGenre(App.ViewModelLocator.FeedsViewModel.CurrentGenre);
			base.LayoutChildren(x, y, width, height);
		}

		private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
			if (e.SelectedItem == null) {
				return;
			}
			FeedEntry entry = e.SelectedItem as FeedEntry;
			ShowNewsDetails(entry);
			// Clearing the selection lets the same entry be tapped again; the resulting null
			// selection returns early above.
			newsListView.SelectedItem = null;
		}

		private async void NewsTabControl_OnGenreSelected(string g) {
			await App.ViewModelLocator.FeedsViewModel.LoadGenre(g);
		}

		private void ShowNewsDetails(FeedEntry entry) {
			newsDetail.Load(entry);
			// Starts the panel past the container's right edge so it slides in.
			newsDetail.TranslationX = newsDetailContainer.Bounds.Right;
			newsDetail.Opacity = 0;
			newsDetail.IsVisible = true;
			backArrow.Opacity = 0;
			backArrow.IsVisible = true;
			newsDetail.FadeTo(1, 200);
			newsDetail.TranslateTo(0, 0, translateDuration, Easing.CubicOut);
			mainNewsContainer.ScaleTo(0.6f, translateDuration, Easing.CubicOut);
			mainNewsContainer.FadeTo(0, translateDuration);
			backArrow.FadeTo(1, 250, Easing.CubicOut);
			newsDetailContainer.InputTransparent = false;
		}

		private async Task HideNewsDetail() {
			await Task.WhenAll(
				newsDetail.TranslateTo(newsDetailContainer.Bounds.Right, 0, translateDuration, Easing.CubicOut),
				backArrow.FadeTo(0, 100, Easing.CubicOut),
				mainNewsContainer.ScaleTo(1, translateDuration, Easing.CubicOut),
				mainNewsContainer.FadeTo(1, translateDuration));
			// Hidden only after every animation finishes, so the slide-out stays visible.
			backArrow.IsVisible = false;
			newsDetail.IsVisible = false;
			newsDetailContainer.InputTransparent = true;
		}

		private async void BackArrow_Tapped(object sender, System.EventArgs e) {
			await HideNewsDetail();
		}

		public override bool HandleBackPress() {
			if (newsDetail.IsVisible) {
				// Not awaited: the press counts as handled at once while the panel animates out.
				HideNewsDetail();
				return true;
			}
			return false;
		}
	}
}
