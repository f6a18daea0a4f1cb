using System.Threading.Tasks;

namespace ObnoLin.Common
{
    /// <summary>
    /// Page lifecycle hooks, each with a sync and an async form; param carries data handed over on
    /// navigation.
    /// </summary>
    public interface INavAware
    {
        Task OnAppearingAsync(object param = null);

        void OnAppearing(object param = null);

        Task OnDisappearingAsync();

        void OnDisappearing();

        void DidAppear();

        void DidDisappear();

        /// <summary>
        /// Returns true when the back press was handled and the default back navigation should not
        /// run.
        /// </summary>
        bool HandleBackPress();
    }
}
