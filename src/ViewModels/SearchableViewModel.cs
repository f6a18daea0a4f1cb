/*
 * Base class for searchable view models: SearchCommand and SearchCompleted both call the same
 * virtual Search with the query string, which does nothing unless a subclass overrides it.
 */
using GalaSoft.MvvmLight.Command;

namespace ObnoLin.ViewModels
{
    public class SearchableViewModel : BaseViewModel
    {
        public RelayCommand<string> SearchCommand { get; set; }
        public RelayCommand<string> SearchCompleted { get; set; }

        public SearchableViewModel()
        {
            this.SearchCommand = new RelayCommand<string>(Search);
            this.SearchCompleted = new RelayCommand<string>(Search);
        }

        protected virtual void Search(string query)
        {
        }
    }
}
