/*
 * Holds the order-entry control's state and builds it. The constructor first wires the control's
 * event handlers and reads the app settings. It then fetches the quote, trade and member APIs on a
 * worker thread, hooks each API that was obtained and connects the trade and member ones. Last, it
 * hands the caller's order values to SetData. The double-price overloads format the price as text
 * and forward it, and the kernel32 imports read INI files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using I4Framework.Svc;
using TCMemberLoginAPILib;
using TCoreAPI;
using Quote;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace NewOrderBox
{
    /// <summary>
    /// The box's state, its constructors and the Win32 INI readers the settings lookups use.
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// These three are set only by the worker thread in the constructor and can stay null,
        /// which is why each one is null-checked before it is hooked.
        /// </summary>
        private TCQuoteAPIEx QuoteAPI;
        private CTCTradeAPIEx TradeAPI;
        private MemberLoginAPI memberAPI;

        private OrderBoxData orderData;
        private SymbolData symbolData = new SymbolData();
        private FiveData fiveData = new FiveData();
        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        private List<string> m_list_subSymbol = new List<string>();
        private List<string> m_list_account;
        private Dictionary<string, ADIAccount> accountMap = new Dictionary<string, ADIAccount>();
        private Dictionary<string, ADIAccount> accountGroupMap = new Dictionary<string, ADIAccount>();
        private Dictionary<string, List<string>> accountGroupDetail = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// The quote topic whose OnSetTopic makes the box read its sliced and iceberg settings again.
        /// </summary>
        private string topic = "NewOrderBox_Setting";
        private string m_account = "";
        private string m_brokerid = "";
        private string m_symbol = "";
        /// <summary>
        /// The selected order type's tag ("1" market, "2" limit, ...).
        /// </summary>
        private string OrderType = "0";
        private string price = "0";
        private string textprice = "0";
        private string symbol_underlying = "";
        private string price_underlying = "";
        private string m_end_date = "";
        private string m_delta = "";

        private int m_side;
        /// <summary>
        /// 0 new order, 1 close at market, 2 cover.
        /// </summary>
        private int m_type;
        /// <summary>
        /// 0 takes the order type from the combo box; the market buttons set 1.
        /// </summary>
        private int m_orderType;
        private int ordertype;
        private int price_list_flag;
        private int m_left_day;
        private int mIn_left_day;
        private int nowenable, nowtype, nowqty;
        private int now_iceberg_enable, now_iceberg_type, now_iceberg_qty, now_iceberg_ratio;
        private double min_delta;
        private decimal m_priceInterval;
        private long m_tradingPrice, m_bid, m_ask;
        private SolidColorBrush brush_up, brush_down;
        private bool needSetPrice, acclock, symbollock, Bconn, AutoHide, auto_close_order_window;

        /// <summary>
        /// Builds the box, hooks its controls and the quote, trade and member APIs of the framework's
        /// services, and loads the account and symbol.
        /// </summary>
        public OrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null, int OrderTypes = 0, string Price = "0")
        {
            InitializeComponent();
            // ClearData runs before any handler, message registration or API hook exists, so no
            // callback can see fields from before the reset.
            ClearData();
            // These registrations let the box receive messages named for symbol and account
            // changes, which are sent from elsewhere in the framework.
            Func.RegisterMessage(this, "NewOrderBox_ChangeSymbol", false);
            Func.RegisterMessage(this, "NewOrderBox_ChangeAccount", false);

            Loaded += OrderBox_Loaded;
            Unloaded += OrderBox_Unloaded;
            checkBox_stopProfit.Click += checkBox_stopProfit_Click;
            checkBox_stopLoss.Click += checkBox_stopLoss_Click;
            buttonSpinner_price.Spin += buttonSpinner_price_Spin;
            buttonSpinner_stopPrice.Spin += buttonSpinner_stopPrice_Spin;
            buttonSpinner_limitPrice.Spin += buttonSpinner_limitPrice_Spin;
            intUpDown_tick.ValueChanged += intUpDown_tick_ValueChanged;
            textBox_contract.Populating += textBox_contract_Populating;
            textBox_contract.PreviewKeyDown += textBox_contract_PreviewKeyDown;
            textBox_contract.DropDownClosing += textBox_contract_DropDownClosing;
            floatingTip.MouseLeave += floatingTip_MouseLeave;
            btn_priceList1.Click += btn_priceList1_Click;
            btn_priceList2.Click += btn_priceList2_Click;
            btn_priceList3.Click += btn_priceList3_Click;
            combobox_PositionEffect.SelectionChanged += combobox_PositionEffect_SelectionChanged;
            combobox_OrderType.SelectionChanged += combobox_OrderType_SelectionChanged;
            btn_buy.Click += btn_buy_Click;
            btn_sell.Click += btn_sell_Click;
            btn_buyMarket.Click += btn_buyMarket_Click;
            btn_sellMarket.Click += btn_sellMarket_Click;

            // TryParse leaves the out value at 0 when the setting is not a number. "6" gives 6,
            // but "six" gives 0, and for min_delta "0.1" gives 0.1 while "x" gives 0.
            int.TryParse(Func.GetAppCommonProperty("OrderBoxMinLeftDay", "6").ToString(), out mIn_left_day);
            double.TryParse(Func.GetAppCommonProperty("OrderBoxMinDelta", "0.1").ToString(), out min_delta);
            // Only the exact text "1" turns AutoHide on. The default "1" gives true, while "0",
            // "true" or "yes" give false.
            AutoHide = Func.GetAppCommonProperty("AutoHideOrderBox", "1").ToString() == "1";
            // The `as` cast gives null if the resource is some other kind of Brush, such as a
            // gradient. The fallbacks Brushes.Red and Brushes.Green are solid, so the defaults
            // pass the cast.
            brush_up = Func.GetResource("NewOrderBox_FG_Up", Brushes.Red) as SolidColorBrush;
            brush_down = Func.GetResource("NewOrderBox_FG_Down", Brushes.Green) as SolidColorBrush;

            // The APIs are made on a worker thread (a multithreaded apartment), as Connect gets them.
            Thread th = new Thread(() =>
            {
                Svc.GetQuoteApi(Func.GetSystemConfig("I4Framework", "DefaultQuoteSvcPort"), out QuoteAPI, "NewOrderBox");
                TradeAPI = Trade.GetTradeAPI();
                memberAPI = Member.GetMemterAPI();
            });
            th.Start();
            // Join blocks the UI thread until all three fetches finish. That way the null checks
            // below see whatever the worker assigned.
            th.Join();
            if (QuoteAPI != null)
            {
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
            }
            // The box's own trade API is hooked before it connects, so the account list it reports
            // on connecting fills the box's accounts.
            if (TradeAPI != null)
            {
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                Trade.Connect(TradeAPI);
            }
            if (memberAPI != null)
            {
                memberAPI.OnServerTimeDiff += OnServerTimeDiff;
                // As with the trade API, the handler is added before Connect is called.
                Member.Connect(memberAPI);
            }

            // SetData comes last, after the APIs are fetched and hooked. With only the required
            // arguments, underlying is "", list_account is null, the order type is 0 and the price
            // is "0".
            SetData(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price);
        }

        /// <summary>
        /// The position window (Order) passes the price as a number.
        /// </summary>
        public OrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying, List<string> list_account, int OrderTypes, double Price)
            : this(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price.ToString())
        {
        }

        /// <summary>
        /// double.ToString uses the current culture, so 12.5 is passed on as "12,5" when the
        /// culture writes decimals with a comma.
        /// </summary>
        public void SetData(int type, string account, string brokerid, string symbol, int qty, int side, string underlying, List<string> list_account, int OrderTypes, double Price)
        {
            SetData(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price.ToString());
        }

        /// <summary>
        /// The tick count a stop-loss or stop-profit leg starts with when its box is ticked.
        /// </summary>
        private int GetDefaultTick()
        {
            // This keeps its default value of 0, which is also what it holds when TryParse fails.
            int tick;
            // A setting of "3" gives 3 ticks. Text that is not a whole number, such as "1.5",
            // gives 0.
            int.TryParse(Func.GetAppCommonProperty("StopLossProfitDefaultTick", "1").ToString(), out tick);
            return tick;
        }

        /// <summary>
        /// The char[] overload returns the whole buffer, including embedded null characters. With a
        /// null section or key, the API writes a list of names separated by nulls, and a
        /// StringBuilder would stop at the first one. The return value is the number of characters
        /// copied.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, char[] returnedString, int size, string filePath);

        /// <summary>
        /// The StringBuilder overload suits reading a single value. Size must not exceed the
        /// builder's capacity, and a value longer than the buffer is cut to fit.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string filePath);

        /// <summary>
        /// This writes the section as "key=value" entries, each ending in a null, with a second
        /// null after the last one. The caller allocates and frees the unmanaged buffer, and a
        /// return of size - 2 means the section did not fit.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileSection(string section, IntPtr returnedString, int size, string filePath);
    }
}
