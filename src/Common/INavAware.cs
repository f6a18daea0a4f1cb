using System.Threading.Tasks;

using Xamarin.Forms;

namespace ObnoLin.Common
{
    /// <summary>
    /// Navigation hooks; NavContentView gives each a do-nothing default. Page lifecycle hooks,
    /// each with a sync and an async form; param carries data handed over on navigation.
    /// </summary>
    public interface INavAware
    {
        void OnAppearing(object param = null);
        Task OnAppearingAsync(object param = null);
        void OnDisappearing();
        Task OnDisappearingAsync();

        void DidAppear();
        void DidDisappear();

        /// <summary>
        /// Returns true when the back press was handled and the default back navigation should not
        /// run.
        /// </summary>
        bool HandleBackPress();
    }
}
