/*
 * Maps a bool or int binding value to a WPF Visibility, and the converter parameter picks the
 * mapping. With no parameter, a bool is inverted. The strings "true", "hide" and "nothide" choose
 * other true/false pairs. Int values use "ThreeState", "ScrollBar" or "PD". Any other input comes
 * back unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SolteZo.ViewModel
{
    // 将Bool类型转换为Visible
    internal class BoolToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                // With no parameter, true gives Collapsed and false gives Visible, so the element
                // shows only when the flag is off.
                if (parameter == null)
                {
                    if ((bool) value)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
                else if (parameter.ToString() == "true")
                {
                    if ((bool) value)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else if (parameter.ToString() == "hide")
                {
                    // "hide" uses Hidden instead of Collapsed for false, so the element keeps its
                    // layout space while invisible.
                    if ((bool) value)
                        return Visibility.Visible;
                    else
                        return Visibility.Hidden;
                }
                else if (parameter.ToString() == "nothide")
                {
                    // "nothide" is the reverse of "hide": true hides the element but keeps its
                    // space, and false shows it.
                    if ((bool) value)
                        return Visibility.Hidden;
                    else
                        return Visibility.Visible;
                }
            }
            //三态开关显示与隐藏
            else if (value is int)
            {
                if (parameter.ToString() == "ThreeState")
                {
                    // Only the value 2 shows the element; 0 or 1 collapse it.
                    if ((int)value == 2)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else if (parameter.ToString() == "ScrollBar")
                {
                    // Shown only for 0; any other count collapses it.
                    if ((int)value == 0)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else if (parameter.ToString() == "PD")
                {
                    if ((int)value == 0)//为零时探头数据行隐藏
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
            }
            // Reached for types other than bool or int, or for an unrecognised parameter string;
            // the raw value is returned, not a Visibility.
            return value;
        }

        /// <summary>
        /// Conversion is one-way, so bindings using this converter must not write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
