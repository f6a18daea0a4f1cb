/*
 * Wraps a text entry in a reusable view that hands user input to bindable commands. Each text
 * change passes the new text to SearchCommand, and completing the entry passes the current text to
 * SearchCompletedCommand. Either command may be left unset, in which case that event does nothing.
 * The focus handlers hide the placeholder while editing and restore it on leaving only if the box
 * is empty.
 */
using GalaSoft.MvvmLight.Command;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchBar : ContentView
    {
        public RelayCommand<string> SearchCommand
        { 
            get
            {
                return (RelayCommand<string>)GetValue(SearchCommandProperty);
            }
            set
            {
                SetValue(SearchCommandProperty, value);
            }
        }

        /// <summary>
        /// The default is null, so no command runs until one is set or bound.
        /// </summary>
        public static readonly BindableProperty SearchCommandProperty =
            BindableProperty.Create(nameof(SearchCommand), typeof(RelayCommand<string>), typeof(SearchBar), null, propertyChanged: null);

        public RelayCommand<string> SearchCompletedCommand
        {
            get
            {
                return (RelayCommand<string>)GetValue(SearchCompletedCommandProperty);
            }
            set
            {
                SetValue(SearchCompletedCommandProperty, value);
            }
        }

        public static readonly BindableProperty SearchCompletedCommandProperty =
            BindableProperty.Create(nameof(SearchCompletedCommand), typeof(RelayCommand<string>), typeof(SearchBar), null, propertyChanged: null);

        public SearchBar()
        {
            InitializeComponent();
        }

        void searchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every change, including when the text is cleared, so the command sees each
            // intermediate value.
            SearchCommand?.Execute(e.NewTextValue);
        } 

        private void searchBox_Completed(object sender, EventArgs e)
        {
            SearchCompletedCommand?.Execute(searchBox.Text);
        }

        private void searchBox_Focused(object sender, FocusEventArgs e)
        {
            // A single space replaces the placeholder text while the box has focus.
            searchBox.Placeholder = " ";
        }

        private void searchBox_Unfocused(object sender, FocusEventArgs e)
        {
            if (String.IsNullOrEmpty(searchBox.Text))
            {
                searchBox.Placeholder = "Suche";
            }
        }
    }
}
