using System.Windows;
using System.Windows.Controls;

namespace Quote
{
    /// <summary>
    /// The quote app's main page (Prop.MainPage): the category tree, the quote list "u1" and the option board
    /// "tq" in one place (the tree shows one of them), the depth panel, the custom tiles and the fill log.
    /// </summary>
    public partial class QuotePage : UserControl
    {
        public QuotePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the symbol search; the symbol chosen there positions the category tree ("SearchedSymbol").
        /// </summary>
        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            SymbolLookupWindow2 window = new SymbolLookupWindow2();
            window.Loaded += (s, a) => window.ResetSymbolLookup();
            window.Show();
        }
    }
}
