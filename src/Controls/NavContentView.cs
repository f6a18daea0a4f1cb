/*
 * Base view implementing INavAware with empty defaults, so subclasses override only the hooks they
 * need.
 */
using ObnoLin.Common;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObnoLin.Controls {
    public class NavContentView: ContentView, INavAware {
        public virtual void DidAppear() {

        }

        public virtual void DidDisappear() {

        }

        public virtual void OnAppearing(object param = null) {

        }

        /// <summary>
        /// Task.Delay(0) returns an already completed task, so awaiting callers continue at once.
        /// </summary>
        public virtual Task OnAppearingAsync(object param = null) {
            return Task.Delay(0);
        }

        public virtual void OnDisappearing() {

        }

        public virtual Task OnDisappearingAsync() {
            return Task.Delay(0);
        }

        /// <summary>
        /// False reports the back press as unhandled.
        /// </summary>
        public virtual bool HandleBackPress() {
            return false;
        }
    }
}
