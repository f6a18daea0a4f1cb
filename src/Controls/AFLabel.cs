using Xamarin.Forms;

namespace ObnoLin.Controls
{
    /// <summary>
    /// Adds nothing to Label; the views use this type for their labels with a line limit.
    /// </summary>
    public class AFLabel : Label
    {
    }
}
