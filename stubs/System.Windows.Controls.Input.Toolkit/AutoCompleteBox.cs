// Stand-in for the WPF Toolkit's AutoCompleteBox (assembly System.Windows.Controls.Input.Toolkit, namespace
// System.Windows.Controls) with PopulatingEventArgs and RoutedPropertyChangingEventArgs<T>. A text box with a drop-down
// list of ItemsSource: typing raises Populating (the callers fill the list) and opens the list when it has items; the
// list is shown as given (FilterMode None). Picking an item (click or Enter) sets SelectedItem and the text (the
// ValueMemberPath property, else the item's text) and closes the list; each closing raises DropDownClosing.
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public enum AutoCompleteFilterMode
    {
        None
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>
    /// This stub has no Parameter or Cancel, unlike the toolkit's PopulatingEventArgs, so a handler
    /// cannot defer the list; it opens as soon as the handlers return.
    /// </summary>
    public class PopulatingEventArgs : RoutedEventArgs
    {
    }

    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    /// <summary>
    /// This stub has no OldValue, NewValue or Cancel, unlike the toolkit's, so a DropDownClosing
    /// handler cannot keep the list open.
    /// </summary>
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
    }

    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((AutoCompleteBox)d).OnTextChanged()));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteBox));
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((AutoCompleteBox)d).OnIsDropDownOpenChanged((bool)e.NewValue)));
        /// <summary>
        /// FilterMode defaults to None and is never read here; the toolkit defaults to StartsWith
        /// and filters ItemsSource by the text.
        /// </summary>
        public static readonly DependencyProperty FilterModeProperty = DependencyProperty.Register("FilterMode", typeof(AutoCompleteFilterMode), typeof(AutoCompleteBox));
        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register("ValueMemberPath", typeof(string), typeof(AutoCompleteBox));

        private TextBox textBox;
        private ListBox selector;
        private bool writingText;

        public AutoCompleteBox()
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBox), "Text");
            FrameworkElementFactory list = new FrameworkElementFactory(typeof(ListBox), "Selector");
            list.SetValue(ItemsControl.ItemsSourceProperty, new TemplateBindingExtension(ItemsSourceProperty));
            list.SetValue(ItemsControl.ItemTemplateProperty, new TemplateBindingExtension(ItemTemplateProperty));
            list.SetValue(FrameworkElement.MinWidthProperty, new TemplateBindingExtension(ActualWidthProperty));
            list.SetValue(FrameworkElement.MaxHeightProperty, 240.0);
            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup), "Popup");
            popup.SetValue(Popup.IsOpenProperty, new TemplateBindingExtension(IsDropDownOpenProperty));
            popup.AppendChild(list);
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(text);
            root.AppendChild(popup);
            Template = new ControlTemplate(typeof(AutoCompleteBox)) { VisualTree = root };
            Focusable = false;
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }

        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }

        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }

        public AutoCompleteFilterMode FilterMode { get { return (AutoCompleteFilterMode)GetValue(FilterModeProperty); } set { SetValue(FilterModeProperty, value); } }

        public string ValueMemberPath { get { return (string)GetValue(ValueMemberPathProperty); } set { SetValue(ValueMemberPathProperty, value); } }

        public event RoutedEventHandler TextChanged;

        public event PopulatingEventHandler Populating;

        public event RoutedPropertyChangingEventHandler<bool> DropDownClosing;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBox = GetTemplateChild("Text") as TextBox;
            selector = GetTemplateChild("Selector") as ListBox;
            if (textBox != null)
            {
                textBox.Text = Text;
                textBox.TextChanged += (s, e) =>
                {
                    if (writingText)
                        return;
                    SetCurrentValue(SelectedItemProperty, null);
                    SetCurrentValue(TextProperty, textBox.Text);
                    Populate();
                };
            }
            if (selector != null)
            {
                selector.PreviewMouseLeftButtonUp += (s, e) =>
                {
                    if (ItemsControl.ContainerFromElement(selector, e.OriginalSource as DependencyObject) is ListBoxItem item)
                        Commit(selector.ItemContainerGenerator.ItemFromContainer(item));
                };
            }
        }

        /// <summary>Asks the callers for the list of the typed text and shows what they give.</summary>
        private void Populate()
        {
            if (string.IsNullOrEmpty(Text))
            {
                IsDropDownOpen = false;
                return;
            }
            Populating?.Invoke(this, new PopulatingEventArgs());
            if (ItemsSource != null && ItemsSource.GetEnumerator().MoveNext())
                IsDropDownOpen = true;
        }

        private void OnTextChanged()
        {
            if (textBox != null && textBox.Text != Text)
            {
                writingText = true;
                textBox.Text = Text;
                textBox.CaretIndex = textBox.Text.Length;
                writingText = false;
            }
            TextChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void OnIsDropDownOpenChanged(bool open)
        {
            if (!open)
                DropDownClosing?.Invoke(this, new RoutedPropertyChangingEventArgs<bool>());
            else if (selector != null)
                selector.SelectedIndex = -1;
        }

        private void Commit(object item)
        {
            if (item == null)
                return;
            SelectedItem = item;
            string path = ValueMemberPath;
            object value = string.IsNullOrEmpty(path) ? item : item.GetType().GetProperty(path)?.GetValue(item, null);
            Text = Convert.ToString(value);
            IsDropDownOpen = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsDropDownOpen && selector != null && (e.Key == Key.Up || e.Key == Key.Down))
            {
                int index = selector.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                if (index >= -1 && index < selector.Items.Count)
                    selector.SelectedIndex = index;
                if (index >= 0 && index < selector.Items.Count)
                    selector.ScrollIntoView(selector.Items[index]);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsDropDownOpen && e.Key == Key.Enter && selector != null && selector.SelectedItem != null)
            {
                Commit(selector.SelectedItem);
                e.Handled = true;
            }
            else if (IsDropDownOpen && e.Key == Key.Escape)
            {
                IsDropDownOpen = false;
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!IsKeyboardFocusWithin && (selector == null || !selector.IsKeyboardFocusWithin))
                IsDropDownOpen = false;
        }
    }
}
