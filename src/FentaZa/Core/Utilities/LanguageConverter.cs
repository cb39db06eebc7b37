/*
 * A XAML value converter that ignores the bound value and returns localized text for the string
 * passed as the converter parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using FentaZa.Core.Locale;

namespace FentaZa.Core.Utilities
{
    public class LanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string parameter gives an empty string rather than an error.
            if (parameter == null) return string.Empty;

            if (parameter is string stringParam)
            {
                return L10N.Localize(stringParam);
            }

            return string.Empty;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only; converting back throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
