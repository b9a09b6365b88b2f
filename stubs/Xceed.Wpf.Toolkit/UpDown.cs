// Stand-in for the Xceed WPF toolkit's numeric up-down boxes (IntegerUpDown, DecimalUpDown, DoubleUpDown) and the
// toolkit's XAML namespace http://schemas.xceed.com/wpf/xaml/toolkit. A text box holding a nullable number: typing a
// number sets Value, setting Value writes the text (in FormatString), and the spin buttons, Up/Down keys and the
// wheel step Value by Increment within Minimum and Maximum. Each change of Value raises ValueChanged.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
        public IntegerUpDown() { Increment = 1; }
    }

    public class DecimalUpDown : UpDownBase<decimal>
    {
        public DecimalUpDown() { Increment = 1m; }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        public DoubleUpDown() { Increment = 1d; }
    }

    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDownBase<T>)d).OnValueChanged(e)));
        /// <summary>
        /// Minimum and Maximum default to null here, so an unset bound limits neither stepping nor
        /// typing, and a step from an empty box starts at 0. The toolkit's IntegerUpDown,
        /// DecimalUpDown and DoubleUpDown default them to their type's MinValue and MaxValue.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T?), typeof(UpDownBase<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T?), typeof(UpDownBase<T>));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T?), typeof(UpDownBase<T>));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(UpDownBase<T>),
            new PropertyMetadata("", (d, e) => ((UpDownBase<T>)d).WriteText()));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private bool syncing;

        protected UpDownBase()
        {
            Template = SpinTemplate.ForTextBox(typeof(UpDownBase<T>), (c, d) => ((UpDownBase<T>)c).Step(d));
        }

        public T? Value { get { return (T?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        public T? Minimum { get { return (T?)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }

        public T? Maximum { get { return (T?)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }

        public T? Increment { get { return (T?)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }

        public string FormatString { get { return (string)GetValue(FormatStringProperty); } set { SetValue(FormatStringProperty, value); } }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!syncing)
                WriteText();
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void WriteText()
        {
            syncing = true;
            Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : "";
            syncing = false;
        }

        /// <summary>Typed text that reads as a number becomes Value; empty text clears it.</summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (syncing)
                return;
            syncing = true;
            try
            {
                if (Text.Trim() == "")
                    Value = null;
                else if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal number))
                    Value = (T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
            }
            finally
            {
                syncing = false;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            WriteText();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Up || e.Key == Key.Down) && !IsReadOnly)
            {
                Step(e.Key == Key.Up ? SpinDirection.Increase : SpinDirection.Decrease);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (IsKeyboardFocusWithin && !IsReadOnly)
            {
                Step(e.Delta > 0 ? SpinDirection.Increase : SpinDirection.Decrease);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }

        private void Step(SpinDirection direction)
        {
            decimal step = Convert.ToDecimal(Increment ?? default(T)) * (direction == SpinDirection.Increase ? 1 : -1);
            decimal next = Value.HasValue ? Convert.ToDecimal(Value.Value) + step : Convert.ToDecimal(Minimum ?? default(T));
            if (Minimum.HasValue && next < Convert.ToDecimal(Minimum.Value))
                next = Convert.ToDecimal(Minimum.Value);
            if (Maximum.HasValue && next > Convert.ToDecimal(Maximum.Value))
                next = Convert.ToDecimal(Maximum.Value);
            Value = (T)Convert.ChangeType(next, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
