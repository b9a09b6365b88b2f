/*
 * Extends AutoCompleteBox so that Enter, pressed while the drop-down is closed, is marked
 * unhandled and skips the base control, leaving it free to bubble to outer handlers. It also adds
 * a HandleKeyEvents dependency property defaulting to true, which the key override does not check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Quote
{
    /// <summary>
    /// Adds a key handling property to allow additional key bindings to an items control
    /// </summary>
    public class MyAutoCompleteBox : AutoCompleteBox
    {
        public bool HandleKeyEvents
        {
            get { return (bool)GetValue(HandleKeyEventsProperty); }
            set { SetValue(HandleKeyEventsProperty, value); }
        }

        public static readonly DependencyProperty HandleKeyEventsProperty =
            DependencyProperty.Register("HandleKeyEvents", typeof(bool), typeof(MyAutoCompleteBox), new PropertyMetadata(true));

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (this.IsDropDownOpen == false)
                {

                    // Returning before base.OnKeyDown keeps the control from acting on Enter, and
                    // Handled set to false lets the event keep routing.
                    e.Handled = false;
                    return;
                }
            }
            base.OnKeyDown(e);
        }
    }
}
