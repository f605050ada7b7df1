/*
 * WPF binding converters from a boolean to Visibility: true shows the element and false collapses
 * it, taking no layout space. The Not variant swaps the two. Other values go through
 * Convert.ToBoolean first, so "True" counts as true and null as false. Converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace RalbeTo.Converters
{
    public class BooleanToVisibility : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is Boolean))
              value = System.Convert.ToBoolean(value);

            return ConvertValue((bool)value);
        }

        /// <summary>
        /// Subclasses override this to change the mapping while still using the input conversion in
        /// Convert.
        /// </summary>
        protected virtual Visibility ConvertValue(bool value)
        {
            return ConvertCollapsed(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        internal static Visibility ConvertCollapsed(bool isVisible)
        {
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class NotBooleanToVisibility : BooleanToVisibility
    {
        protected override Visibility ConvertValue(bool value)
        {
            return ConvertCollapsed(!value);
        }
    }
}
