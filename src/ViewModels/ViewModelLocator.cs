/*
 * Registers the view models in the SimpleIoc default container when it is constructed, and exposes
 * each one through a property that asks that container. Without a key, SimpleIoc's GetInstance
 * returns a single cached instance per type, so every binding to a property shares one view model.
 * The constructor must run before any property is read.
 */
using GalaSoft.MvvmLight.Ioc;

namespace ObnoLin.ViewModels
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Constructor dependencies, such as the IApiService and ISettingsService that
            // ScannerViewModel takes, must be registered in the same container before an instance
            // is first requested.
            SimpleIoc.Default.Register<FeedsViewModel>();
            SimpleIoc.Default.Register<MaxiPlayerViewModel>();
            SimpleIoc.Default.Register<ScannerViewModel>();
            SimpleIoc.Default.Register<AudioBonusViewModel>();
            SimpleIoc.Default.Register<MusicLibraryTrackViewModel>();
            SimpleIoc.Default.Register<MusicLibraryViewModel>();
            SimpleIoc.Default.Register<MusicCategoryViewModel>();
            SimpleIoc.Default.Register<MusicAlbumViewModel>();
        }

        /// <summary>
        /// Resolution is lazy: the first read constructs the instance, and later reads return the
        /// cached one.
        /// </summary>
        public FeedsViewModel FeedsViewModel => SimpleIoc.Default.GetInstance<FeedsViewModel>();
        public MaxiPlayerViewModel MaxiPlayerViewModel => SimpleIoc.Default.GetInstance<MaxiPlayerViewModel>();
        public ScannerViewModel ScannerViewModel => SimpleIoc.Default.GetInstance<ScannerViewModel>();
        public AudioBonusViewModel AudioBonusViewModel => SimpleIoc.Default.GetInstance<AudioBonusViewModel>();
        public MusicLibraryTrackViewModel MusicLibraryTrackViewModel => SimpleIoc.Default.GetInstance<MusicLibraryTrackViewModel>();
        public MusicLibraryViewModel MusicLibraryViewModel => SimpleIoc.Default.GetInstance<MusicLibraryViewModel>();
        public MusicCategoryViewModel MusicCategoryViewModel => SimpleIoc.Default.GetInstance<MusicCategoryViewModel>();
        public MusicAlbumViewModel MusicAlbumViewModel => SimpleIoc.Default.GetInstance<MusicAlbumViewModel>();
    }
}
