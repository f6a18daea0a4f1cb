using GalaSoft.MvvmLight.Ioc;
using ObnoLin.Pages;
using ObnoLin.Services.ApiService;
using ObnoLin.Services.AudioFileService;
using ObnoLin.Services.AudioService;
using ObnoLin.Services.NewsService;
using ObnoLin.Services.SettingsService;
using ObnoLin.Services.WebService;
using ObnoLin.ViewModels;
using Xamarin.Forms;

namespace ObnoLin
{
    public partial class App : Application
    {
        /// <summary>
        /// The views bind to it through x:Static, so it is created before the first view.
        /// </summary>
        public static ViewModelLocator ViewModelLocator { get; private set; }

        public App()
        {
            InitializeComponent();

            // The services go in before the locator, whose view models take them.
            SimpleIoc.Default.Register<IWebService, WebService>();
            SimpleIoc.Default.Register<IApiService, ApiService>();
            SimpleIoc.Default.Register<ISettingsService, SettingsService>();
            SimpleIoc.Default.Register<IAudioFileService, AudioFileService>();
            SimpleIoc.Default.Register<INewsService, NewsService>();
            SimpleIoc.Default.Register<IAudioService, AudioService>();

            ViewModelLocator = new ViewModelLocator();

            MainPage = new SplashPage();
        }
    }
}
