/*
 * Turns a download percentage into the fill of a progress bar: the value, 0 to 100, is scaled to a
 * 0–1 fraction that marks where a left-to-right gradient switches from solid blue to transparent.
 * Zero progress returns a transparent colour without building a brush, and reverse conversion is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace APPManager.Converter
{
    /// <summary>
    /// Convert expects the bound value to be a boxed double; a boxed int or any other type fails
    /// the cast with InvalidCastException.
    /// </summary>
    class DownloadProgressConverter : IValueConverter
    {
        /// <summary>
        /// （转换类必须实现IValueConverter，此方法为将原类型值value转变为目标类型targetType的实现体）
        /// 此处参数value的类型为double（该类用于处理进度条进度），值取值范围为0至100。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>返回画刷绘制区域</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 计算当前进度与总进度的比值（浮点类型），目的为了与渐变轴进度数据进行比较
            double data = ((double)value / 100);

            // 若转换前进度为0，返回一个颜色为透明的绘制区域
            if (data == 0)
            {
                return Colors.Transparent;
            }
            // 添加一个画刷（该画刷以加载环渐变的方式进行绘制）
            else
            {
                // 渐变画刷：转换前进度大于0小于100
                LinearGradientBrush brush = new LinearGradientBrush();
                // Any positive fraction takes this branch, while a negative value falls to the
                // else branch and yields a fully transparent brush.
                if (data >= 0)
                {
                    // Relative points from (0,0) to (1,0) run the gradient across the element's
                    // full width, left to right.
                    brush.StartPoint = new System.Windows.Point(0, 0);
                    brush.EndPoint = new System.Windows.Point(1, 0);

                    // For 40, the fraction is 0.4: stops at 0.0 and 0.4 are blue and stops at 0.4
                    // and 1 are transparent, and the two stops sharing offset 0.4 give a hard edge
                    // instead of a fade, so 40% of the width looks filled.
                    brush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#286BCC"), 0.0));
                    brush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#286BCC"), data));
                    brush.GradientStops.Add(new GradientStop(Colors.Transparent, data));
                    brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                }
                else
                {
                    brush.StartPoint = new System.Windows.Point(0, 0);
                    brush.EndPoint = new System.Windows.Point(1, 0);
                    brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
                    brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                }
                return brush;
            }
        }

        /// <summary>
        /// （转换类必须实现IValueConverter，此方法为将目标类型targetType转化为类型原值value的实现体）
        /// 不支持反向转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws on every call, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
