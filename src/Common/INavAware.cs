using System.Threading.Tasks;

using Xamarin.Forms;

namespace ObnoLin.Common
{
    /// <summary>
    /// Navigation hooks; NavContentView gives each a do-nothing default.
    /// </summary>
    public interface INavAware
    {
        void OnAppearing(object param = null);
        Task OnAppearingAsync(object param = null);
        void OnDisappearing();
        Task OnDisappearingAsync();

        void DidAppear();
        void DidDisappear();

        bool HandleBackPress();
    }
}
