using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Order.Converter
{
    /// <summary>A position group's day P/L: the sum over its rows (the "no value" marker counts as 0).</summary>
    public class GroupPLConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable items = value as IEnumerable;
            if (items == null)
            {
                return "";
            }
            return items.OfType<PositionData>().Sum(p => p.DayPL == long.MinValue ? 0M : p.DayPL).ToString("N");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Whether a group (by name) is expanded; groups start expanded and keep the state the user gave them.</summary>
    public class IsExpandConverter : IValueConverter
    {
        public static Dictionary<string, bool> dict = new Dictionary<string, bool>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool expanded;
            return value == null || !dict.TryGetValue(value.ToString(), out expanded) || expanded;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
