/*
 * Combines several bound values into one bool that is true only when every value is the boxed bool
 * true. The reverse direction sends true back to each source, and only when the value is true and
 * every source type accepts a bool.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Maui.Controls;

namespace ValdeLor.Converters;

public class AllTrueMultiConverter : IMultiValueConverter
{

    public object Convert(object[]? values, Type targetType, object? parameter, CultureInfo culture)
    {
        // An empty array skips the loop and yields true; a null array, or a target that cannot
        // hold a bool, yields false.
        if (values == null || !targetType.IsAssignableFrom(typeof(bool)))
            return false;

        foreach (var v in values)
        {
            bool isTrue = v is true;
            if (!isTrue)
                return false;
        }
        return true;
    }

    public object[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        bool valueBool = value is true;

        if (targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
            return null;

        if (valueBool)
        {
            return targetTypes.Select(t => (object)true).ToArray();
        }
        return null;
    }
}
