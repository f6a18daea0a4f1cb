/*
 * Computes an element's position by adding its Bounds origin to the Bounds origin of every
 * VisualElement ancestor; non-visual parents are skipped. Example: (5,10) inside a layout at
 * (20,0) gives (25,10).
 */
using Xamarin.Forms;

namespace ObnoLin.Utility
{
    public static class VisualElementExtension
    {
        public static Point GetAbsolutePosition(this VisualElement element) 
        {
            var absolute = new Point(element.Bounds.X, element.Bounds.Y);

            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                var visualParent = parent as VisualElement;
                if (visualParent != null)
                {
                    absolute.X += visualParent.Bounds.X;
                    absolute.Y += visualParent.Bounds.Y;
                }
            }
            return absolute;
        }
    }
}
