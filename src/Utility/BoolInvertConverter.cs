using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObnoLin.Utility
{
    /// <summary>
    /// Turns true into false and back, in both directions.
    /// </summary>
    public class BoolInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
