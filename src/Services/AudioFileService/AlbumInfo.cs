using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ObnoLin.Services.AudioFileService
{
    /// <summary>
    /// An album of the library; Image is filled by UpdateImageSource and stays null when no cover
    /// can be had.
    /// </summary>
    public class AlbumInfo
    {
        public string Name { get; set; }
        public Uri ImageUrl { get; set; }
        public ImageSource Image { get; set; }

        public async Task UpdateImageSource()
        {
            try
            {
                Image = await SimpleIoc.Default.GetInstance<IAudioFileService>().GetAlbumCover(this);
            }
            catch (Exception)
            {
                Image = null;
            }
        }
    }
}
