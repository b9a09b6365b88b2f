/*
 * Maps an integer status and a string parameter to a foreground brush for one-way bindings.
 * Parameter "1" reads status as one of five quote states, "3" reads it as a buy or sell side, and
 * any other parameter, null included, picks highlight brushes. Each brush comes from
 * Func.GetResource and is cast with as, so a resource that is not a SolidColorBrush gives null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;

namespace TQuote.Converter
{
    /// <summary>
    /// 前景顏色轉換器 ForegroundColorConverter
    /// 作用：將值轉換為前景色
    /// </summary>
    class ForegroundColorConverter : IValueConverter
    {
        /// <summary>
        /// value must be a boxed int and parameter a string or null, or the casts below throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            int status = (int)value;
            string select = (string)parameter;
            if (select == "1")
            {
                //0:Normal 平盤狀態
                //1:Up 上漲狀態
                //2:Down 下跌狀態
                //3:UpperLimit 上漲停
                //4:LowerLimit 下跌停
                if (status == 0)
                {
                    return Func.GetResource("OptionTrader_FG_Par") as SolidColorBrush;
                }
                else if (status == 1)
                {
                    return Func.GetResource("OptionTrader_FG_Up") as SolidColorBrush;
                }
                else if (status == 2)
                {
                    return Func.GetResource("OptionTrader_FG_Down") as SolidColorBrush;
                }
                else if (status == 3)
                {
                    return Func.GetResource("OptionTrader_FG_UpperLimit") as SolidColorBrush;
                }
                else if (status == 4)
                {
                    return Func.GetResource("OptionTrader_FG_LowerLimit") as SolidColorBrush;
                }
                else
                {
                    // Any status outside 0 to 4 shows in the flat color.
                    return Func.GetResource("OptionTrader_FG_Par") as SolidColorBrush;
                }
            }
            else if (select == "3")
            {
                //0:Normal 平盤狀態
                //1:Buy
                //2:Sell
                if (status == 0)
                {
                    // Here status is a side rather than a price move: status 2 returns the sell
                    // brush, while 3 or 4 fall back to flat.
                    return Func.GetResource("OptionTrader_FG_Par") as SolidColorBrush;
                }
                else if (status == 1)//Buy
                {
                    return Func.GetResource("OptionTrader_FG_Buy") as SolidColorBrush;
                }
                else if (status == 2)//Sell
                {
                    return Func.GetResource("OptionTrader_FG_Sell") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OptionTrader_FG_Par") as SolidColorBrush;
                }
            }
            else
            {
                //1:Up 上漲狀態
                //2:Down 下跌狀態
                if (status == 1)
                {
                    // The highlight mode has no limit entries, so statuses 3 and 4 get the general
                    // highlight brush, as status 0 does.
                    return Func.GetResource("OptionTrader_FG_Up_Highlight") as SolidColorBrush;
                }
                else if (status == 2)
                {
                    return Func.GetResource("OptionTrader_FG_Down_Highlight") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OptionTrader_FG_Highlight") as SolidColorBrush;
                }

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only; writing back through a two-way binding throws.
            throw new NotSupportedException();
        }
    }
}
