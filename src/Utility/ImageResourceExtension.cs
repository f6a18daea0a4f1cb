using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObnoLin.Utility
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Source)) return null;

            return LoadImage(Source);
        }

        /// <summary>
        /// Names are relative to the embedded resource folder. For example, "logo.png" resolves to
        /// "ObnoLin.Assets.Images.logo.png". An empty name yields null rather than an image.
        /// </summary>
        public static ImageSource LoadImage(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            return ImageSource.FromResource($"ObnoLin.Assets.Images.{name}", (Assembly)null);
        }
    }
}
