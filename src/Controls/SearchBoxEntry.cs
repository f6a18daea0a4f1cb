/*
 * Entry subclass that adds no members, so it behaves exactly like Entry.
 */
using Xamarin.Forms;

namespace ObnoLin.Controls
{
    public class SearchBoxEntry : Entry
    {
    }
}
