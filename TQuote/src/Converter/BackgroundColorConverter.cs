/*
 * Maps an integer quote status and a string converter parameter to a WPF brush or style for
 * one-way bindings. The parameter picks a mode and the status picks the entry. Modes 1 and 3 give
 * state backgrounds, 4 and 6 give Style resources, 5 mixes a resource with two fixed colors, 7
 * splits by sign, 8 builds a vertical gradient, and any other parameter gives highlight brushes.
 * Most results come from Func.GetResource and are cast with as, so a resource of another type
 * yields null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;
using System.Windows;

namespace TQuote.Converter
{
    /// <summary>
    /// 背景顏色轉換器 BackgroundColorConverter
    /// 作用：將值轉換為背景色
    /// </summary>
    class BackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// value must be a boxed int and parameter a string or null, or the casts below throw
        /// InvalidCastException; a null value throws when unboxed. The type of the returned object
        /// depends on the mode, so a binding using mode 4 or 6 must target a Style property and the
        /// other modes a Brush property.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            int status = (int)value;
            string select = (string)parameter;
            //1:數字背景樣式轉換器

            if (select == "1" || select == "3")
            {
                //0:Normal 平盤狀態
                //1:Up 上漲狀態
                //2:Down 下跌狀態
                //3:UpperLimit 上漲停
                //4:LowerLimit 下跌停
                if (status == 0)
                {
                    return Func.GetResource("OptionTrader_BG_Par") as SolidColorBrush;
                }
                else if (status == 1)
                {
                    return Func.GetResource("OptionTrader_BG_Up") as SolidColorBrush;
                }
                else if (status == 2)
                {
                    return Func.GetResource("OptionTrader_BG_Down") as SolidColorBrush;
                }
                else if (status == 3)
                {
                    return Func.GetResource("OptionTrader_BG_UpperLimit") as SolidColorBrush;
                }
                else if (status == 4)
                {
                    return Func.GetResource("OptionTrader_BG_LowerLimit") as SolidColorBrush;
                }
                else
                {
                    // Any status outside 0 to 4, such as -1 or 5, falls back to the flat brush.
                    return Func.GetResource("OptionTrader_BG_Par") as SolidColorBrush;
                }
            }

            // A fresh if chain is harmless here because modes 1 and 3 always return above.
            if (select == "4")
            {
                if (status == 0)
                {
                    // Modes 4 and 6 return Style objects rather than brushes, keyed in the same
                    // five-state pattern as mode 1.
                    return Func.GetResource("QuoteListBuySellLabelStyle_Par") as Style;
                }
                else if (status == 1)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_Up") as Style;
                }
                else if (status == 2)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_Down") as Style;
                }
                else if (status == 3)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_UpperLimit") as Style;
                }
                else if (status == 4)
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_LowerLimit") as Style;
                }
                else
                {
                    return Func.GetResource("QuoteListBuySellLabelStyle_Par") as Style;
                }
            }
            else if (select == "5")
            {
                if (status == 0)
                {
                    return Func.GetResource("OptionTrader_BG_Par") as SolidColorBrush;
                }
                else if (status == 1)
                {
                    // Mode 5 uses fixed colors for its two active states: status 1 gives a grey
                    // parsed from the hex string, status 2 the named SkyBlue, each as a new brush
                    // on every call.
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("#CCCCCC");
                }
                else if (status == 2)
                {
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("SkyBlue");
                }
                else
                {
                    // Statuses 3 and 4 have no entry in this mode and fall back to the flat brush.
                    return Func.GetResource("OptionTrader_BG_Par") as SolidColorBrush;
                }
            }
            else if (select == "6")
            {
                if (status == 0)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Par2") as Style;
                }
                else if (status == 1)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Up2") as Style;
                }
                else if (status == 2)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Down2") as Style;
                }
                else if (status == 3)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_UpperLimit2") as Style;
                }
                else if (status == 4)
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_LowerLimit2") as Style;
                }
                else
                {
                    return Func.GetResource("OptionTrader_BuySellButtonStyle_Par2") as Style;
                }
            }
            else if (select == "7")
            {
                // Only the sign matters: status -3 gives green, while 0 and any positive value
                // give red.
                if (status < 0)
                    return Brushes.Green;
                else return Brushes.Red;
            }
            else if (select == "8")
            {
                // With the default relative mapping, (0,0) to (0,1) runs the gradient from the top
                // edge to the bottom edge of the target.
                LinearGradientBrush myGradient = new LinearGradientBrush();
                myGradient.StartPoint = new Point(0, 0);
                myGradient.EndPoint = new Point(0, 1);
                SolidColorBrush background1 = Func.GetResource("OptionTrader.TargetQuote.Background1") as SolidColorBrush;
                SolidColorBrush background2 = Func.GetResource("OptionTrader.TargetQuote.Background2") as SolidColorBrush;
                // The first stop at offset 0.5 makes the top half a solid Background1, which then
                // blends into Background2 at the bottom. If either resource is missing, background1
                // or background2 is null and .Color throws NullReferenceException.
                myGradient.GradientStops.Add(new GradientStop(background1.Color, 0.5));
                myGradient.GradientStops.Add(new GradientStop(background2.Color, 1.0));
                // The gradient is built before this check, so every status in mode 8 needs both
                // background resources, even 3 and 4, which return limit brushes instead; every
                // other status shares the gradient.
                if (status == 0)
                {
                    return myGradient;
                }
                else if (status == 1)
                {
                    return myGradient;
                }
                else if (status == 2)
                {
                    return myGradient;
                }
                else if (status == 3)//上漲停
                {
                    return Func.GetResource("OptionTrader_BG_UpperLimit") as SolidColorBrush;
                }
                else if (status == 4)//下跌停
                {
                    return Func.GetResource("OptionTrader_BG_LowerLimit") as SolidColorBrush;
                }
                else
                {
                    return myGradient;
                }
            }
            else
            {
                //3:UpperLimit 上漲停
                //4:LowerLimit 下跌停
                if (status == 3)
                {
                    // Any parameter not matched above, including null or "2", lands here: limit
                    // statuses get their own highlight brushes and all other statuses the general
                    // one.
                    return Func.GetResource("OptionTrader_BG_UpperLimit_Highlight") as SolidColorBrush;
                }
                else if (status == 4)
                {
                    return Func.GetResource("OptionTrader_BG_LowerLimit_Highlight") as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("OptionTrader_BG_Highlight") as SolidColorBrush;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only; a two-way binding that writes back through this
            // converter throws.
            throw new NotSupportedException();
        }
    }
}
