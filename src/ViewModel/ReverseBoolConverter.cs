/*
 * Inverts a bool for one-way bindings: true gives false and false gives true, any non-bool value
 * including null gives true, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace SolteZo.ViewModel
{
    class ReverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
