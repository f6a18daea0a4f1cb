/*
 * A ProgressBar subclass that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace ObnoLin.Controls
{
    public class CustomProgressBar : ProgressBar
    {
        public CustomProgressBar()
        {
        }
    }
}
