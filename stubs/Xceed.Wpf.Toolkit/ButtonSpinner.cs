// Stand-in for the Xceed WPF toolkit's ButtonSpinner (with SpinEventArgs and SpinDirection): a content control with
// an up and a down button beside its content; the buttons and the Up/Down keys raise Spin with the direction.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    public class ButtonSpinner : ContentControl
    {
        public ButtonSpinner()
        {
            Focusable = false;
            Template = SpinTemplate.Create(typeof(ButtonSpinner), new FrameworkElementFactory(typeof(ContentPresenter)), (c, d) => ((ButtonSpinner)c).OnSpin(d));
        }

        /// <summary>
        /// Spin is a plain CLR event here, so only handlers added to this control's Spin are
        /// called; in the toolkit it wraps a bubbling routed event declared on the Spinner base
        /// class, so handlers attached on an ancestor are never reached in this stub.
        /// </summary>
        public event EventHandler<SpinEventArgs> Spin;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsEnabled && (e.Key == Key.Up || e.Key == Key.Down))
            {
                OnSpin(e.Key == Key.Up ? SpinDirection.Increase : SpinDirection.Decrease);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnSpin(SpinDirection direction)
        {
            Spin?.Invoke(this, new SpinEventArgs(direction));
        }
    }

    /// <summary>The control templates with the two spin buttons on the right.</summary>
    internal static class SpinTemplate
    {
        internal static ControlTemplate ForTextBox(Type owner, Action<Control, SpinDirection> spin)
        {
            FrameworkElementFactory host = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
            host.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            return Create(owner, host, spin);
        }

        internal static ControlTemplate Create(Type owner, FrameworkElementFactory content, Action<Control, SpinDirection> spin)
        {
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            foreach (SpinDirection direction in new[] { SpinDirection.Increase, SpinDirection.Decrease })
            {
                FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton));
                button.SetValue(ContentControl.ContentProperty, direction == SpinDirection.Increase ? "\u25B4" : "\u25BE");
                button.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
                button.SetValue(UIElement.FocusableProperty, false);
                button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => spin((Control)((FrameworkElement)s).TemplatedParent, direction)));
                buttons.AppendChild(button);
            }
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(buttons);
            panel.AppendChild(content);
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.AppendChild(panel);
            return new ControlTemplate(owner) { VisualTree = border };
        }
    }
}
