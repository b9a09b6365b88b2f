//Framework Namespace
using I4Framework;
using I4Framework.Define;
using System.Collections.Generic;

//Core
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Timers;

//Application
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;

//API
using TCoreAPI;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    /// 

    public partial class OrderBox : UserControl
    {

        /// <summary>
        /// Reconfigures the order entry panel each time a new order type is picked in
        /// combobox_OrderType. The selected item's Tag is stored in OrderType and then picks a
        /// branch. Most branches look up the matching key in dict_orderTypeMatrix, show on
        /// orderData only the time-in-force choices listed there, and pick a default entry in
        /// combobox_TimeInForce. Each branch then sets grid row heights so only the price rows its
        /// type needs are shown, and where a price is needed it is seeded from the quote fields on
        /// orderData according to m_side, or from the price field. ShowHideIceberg runs last, after
        /// OrderType and the layout are updated, and any exception is logged instead of rethrown.
        /// </summary>
        private void combobox_OrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Everything runs inside one try block so an exception in a WPF event handler is
            // logged instead of escaping into the dispatcher. Controls already changed before the
            // exception keep their new state, so the panel can be left partly reconfigured.
            try
            {
                // SelectedIndex is -1 when the selection is cleared, for example while the item
                // list is being rebuilt. Returning here leaves OrderType and the whole layout as
                // they were.
                if (combobox_OrderType.SelectedIndex < 0) return;
                // The stop row label is reset to the "Stop" resource on every change. Only the MIT
                // and LIT branches overwrite it with "Touch", so moving from one of those back to
                // another type restores the label.
                text_stopPrice.Text = Func.GetResource("NewOrderBox.k08", "Stop").ToString();

                    // The as cast gives null if the selected item is not a ComboBoxItem. The Tag
                    // access on the next line then throws, which the catch block logs, and nothing
                    // after this point runs.
                    ComboBoxItem item = combobox_OrderType.SelectedItem as ComboBoxItem;
                    // OrderType is set before the switch. A Tag that matches no case still updates
                    // OrderType and still reaches ShowHideIceberg, but leaves every other control
                    // unchanged.
                    OrderType = item.Tag.ToString();

                    // Tags are compared as strings, so an item's Tag must be text (or an object
                    // whose ToString gives) exactly such as "1" or "20". A Tag of " 1" or an
                    // integer formatted another way matches no case.
                    switch (item.Tag.ToString())
                    {
                        // Tag "1" uses the "MARKET" matrix entry and shows a fixed text instead of
                        // an editable price.
                        case "1":
                            // needSetPrice is cleared only by the branches whose price row shows
                            // fixed text. The LIMIT, stop and touch branches do not assign it, so
                            // it keeps whatever value it had before.
                            needSetPrice = false;
                            // Checking ContainsKey first avoids a KeyNotFoundException when the
                            // matrix has no "MARKET" entry. In that case the six visibility flags
                            // are not touched and keep the values set by the previous selection.
                            if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                            {
                                // The list holds the allowed time-in-force codes for this order
                                // type. Contains matches whole entries, case-sensitively, so a
                                // list entry of "rod" would not show the ROD choice.
                                List<string> ls = dict_orderTypeMatrix["MARKET"];

                                // Each of the six flags is set either way, Visible or Collapsed,
                                // so a choice allowed by the previous order type is hidden again
                                // when this list lacks it.
                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                // GTC and GTD flags are updated here, but no default index is
                                // chosen for them below; the default is picked only from ROD, IOC
                                // and FOK.
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            // Market-style branches ("1" and "20") prefer IOC, then FOK, then ROD.
                            // The code pairs index 1 with IOC, 2 with FOK and 0 with ROD, so the
                            // order of items in combobox_TimeInForce must match. Example: a list
                            // of ["ROD","IOC"] gives index 1 here, while the LIMIT branch would
                            // give 0. If none of the three is visible, SelectedIndex keeps its old
                            // value.
                            if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                            else if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;

                            // For GridLength the number is ignored when the unit is Auto; the row
                            // sizes to its content. Setting the other rows to a fixed height of 0
                            // collapses them, so only the single price row is shown.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            // The tick row is hidden for every branch that shows fixed price text,
                            // and shown again only by the LIMIT branch.
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            // The read-only market box replaces the editable price box in the same
                            // row; both live in grid_price, so only one of them is visible at a
                            // time.
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // Only the MARKET branch writes the localised "Market" resource here.
                            // The other fixed-text branches write "-".
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k09", "Market").ToString();
                            // The spinner is disabled so the hidden editable price cannot be
                            // stepped while fixed text is displayed. The LIMIT branch turns it
                            // back on.
                            buttonSpinner_price.IsEnabled = false;
                            break;
                        // Tag "2" uses the "LIMIT" matrix entry and is the only branch that shows
                        // the editable price box with the tick row and an enabled spinner.
                        case "2":
                            // As with every matrix-driven branch, a missing "LIMIT" key leaves the
                            // flags from the previous selection in place.
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                List<string> ls = dict_orderTypeMatrix["LIMIT"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            // Limit-style branches, and every matrix-driven branch except "1" and
                            // "20", prefer ROD, then IOC, then FOK. Example: a list of
                            // ["IOC","FOK"] hides ROD, so index 1 is chosen.
                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            // Only the single price row is shown; the stop, market and limit rows
                            // are collapsed to height 0.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            // Making the tick row visible undoes the Collapsed value left by a
                            // previous fixed-text selection.
                            grid_tick.Visibility = Visibility.Visible;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            // This swap reverses the market-text branches: the fixed text box is
                            // hidden and the editable price box is shown.
                            textBox_price_market.Visibility = Visibility.Collapsed;
                            textBox_price.Visibility = Visibility.Visible;

                            // Re-enables the price spinner that the fixed-text branches disable.
                            buttonSpinner_price.IsEnabled = true;
                            // The price field is compared with the text "0". Only that exact text
                            // makes the box take a default from the quotes; any other value, such
                            // as "25.5", is copied in as it is by the else line below, and a value
                            // like "0.0" is not treated as zero.
                            if (price == "0")
                            {
                                // m_side picks the quote: 2 takes orderData.Bid and 1 takes
                                // orderData.Ask. Any other value falls through to the last-trade
                                // logic below.
                                if (m_side == 2) textBox_price.Text = orderData.Bid;
                                else if (m_side == 1) textBox_price.Text = orderData.Ask;
                                else
                                {
                                    // Price only receives the TryParse output. The text of
                                    // TradingPrice, not the parsed number, is what goes into the
                                    // box, so its formatting is kept.
                                    decimal Price = 0;
                                    // decimal.TryParse uses the current culture and never throws.
                                    // It returns false for text that is not a number in that
                                    // culture, or that is null.
                                    bool Cvt = decimal.TryParse(orderData.TradingPrice, out Price);
                                    // Example: TradingPrice "101.5" parses, so the box shows
                                    // "101.5". Text such as "N/A" fails, and the mid price from
                                    // symbolData is used instead.
                                    if (Cvt)
                                    {
                                        textBox_price.Text = orderData.TradingPrice;
                                    }
                                    else
                                    {
                                        // This fallback is used only in the LIMIT branch when
                                        // m_side is neither 1 nor 2 and the last-trade text does
                                        // not parse. No other branch reads symbolData.
                                        textBox_price.Text = symbolData.Mid;
                                    }
                                }
                            }
                            else textBox_price.Text = price.ToString();

                            // Tags "3", "4", "7", "8", "300" and "400" do not set grid_tick, the
                            // market text box, the price box or the spinner. Because grid_price is
                            // collapsed for them, those controls keep their earlier state but are
                            // not shown.
                            break;

                        // Tag "3" uses the "STOP" matrix entry and shows the stop row together
                        // with the market row.
                        case "3":
                            // A missing "STOP" key leaves the time-in-force flags and, if none of
                            // ROD, IOC or FOK is visible, the current time-in-force index
                            // unchanged.
                            if (dict_orderTypeMatrix.ContainsKey("STOP"))
                            {
                                List<string> ls = dict_orderTypeMatrix["STOP"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            // The single price row is hidden. The stop and market rows are shown
                            // sized to content, and the limit row is collapsed.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_limitPrice.Height = new GridLength(0);

                            // The stop price is seeded on every selection of this type, using Bid
                            // when m_side is 2, Ask when 1, and TradingPrice otherwise. Unlike the
                            // LIMIT branch, the price field is not consulted and TradingPrice is
                            // copied without a parse check, so any text it holds is shown.
                            if (m_side == 2) textBox_stopPrice.Text = orderData.Bid;
                            else if (m_side == 1) textBox_stopPrice.Text = orderData.Ask;
                            else textBox_stopPrice.Text = orderData.TradingPrice;
                            // A value the user typed into the stop box earlier is replaced each
                            // time this type is selected again.
                            break;

                        // Tag "4" uses the "STPLMT" matrix entry and shows both the stop row and
                        // the limit row.
                        case "4":
                            if (dict_orderTypeMatrix.ContainsKey("STPLMT"))
                            {
                                List<string> ls = dict_orderTypeMatrix["STPLMT"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            // The stop and limit rows are shown and the market row is collapsed.
                            // This is the same layout used by "400" and LIT.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                            // Both prices are seeded from the same quote. Example: with m_side 1
                            // and Ask "50.2", the stop and limit boxes both show "50.2" until
                            // edited.
                            if (m_side == 2)
                            {
                                textBox_stopPrice.Text = orderData.Bid;
                                textBox_limitPrice.Text = orderData.Bid;
                            }
                            else if (m_side == 1)
                            {
                                textBox_stopPrice.Text = orderData.Ask;
                                textBox_limitPrice.Text = orderData.Ask;
                            }
                            else
                            {
                                textBox_stopPrice.Text = orderData.TradingPrice;
                                textBox_limitPrice.Text = orderData.TradingPrice;
                            }

                            break;

                        // Tag "20" uses the "BST" matrix entry and shows "-" in the fixed price
                        // box.
                        case "20": //BST
                            needSetPrice = false;
                            // The flag updates match the MARKET branch, but the key looked up is
                            // "BST".
                            if (dict_orderTypeMatrix.ContainsKey("BST"))
                            {
                                List<string> ls = dict_orderTypeMatrix["BST"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            // This branch uses the same IOC-first preference as the MARKET branch;
                            // the other fixed-text branches below prefer ROD.
                            if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;
                            else if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;

                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            // Layout and spinner state here are the same as for MARKET. Only the
                            // displayed text differs, "-" instead of the localised resource.
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // A plain "-" is written, not a resource lookup, so this text is not
                            // localised.
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;
                            break;

                        // Tag "21" uses the "BSTL" matrix entry, with the fixed-text layout and a
                        // ROD-first default.
                        case "21": //BSTL
                            needSetPrice = false;
                            // The matrix key is "BSTL", so the allowed choices can differ from the
                            // "BST" entry used by Tag "20".
                            if (dict_orderTypeMatrix.ContainsKey("BSTL"))
                            {
                                List<string> ls = dict_orderTypeMatrix["BSTL"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;
                            break;

                        // Tag "22" reads the matrix under "5LVLMKT"; the key string must match the
                        // one the matrix was filled with, character for character.
                        case "22"://5LLMKT
                            needSetPrice = false;
                            // A missing "5LVLMKT" key leaves the previous selection's flags
                            // visible for this type.
                            if (dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                            {
                                List<string> ls = dict_orderTypeMatrix["5LVLMKT"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;
                            break;

                        // Tag "23" reads the matrix under "5LVLMTL" and otherwise behaves like Tag
                        // "22".
                        case "23":  //5LLMTL
                            needSetPrice = false;
                            // Dictionary lookups use the dictionary's own key comparer, so a key
                            // that differs only in case matches only if the dictionary was built
                            // with a comparer that ignores case.
                            if (dict_orderTypeMatrix.ContainsKey("5LVLMTL"))
                            {
                                List<string> ls = dict_orderTypeMatrix["5LVLMTL"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;
                            break;

                        // Tag "24" uses the "MTL" matrix entry with the same fixed-text layout and
                        // "-" display.
                        case "24"://MTL
                            needSetPrice = false;
                            // As with the other fixed-text types, the key check guards the indexer
                            // on the next line against a missing entry.
                            if (dict_orderTypeMatrix.ContainsKey("MTL"))
                            {
                                List<string> ls = dict_orderTypeMatrix["MTL"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;
                            break;
                        // Tag "300" does not consult dict_orderTypeMatrix. It always shows ROD,
                        // IOC and FOK, hides OPG, and has the stop and market layout of Tag "3".
                        case "300":
                            // GTC and GTD are not assigned in this branch, so they stay as the
                            // previous selection left them.
                            orderData.RODVisibility = Visibility.Visible;
                            orderData.IOCVisibility = Visibility.Visible;
                            orderData.FOKVisibility = Visibility.Visible;
                            orderData.OPGVisibility = Visibility.Collapsed;

                            // Index 0 is chosen unconditionally, which is the entry the code pairs
                            // with ROD in the other branches.
                            combobox_TimeInForce.SelectedIndex = 0;

                            // The row heights match the STOP branch: the stop and market rows are
                            // shown, and the price and limit rows are collapsed.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_limitPrice.Height = new GridLength(0);

                            // The stop price is seeded the same way as in the STOP branch, from
                            // Bid, Ask or TradingPrice according to m_side.
                            if (m_side == 2) textBox_stopPrice.Text = orderData.Bid;
                            else if (m_side == 1) textBox_stopPrice.Text = orderData.Ask;
                            else textBox_stopPrice.Text = orderData.TradingPrice;

                            break;

                        // Tag "400" also ignores the matrix, fixing ROD, IOC and FOK as visible
                        // and OPG as hidden, with the stop and limit layout of Tag "4".
                        case "400":
                            // The fixed ROD, IOC and FOK flags mean index 0 below always points at
                            // a visible choice.
                            orderData.RODVisibility = Visibility.Visible;
                            orderData.IOCVisibility = Visibility.Visible;
                            orderData.FOKVisibility = Visibility.Visible;
                            orderData.OPGVisibility = Visibility.Collapsed;

                            // The default is forced to index 0 without checking the flags, unlike
                            // the matrix-driven branches.
                            combobox_TimeInForce.SelectedIndex = 0;

                            // Stop and limit rows are shown sized to content, and the price and
                            // market rows are collapsed.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                            // Both the stop and limit boxes receive the same seeded quote, as in
                            // the STPLMT branch.
                            if (m_side == 2)
                            {
                                textBox_stopPrice.Text = orderData.Bid;
                                textBox_limitPrice.Text = orderData.Bid;
                            }
                            else if (m_side == 1)
                            {
                                textBox_stopPrice.Text = orderData.Ask;
                                textBox_limitPrice.Text = orderData.Ask;
                            }
                            else
                            {
                                textBox_stopPrice.Text = orderData.TradingPrice;
                                textBox_limitPrice.Text = orderData.TradingPrice;
                            }

                            break;
                        // Tag "10" uses the "HIT" matrix entry and shows "-" in the fixed price
                        // box, with a ROD-first default.
                        case "10":
                            needSetPrice = false;
                            // When "HIT" is absent, no flag changes, and the default index is
                            // chosen from whatever flags remain.
                            if (dict_orderTypeMatrix.ContainsKey("HIT"))
                            {
                                List<string> ls = dict_orderTypeMatrix["HIT"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            // Example: if the "HIT" list is ["FOK"], ROD and IOC are collapsed
                            // above, so index 2 is chosen.
                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            textBox_price_market.Text = "-";

                            buttonSpinner_price.IsEnabled = false;
                            break;
                        // Tag "11" uses the "JOIN" matrix entry and behaves like Tag "10" apart
                        // from the key.
                        case "11":
                            needSetPrice = false;
                            // The allowed choices come from the "JOIN" list alone; nothing is
                            // inherited from "HIT".
                            if (dict_orderTypeMatrix.ContainsKey("JOIN"))
                            {
                                List<string> ls = dict_orderTypeMatrix["JOIN"];
                                // Each of the six flags, including OPG, GTC and GTD, is set from
                                // the "JOIN" list.
                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);

                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;
                            break;
                        // Tag "7" uses the "MIT" matrix entry with the stop and market layout of
                        // Tag "3", but relabels the stop row.
                        case "7":   //MIT
                            // This overwrites the "Stop" label set at the top of the handler with
                            // the localised "Touch" resource. The reset at the top restores it on
                            // the next change to another type.
                            text_stopPrice.Text = Func.GetResource("NewOrderBox.k52", "Touch").ToString();

                            // When "MIT" is missing, the labels and layout still change, but the
                            // time-in-force flags keep their previous values.
                            if (dict_orderTypeMatrix.ContainsKey("MIT"))
                            {
                                List<string> ls = dict_orderTypeMatrix["MIT"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            // Same rows as STOP: the stop row, now labelled "Touch", and the
                            // market row are shown.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_limitPrice.Height = new GridLength(0);

                            // The touch price is seeded from Bid when m_side is 2, Ask when 1, and
                            // TradingPrice otherwise, replacing any earlier entry.
                            if (m_side == 2) textBox_stopPrice.Text = orderData.Bid;
                            else if (m_side == 1) textBox_stopPrice.Text = orderData.Ask;
                            else textBox_stopPrice.Text = orderData.TradingPrice;
                            break;

                        // Tag "8" uses the "LIT" matrix entry with the stop and limit layout of
                        // Tag "4", again with the stop row labelled "Touch".
                        case "8":   //LIT
                            // The same "NewOrderBox.k52" resource as MIT is used, so both touch
                            // types share one label text.
                            text_stopPrice.Text = Func.GetResource("NewOrderBox.k52", "Touch").ToString();

                            // The "LIT" list decides which time-in-force choices are shown for
                            // this type.
                            if (dict_orderTypeMatrix.ContainsKey("LIT"))
                            {
                                List<string> ls = dict_orderTypeMatrix["LIT"];

                                if (ls.Contains("ROD")) orderData.RODVisibility = Visibility.Visible;
                                else orderData.RODVisibility = Visibility.Collapsed;
                                if (ls.Contains("IOC")) orderData.IOCVisibility = Visibility.Visible;
                                else orderData.IOCVisibility = Visibility.Collapsed;
                                if (ls.Contains("FOK")) orderData.FOKVisibility = Visibility.Visible;
                                else orderData.FOKVisibility = Visibility.Collapsed;
                                if (ls.Contains("OPG")) orderData.OPGVisibility = Visibility.Visible;
                                else orderData.OPGVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTC")) orderData.GTCVisibility = Visibility.Visible;
                                else orderData.GTCVisibility = Visibility.Collapsed;
                                if (ls.Contains("GTD")) orderData.GTDVisibility = Visibility.Visible;
                                else orderData.GTDVisibility = Visibility.Collapsed;
                            }

                            if (orderData.RODVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 0;
                            else if (orderData.IOCVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 1;
                            else if (orderData.FOKVisibility == Visibility.Visible) combobox_TimeInForce.SelectedIndex = 2;

                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(0);
                            // The limit row is shown next to the relabelled stop row, and the
                            // market row is collapsed.
                            grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                            // Both boxes take the same quote. Example: with m_side 2 and Bid
                            // "49.8", the touch and limit boxes both show "49.8".
                            if (m_side == 2)
                            {
                                textBox_stopPrice.Text = orderData.Bid;
                                textBox_limitPrice.Text = orderData.Bid;
                            }
                            else if (m_side == 1)
                            {
                                textBox_stopPrice.Text = orderData.Ask;
                                textBox_limitPrice.Text = orderData.Ask;
                            }
                            else
                            {
                                textBox_stopPrice.Text = orderData.TradingPrice;
                                textBox_limitPrice.Text = orderData.TradingPrice;
                            }

                            break;
                    }


                    // Runs after every completed switch, including a Tag that matched no case, so
                    // it sees the new OrderType and row layout. It is skipped only when an
                    // exception was thrown earlier in the handler.
                    ShowHideIceberg();
            }
            catch (Exception ex)
            {
                // The exception is logged at the INFO level with its message and stack trace, then
                // swallowed. The control stays usable, but controls already changed keep their new
                // values.
                Func.SystemLogger(Define.LogStatus.INFO, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
