/*
 * Extends the slider with touch-down and touch-up events. When either public delegate field is
 * invoked, it ignores its arguments and raises the matching event with the bar itself as sender
 * and empty arguments.
 */
using Xamarin.Forms;

namespace ObnoLin.Controls
{
    public class SeekBar : Slider
    {
        public event System.EventHandler TouchDown;
        public event System.EventHandler TouchUp;
        public System.EventHandler TouchDownEvent;
        public System.EventHandler TouchUpEvent;

        public SeekBar()
        {
            TouchDownEvent = (a, b) =>
            {
                TouchDown?.Invoke(this, System.EventArgs.Empty);
            };

            TouchUpEvent = (a, b) =>
            {
                TouchUp?.Invoke(this, System.EventArgs.Empty);
            };
        }
    }
}
