/*
 * A ListView whose ItemSelected handler sets SelectedItem back to null, so a tapped row does not
 * stay selected.
 */
using Xamarin.Forms;

namespace ObnoLin.Controls
{
    public class CustomListView : ListView
    {
        public CustomListView() 
            : base()
        {
            this.ItemSelected += CustomListView_ItemSelected;
        }

        ~CustomListView()
        {
            this.ItemSelected -= CustomListView_ItemSelected;
        }

        private void CustomListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            this.SelectedItem = null;
        }
    }
}
