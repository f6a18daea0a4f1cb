/*
 * Builds a horizontal row of tappable genre labels from the news service's unlocked genres,
 * divided by thin separator lines, and highlights the active one. LoadTabs clears and rebuilds the
 * grid and both lookup maps each time it runs. Every label shares one tap recognizer, whose
 * handler maps the tapped label back to its genre, restyles the labels through SetActiveGenre and
 * raises OnGenreSelected. ScrollToEnd reads the grid's last child, so it expects LoadTabs to have
 * added at least one label.
 */
using ObnoLin.Services.NewsService;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using GalaSoft.MvvmLight.Ioc;
using System.Linq;

namespace ObnoLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsTabControl : ContentView
    {
        /// <summary>
        /// Kept in step with genreMap so lookups work both ways: genre to label for restyling,
        /// label to genre for taps.
        /// </summary>
        Dictionary<string, Label> labelMap = new Dictionary<string, Label>();
        Dictionary<Label, string> genreMap = new Dictionary<Label, string>();

        Color ActiveColor;
        Color InactiveColor;
        Color SeparatorColor;

        INewsService newsService;

        public NewsTabControl()
        {
            InitializeComponent();
            newsService = SimpleIoc.Default.GetInstance<INewsService>();
            ActiveColor = (Color)App.Current.Resources["TextColorLight"];
            InactiveColor = (Color)App.Current.Resources["TextColorDark"];
            SeparatorColor = (Color)App.Current.Resources["DividerColor"];

            // One recognizer is shared by every label, and the sender tells the handler which
            // label was tapped.
            genreTapped = new TapGestureRecognizer();
            genreTapped.Tapped += GenreLabel_Tapped;
        }

        private void GenreLabel_Tapped(object sender, EventArgs e)
        {
            var tappedLabel = sender as Label;

            if (tappedLabel != null && genreMap.ContainsKey(tappedLabel))
            {
                var genre = genreMap[tappedLabel];

                // Tapping the genre that is already active does nothing, so no event is raised for
                // a repeat tap.
                if (genre == activeGenre)
                    return;

                SetActiveGenre(genre);
                OnGenreSelected?.Invoke(genre);
            }
        }

        double itemWidth;
        TapGestureRecognizer genreTapped;
        string activeGenre;

        public event Action<string> OnGenreSelected;

        public void LoadTabs(double availableWidth)
        {
            // Uses the larger of the requested width and the control's current width.
            availableWidth = Math.Max(availableWidth, this.Bounds.Width);
            WidthRequest = availableWidth;
            HeightRequest = 25;

            labelMap.Clear();
            genreMap.Clear();

            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();

            var genres = newsService.GetUnlockedGenres();
            // Two genres split the width evenly; otherwise each column is 40% of it, so three or
            // more overflow and must scroll, e.g. a width of 400 gives 160-wide columns.
            if (genres.Count == 2)
                itemWidth = availableWidth / 2;
            else
                itemWidth = availableWidth * 0.4f;


            // A lone genre gets no column definitions, no separator and no active styling, and the
            // early return also skips ForceLayout.
            if (genres.Count == 1)
            {
                AddGenre(genres[0], 0);
                return;
            }


            for (int i = 0; i < genres.Count; ++i)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(itemWidth) });

            for (int i = 0; i < genres.Count - 1; ++i)
            {
                AddGenre(genres[i], i);
                // The separator shares its column with the genre just added and sits at that
                // column's right edge, so the last genre gets none.
                AddLine(i);
            }

            AddGenre(genres[genres.Count - 1], genres.Count - 1);

            // The first genre starts out active, and no OnGenreSelected event is raised for it.
            SetActiveGenre(genres[0]);
            grid.ForceLayout();
        }

        public void SetActiveGenre(string g)
        {
            activeGenre = g;
            foreach (var genre in labelMap.Keys)
            {
                // Matches on the original genre string, not the uppercased label text.
                labelMap[genre].TextColor = (genre == g ? ActiveColor : InactiveColor);
                labelMap[genre].FontAttributes = (genre == g ? FontAttributes.Bold : FontAttributes.None);
            }
        }

        void AddGenre(string g, int column)
        {
            var label = new Label
            {
                Text = g.ToUpper(),
                TextColor = InactiveColor,
                FontSize = 12,
                MinimumWidthRequest = itemWidth,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            label.GestureRecognizers.Add(genreTapped);

            labelMap[g] = label;
            genreMap[label] = g;

            grid.Children.Add(label, column, 0);
        }

        public void ScrollToEnd()
        {
            // This is the last genre label, because no separator is added after it.
            var lastElement = grid.Children[grid.Children.Count - 1];
            scrollView.ScrollToAsync(lastElement, ScrollToPosition.End, false);
        }

        void AddLine(int column)
        {
            var line = new BoxView
            {
                Color = SeparatorColor,
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.End
            };

            grid.Children.Add(line, column, 0);
        }
    }
}
