/*
 * Runs a QR scanning screen. The camera reads only QR codes, and each code read is sorted by type:
 * a backside code carries a serial that must be paired with a numeric code typed into an overlay,
 * and an item code is sent to the scanner view model together with the saved serial and code.
 * Appearing starts or resumes the camera, refreshes the header prompt from the saved pair, and
 * replays a URL given to the constructor as if it had been scanned. Disappearing pauses the
 * camera. Result handling pauses analysis, and a dismissed dialog, a closed overlay or a
 * successful code entry restarts it through ActivateScanner.
 */
using ObnoLin;
using ObnoLin.Controls;
using ObnoLin.DependencyInterfaces;
using ObnoLin.Pages;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ObnoLin.Services;
using ObnoLin.ViewModels;
using ObnoLin.Services.SettingsService;
using System.Threading.Tasks;
using System;

namespace ObnoLin.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScannerView : NavContentView
	{
		const string scanBacksideText = "Scanne die Rückseite deines Kalenders";
		const string scanItemOrBacksideText = "Scanne dein Türchen oder die Rückseite eines anderen Kalenders";

		ScannerViewModel scanVM;
		ZXing.Net.Mobile.Forms.ZXingScannerView scanner;
		/// <summary>
		/// Current backside serial with its entered code; an empty Code means the serial was read
		/// but its code is not confirmed yet.
		/// </summary>
		QRCode backsideCode;
		string parameterUrl;
		ISettingsService settings;
		IPermissionCheck permissions;

		/// <summary>
		/// Set while a result is handled, so results arriving meanwhile are dropped.
		/// </summary>
		bool isBusy;
		string unlockedGenre;

		public ScannerView()
		{
			InitializeComponent();

			settings = SimpleIoc.Default.GetInstance<ISettingsService>();

			// Item scanning is offered only when both saved values are present; otherwise the
			// header asks for the backside first.
			if (!String.IsNullOrEmpty(settings.LastValidSerial) && !String.IsNullOrEmpty(settings.LastValidCode))
			{
				backsideCode = new QRCode(settings.LastValidSerial, settings.LastValidCode);
				lblHeader.Text = scanItemOrBacksideText;
			}
			else
			{
				lblHeader.Text = scanBacksideText;
			}

			scanVM = App.ViewModelLocator.ScannerViewModel;

			// The view model calls this back to show the news unlock dialog over this view.
			App.ViewModelLocator.ScannerViewModel.NewsUnlocked = NewsUnlocked;
		}

		async Task InitializeScanner()
		{
			// On a later appearance the existing scanner is resumed instead of being built again.
			if (scanner != null)
			{
				scanner.IsAnalyzing = true;
				scanner.IsScanning = true;
				return;
			}

			if (await CheckCameraPermission())
			{
				// The scanner must be created and added to the grid on the main thread; the
				// completion source lets callers wait until that has happened.
				TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

				Device.BeginInvokeOnMainThread(()=>
				{
					scanner = new ZXing.Net.Mobile.Forms.ZXingScannerView();

					scanner.Options = new MobileBarcodeScanningOptions
					{
						PossibleFormats = new System.Collections.Generic.List<BarcodeFormat> { BarcodeFormat.QR_CODE },
						TryHarder = true
					};

					scanner.OnScanResult += Scanner_OnScanResult;

					scannerGrid.Children.Add(scanner);
					scanner.IsScanning = true;
					scanner.IsAnalyzing = true;

					tcs.TrySetResult(true);
				});

				await tcs.Task;
			}
		}

		async Task<bool> CheckCameraPermission()
		{
			var perm = DependencyService.Get<IPermissionCheck>();

			var status = perm.HasPermission(PermissionType.Camera);

			// Only an existing grant skips the request; a refused request shows an explanatory
			// dialog and reports false.
			if (status == Permission.Accepted)
				return true;


			var result = await perm.RequestPermission(PermissionType.Camera);

			if (!result)
			{
				ShowCameraPermissionDialog();
				return false;
			}

			return true;
		}

		public ScannerView(string url) : this()
		{
			parameterUrl = url;
		}

		public override async void DidAppear()
		{	
			// Setup starts before the header refresh so the two overlap, and it is awaited before
			// the URL replay so the replay has a scanner to work with.
			var task = InitializeScanner();

			if (!String.IsNullOrEmpty(settings.LastValidSerial) && !String.IsNullOrEmpty(settings.LastValidCode))
			{
				backsideCode = new QRCode(settings.LastValidSerial, settings.LastValidCode);
				lblHeader.Text = scanItemOrBacksideText;
			}
			else
			{
				lblHeader.Text = scanBacksideText;
			}

			if(NavigationService.Current.GetBottomAppBar() is BotNavBar appbar)
			{
				appbar.SetActiveButton(2);
			}


			await task;
			if (parameterUrl != null)
			{
				// The URL text is parsed like a scanned payload and then cleared, so a later
				// appearance does not replay it.
				Scanner_OnScanResult(new Result(parameterUrl, null, null, BarcodeFormat.QR_CODE));
				parameterUrl = null;
			}
		}

		public override void OnDisappearing()
		{
			if(scanner != null)
			{
				scanner.IsScanning = false;
				scanner.IsAnalyzing = false;
			}
		}

		async void Scanner_OnScanResult(Result result)
		{
			// A null scanner does not block handling, because a null IsAnalyzing does not compare
			// equal to false.
			if (result == null || scanner?.IsAnalyzing == false || isBusy)
				return;
			
			isBusy = true;

			var readCode = new QRCode(result.Text);

			// Unknown codes are ignored and leave analysis running.
			if (readCode.Type != CodeType.Unknown)
			{
				if (scanner != null)
					scanner.IsAnalyzing = false;

				if(backsideCode == null && readCode.Type == CodeType.Item)
				{
					await ShowDialog("Scanne zuerst die Rückseite deines Kalenders bevor du eine Tür scannst.");
				}
				else if(backsideCode != null && readCode.Type == CodeType.Backside && readCode.Data == backsideCode.Data && !String.IsNullOrEmpty(backsideCode.Code))
				{
					await ShowDialog("Du hast die Rückseite bereits gescannt und kannst jetzt Türchen scannen.");
				}
				else if((backsideCode == null && readCode.Type == CodeType.Backside) || 
					(backsideCode != null && readCode.Type == CodeType.Backside && readCode.Data != backsideCode.Data) ||
					 (backsideCode != null && readCode.Data == backsideCode.Data && String.IsNullOrEmpty(backsideCode.Code)))
				{
					// Covers a first backside, another calendar's backside, or the same serial
					// with an unconfirmed code. For example, with serial A confirmed, reading
					// backside B lands here and keeps (B, "") until the overlay entry is
					// validated.
					backsideCode = new QRCode(readCode.Data, "");
					Device.BeginInvokeOnMainThread(ShowCodeDialog);
				}
				else if(backsideCode != null && readCode.Type == CodeType.Item)
				{
					// The item is loaded against the saved serial and code, not against
					// backsideCode.
					Device.BeginInvokeOnMainThread(async()=>
					{
						bool success = false;

						if (scanVM != null)
							success = await scanVM.Load(new QRCode(settings.LastValidSerial, settings.LastValidCode), readCode);

						if (!success)
						{
							await ShowDialog("Ein Fehler ist aufgetreten, versuche es erneut");
						}
					});
				}
				else
				{
					// A read matching no case only resumes analysis.
					ActivateScanner();
				}
			}

			isBusy = false;
		}

		void ShowCameraPermissionDialog()
		{
			var page = Application.Current.MainPage as NavPage;
			if(page != null)
			{
				page.ShowDialogView(new SimpleDialog("Bitte erteile der App die Berechtigung, die Kamera benutzen zu dürfen.", ()=>{ return; }, "OK", null), true);
			}
		}

		Task ShowDialog(string message)
		{
			var page = Application.Current.MainPage as NavPage;
			if (page != null)
			{
				TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

				// Dismissing the dialog resumes the scanner; the returned task is the one handed
				// to the dialog.
				page.ShowDialogView(new SimpleDialog(message, ActivateScanner, "OK", tcs), true);

				return tcs.Task;
			}

			// Without a NavPage no dialog is shown and the returned task is already complete.
			return Task.Delay(0);
		}

		void ShowCodeDialog()
		{
			overlayGrid.Opacity = 0;
			overlayContent.TranslationY = -100;

			overlayGrid.IsVisible = true;
			overlayGrid.FadeTo(1, 250, Easing.CubicOut);
			overlayContent.TranslateTo(0, 0, 250, Easing.CubicOut);

			txtCodeEntry.Text = "";
			txtCodeEntry.Keyboard = Keyboard.Numeric;
		}

		async void CodeEntered_Click(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(()=> { overlayGrid.IsVisible = false; });

			// The typed digits complete the backside pair that the view model then validates.
			backsideCode.Code = txtCodeEntry.Text;

			if (!await App.ViewModelLocator.ScannerViewModel.Validate(backsideCode, true))
			{
				Device.BeginInvokeOnMainThread(()=> { txtCodeEntry.Text = ""; });

				// A rejected pair drops the serial, so the next accepted scan must be a backside
				// again.
				backsideCode = null;
				await Task.Delay(200);
				await ShowDialog("Der QR code und der Rubbelcode passen nicht zueinander, versuche es erneut.");
			}
			else
			{
				Device.BeginInvokeOnMainThread(() => 
					{
						lblHeader.Text = scanItemOrBacksideText;
						ActivateScanner();
					});
			}
		}

		void ActivateScanner()
		{
			Device.BeginInvokeOnMainThread(async()=>
			{
				if (scanner != null)
				{
					// Analysis resumes only after a 500 ms pause, and only if a scanner exists.
					await Task.Delay(500);
					scanner.IsAnalyzing = true;
				}
			});
		}

		void CloseOverlay_Clicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(()=>
			{
				overlayGrid.IsVisible = false;

				if (scanner != null)
				{
					// Closing without entering a code leaves backsideCode with an empty Code, so
					// scanning the same serial again reopens the overlay.
					scanner.IsScanning = true;
					ActivateScanner();
				}
			});
		}

		void NewsUnlocked(string genre)
		{
			// Kept so the confirm button can open the feed for this genre.
			unlockedGenre = genre;

			lblNewsUnlock.Text = $"Du hast den News-Feed \"{genre}\" freigeschaltet";

			// Uses the same fade-and-slide entrance as the code overlay.
			NewsDialog.Opacity = 0;
			NewsDialog.TranslationY = -100;

			NewsDialog.IsVisible = true;
			NewsDialog.FadeTo(1, 250, Easing.CubicOut);
			NewsDialog.TranslateTo(0, 0, 250, Easing.CubicOut);
		}

		void ConfirmNewsUnlock_Clicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async ()=>
			{
				NewsDialog.IsVisible = false;
				await NavigationService.Current.PushView(typeof(FeedsView), unlockedGenre, false);
			});
		}
	}
}
