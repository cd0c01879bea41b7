/*
 * Flips a bool in both binding directions, so a view can bind a control to the opposite of a flag,
 * for example enabling it while something is not busy. Any non-bool value passes through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MMInstaller;

public class InverseBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool booleanValue)
        {
            return !booleanValue; // Invert the boolean value
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool booleanValue)
        {
            return !booleanValue; // Invert the boolean value when converting back
        }
        return value;
    }
}
