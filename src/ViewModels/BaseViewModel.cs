/*
 * Shared base for view models that sends busy state and dialogs to the app's main page, but only
 * when that page is a NavPage; with any other main page these calls do nothing. Changing IsBusy or
 * BusyText forwards both current values to NavPage.SetIsBusy on the main thread. Setting Internet
 * also sets NoInternet to its inverse, so subclasses call CheckNetwork and then read NoInternet.
 */
using System;
using ObnoLin.Pages;
using ObnoLin.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using ObnoLin.Controls;

namespace ObnoLin.ViewModels
{
    public class BaseViewModel : ViewModelBase
    {
        private bool isBusy;
        private string busyText;
        private bool noInternet;
        private bool internet;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // The equality check skips redundant overlay updates; this setter does not raise
                // PropertyChanged for IsBusy and only drives the NavPage overlay.
                if (isBusy != value)
                {
                    isBusy = value;
                    UpdateBusyState();
                }
            }
        }

        public string BusyText
        {
            get { return busyText; }
            set
            {
                if (busyText != value)
                {
                    busyText = value;
                    UpdateBusyState();
                }
            }
        }

        public bool NoInternet
        {
            get { return noInternet; }
            set { Set(ref noInternet, value); }
        }

        public bool Internet
        {
            get { return internet; }
            set
            {
                // NoInternet is set before Internet so the two flags stay opposite, and each
                // raises its own change notification through Set.
                NoInternet = !value;
                Set(ref internet, value);
            }
        }

        #region Subclass functions

        protected void CheckNetwork()
        {
            // Refreshes both Internet and NoInternet from the current connectivity reading, so
            // NoInternet is current when callers check it right afterwards.
            Internet = NetworkInfo.Connected;
        }

        protected void ShowNoInternetDialog()
        {
            ShowDialog("Keine Internetverbinding. Überprüfe Deine Internetverbindung und versuche es erneut.");
        }

        protected void ShowDialog(View view)
        {
            // When the main page is not a NavPage, the dialog is dropped without any error.
            if (Xamarin.Forms.Application.Current.MainPage is NavPage navPage)
            {
                navPage.ShowDialogView(view);
            }
        }

        protected void ShowDialog(string text, Action buttonAction = null, string buttonText = "OK")
        {
            if (Xamarin.Forms.Application.Current.MainPage is NavPage navPage)
            {
                navPage.ShowDialogView(new SimpleDialog(text, buttonAction, buttonText));
            }
        }
        #endregion

        #region Private functions

        private void UpdateBusyState()
        {
            if (Xamarin.Forms.Application.Current.MainPage is NavPage navPage)
            {
                // Runs on the main thread because IsBusy may be set from async continuations; the
                // lambda reads the fields when it runs, so it shows the latest values rather than
                // those at the time of the call.
                Device.BeginInvokeOnMainThread(() => {
                    navPage.SetIsBusy(isBusy, busyText);
                });
            }
        }
        #endregion
    }
}
