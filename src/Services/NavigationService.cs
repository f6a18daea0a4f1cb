using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObnoLin.Common;
using ObnoLin.Controls;
using ObnoLin.Pages;
using Xamarin.Forms;

namespace ObnoLin.Services
{
    /// <summary>
    /// Shows one view at a time in the NavPage's content and runs the navigation hooks of the old
    /// and the new view. There is one service for each NavPage the app shows.
    /// </summary>
    public class NavigationService
    {
        static NavigationService current;

        readonly NavPage navPage;
        readonly Dictionary<Type, NavContentView> keptViews = new Dictionary<Type, NavContentView>();

        NavigationService(NavPage navPage)
        {
            this.navPage = navPage;
        }

        public static NavigationService Current
        {
            get
            {
                var page = Application.Current?.MainPage as NavPage;
                if (current == null || current.navPage != page)
                {
                    current = new NavigationService(page);
                }
                return current;
            }
        }

        public Task SetBottomAppBar(View bar)
        {
            navPage.BottomAppBar = bar;
            return Task.CompletedTask;
        }

        public View GetBottomAppBar()
        {
            return navPage?.BottomAppBar;
        }

        public Task SetView(NavContentView view)
        {
            return Show(view, null);
        }

        public Task PushView(NavContentView view, object param = null)
        {
            return Show(view, param);
        }

        /// <summary>
        /// With keepInstance the one kept view of that type is shown, created on first use;
        /// otherwise a new one.
        /// </summary>
        public Task PushView(Type viewType, object param = null, bool keepInstance = false)
        {
            NavContentView view;
            if (!keepInstance || !keptViews.TryGetValue(viewType, out view))
            {
                view = (NavContentView)Activator.CreateInstance(viewType);
                if (keepInstance)
                {
                    keptViews[viewType] = view;
                }
            }
            return Show(view, param);
        }

        public Task PushModalAsync(Page page)
        {
            return navPage.Navigation.PushModalAsync(page);
        }

        public bool HandleBackPress()
        {
            return (navPage?.Content as INavAware)?.HandleBackPress() ?? false;
        }

        async Task Show(NavContentView view, object param)
        {
            navPage.InTransition = true;

            if (navPage.Content is INavAware old)
            {
                old.OnDisappearing();
                await old.OnDisappearingAsync();
                old.DidDisappear();
            }

            navPage.Content = view;

            view.OnAppearing(param);
            await view.OnAppearingAsync(param);
            view.DidAppear();

            navPage.InTransition = false;
        }
    }
}
