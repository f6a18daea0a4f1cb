/*
 * Displays a message with one button; a tap hides the dialogs when the main page is a NavPage,
 * then runs the caller's action and completes the optional task source with true, letting an
 * awaiting caller resume.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleDialog : ContentView
    {
        Action buttonAction;
        TaskCompletionSource<bool> taskSource;
        public SimpleDialog(string text, Action buttonTappedAction, string buttonText = "OK", TaskCompletionSource<bool> taskSource = null)
        {
            InitializeComponent();
            lblText.Text = text;
            lblButton.Text = buttonText;
            buttonAction = buttonTappedAction;
            // May be null when nobody awaits the dialog.
            this.taskSource = taskSource;
        }

        void Button_Tapped(object sender, EventArgs e)
        {
            // get rid of all
            if (Application.Current.MainPage is Pages.NavPage c)
            {
                c.HideDialogs();
            }
            buttonAction?.Invoke();
            // TrySetResult does not throw if the task is already completed, such as on a repeated
            // tap.
            taskSource?.TrySetResult(true);
        }
    }
}
