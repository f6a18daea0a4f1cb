/*
 * Distinguishes kinds of code: unknown, item or backside.
 */
using Xamarin.Forms;

namespace ObnoLin.Views
{
    public enum CodeType
    {
        Unknown,
        Item,
        Backside
    }
}
