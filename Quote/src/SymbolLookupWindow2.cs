/*
 * A symbol search window built around an auto-complete box. Each Populating event sends the typed
 * text to the quote API and refills an observable list of ID/name pairs, up to a configured count.
 * When the drop-down closes with an item selected, a second lookup by that ID runs, and a
 * "SearchedSymbol" message carrying the first result and the ID is sent. If no API object was
 * assigned, one is fetched and connected on a background thread at load. List and drop-down
 * changes go through the Dispatcher. Escape, deactivation, the close button and a completed
 * selection all reset the box and close the window through HideWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using I4Framework;
using TCoreAPI;
using System.Threading;
using System.Windows.Threading;



namespace Quote
{
    /// <summary>
    /// Interaction logic for SymbolLookupWindow2.xaml
    /// </summary>
    public partial class SymbolLookupWindow2 : Window
    {
        /// <summary>
        /// If a caller assigns this before Loaded, the background connect is skipped. Otherwise it
        /// is set from a worker thread, so lookups made before that thread finishes still see null.
        /// </summary>
        public TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// The most results shown. The constructor replaces the default of 20 with the configured
        /// value.
        /// </summary>
        private int listResultCount = 20;
        /// <summary>
        /// Bound as the box's DataContext. It is cleared and refilled only inside Dispatcher
        /// callbacks.
        /// </summary>
        private ObservableCollection<SymbolLookupData> symbolList;
        TextBox textbox;
        public SymbolLookupWindow2()
        {
            InitializeComponent();

            // With the main window as owner, the lookup window is tied to the main window rather
            // than standing alone.
            Owner = Application.Current.MainWindow;


            this.Loaded += SymbolLookupWindow2_Loaded;
            this.MouseLeftButtonDown += SymbolLookupWindow2_MouseLeftButtonDown;
            this.PreviewKeyDown += SymbolLookupWindow2_PreviewKeyDown;
            this.LostFocus += SymbolLookupWindow2_LostFocus;
            this.Deactivated += SymbolLookupWindow2_Deactivated;



            symbolList = new ObservableCollection<SymbolLookupData>();
            TextContract.DataContext = symbolList;

            this.TextContract.Populating += TextContract_Populating;
            this.TextContract.DropDownClosing += TextContract_DropDownClosing;
            this.ButtonClose.Click += ButtonClose_Click;
            string resultCount = Func.GetAppProperty("KeyTrader.SymbolLookup.ResultCount", "20").ToString();
            // Convert.ToInt16 throws in the constructor on non-numeric text or values outside
            // -32768 to 32767. A value of zero or less means no results are ever added.
            listResultCount = Convert.ToInt16(resultCount);
        }

        private void SymbolLookupWindow2_Loaded(object sender, RoutedEventArgs e)
        {
           
            if (QuoteAPI == null)
            {
                // Runs the connect off the UI thread so loading does not block. The thread is
                // neither joined nor synchronized with later reads of QuoteAPI.
                Thread tr = new Thread(new ThreadStart(ConnectQuoteAPI));
                tr.Start();
            }
        }       

        #region private void ConnectQuoteAPI()
        /// <summary>
        /// 取得並連線 報價 API.
        /// </summary>
        private void ConnectQuoteAPI()
        {
            try
            {
                QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
                if (QuoteAPI != null)
                {
                    TCoreAPI.Quote.Connect(QuoteAPI, 0);
                }
            }
            catch (Exception ex)
            {
                // After a failure QuoteAPI may stay null, and later lookups pass it as it stands.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region private void SymbolLookupWindow2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        /// <summary>
        /// 按下　滑鼠左鍵 之事件處理.
        /// </summary>
        private void SymbolLookupWindow2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets any left press on the window surface drag the whole window.
            DragMove();
            
        }
        #endregion

        #region private void SymbolLookupWindow2_PreviewKeyDown(object sender, KeyEventArgs e)
        /// <summary>
        /// 鍵按下 之事件處理.
        /// </summary>
        /// <param name="sender">System.Object.</param>
        /// <param name="e">System.Windows.Input.KeyEventArgs.</param>
        private void SymbolLookupWindow2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          
          if (e.Key == Key.Escape)
            {
                // Clearing the selection first makes TextContract_DropDownClosing return early, so
                // Escape never sends a symbol.
                TextContract.SelectedItem = null;
                HideWindow();
            }

            // With exactly one result, Enter copies its Name into the box and reopens the
            // drop-down if it is closed. With zero or several results, this handler does nothing
            // on Enter.
            if (e.Key == Key.Return)
            {    if (symbolList.Count == 1)
                 {  
                    TextContract.Text = symbolList[0].Name;
                    
                    if (!TextContract.IsDropDownOpen)
                    {
                    TextContract.IsDropDownOpen = true;
                    }                
                   
                 }
            }
            
        }
        #endregion

        //以此判斷Quote是否要隱藏
        #region private void SymbolLookupWindow2_Deactivated(object sender, EventArgs e)
        /// <summary>
        /// 停用 之事件處理.
        /// </summary>
        private void SymbolLookupWindow2_Deactivated(object sender, EventArgs e)
        {
            // Switching to any other window closes this one through HideWindow.
            HideWindow();
        }
        #endregion

        #region private void SymbolLookupWindow2_LostFocus(object sender, RoutedEventArgs e)
        /// <summary>
        /// Losts the focus.
        /// </summary>
        private void SymbolLookupWindow2_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region private void TextContract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        /// <summary>
        /// 關閉 文字內容 下拉列表 之事件處理.
        /// </summary>
        /// <param name="sender">System.Object.</param>
        /// <param name="e">System.Windows.RoutedPropertyChangingEventArgs&lt;System.Boolean&gt;.</param>
        private void TextContract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e )
        {   
            // With no selection (after Escape, a reset or a cleared list), closing the drop-down
            // does nothing else.
            if(TextContract.SelectedItem == null)
            {
                return;
            }

            SymbolLookupData data = this.TextContract.SelectedItem as SymbolLookupData;
                string id = data.ID;
                List<string> strList = null;
                // A second lookup with the chosen ID, passing -1 where DoSymbolLookup passes 0.
                strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, -1, id);
                if (strList == null || strList.Count == 0)
                {
                    // If nothing comes back, the window stays open and no message is sent.
                    return;
                }
            
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SymbolLookupWindow2.DropDownClosing] SymbolLookup Symbol=" + id + " Result=" + string.Join(",", strList));
            
            // For example, ID "AB" with a first result "R1" gives the argument "R1|AB".
            string argument = strList.First() + "|" + id;
            Func.SendMessage(this, Define.MessageType.ST, argument, "SearchedSymbol");
            HideWindow();     
        }
        #endregion

        #region private void TextContract_Populating(object sender, PopulatingEventArgs e)
        /// <summary>
        /// 取得 文字內容 之事件處理.
        /// </summary>
        /// <param name="sender">System.Object.</param>
        /// <param name="e">System.Windows.Controls.PopulatingEventArgs.</param>
        private void TextContract_Populating(object sender, PopulatingEventArgs e)
        {
            // Each Populating event runs a fresh lookup on the box's current text.
            DoSymbolLookup(TextContract.Text);
        }
        #endregion

        #region private void DoSymbolLookup(string symbol)
        /// <summary>
        /// 進行　搜尋
        /// </summary>
        /// <param name="symbol">商品代碼</param>
        private void DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> strList = null;
                
                // Empty text skips the API call and leaves strList null.
                if (symbol !="")
                {
                    strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol);
                }
                
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SymbolLookupWindow2.DoSymbolLookup] SymbolLookup Symbol=" + symbol + " Result=" + string.Join(",", strList));
                // An empty result, or a first entry containing "(null)" in any letter case, counts
                // as no match. The list is cleared and the drop-down closes at ContextIdle
                // priority, after more urgent dispatcher work.
                if(strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                {
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            symbolList.Clear();
                            TextContract.IsDropDownOpen = false;
                        }));

                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                symbolList.Clear();
             
                                // The count caps the entries checked, not the entries added. For
                                // example, 35 results with a count of 20 check the first 20, and
                                // any of those without a comma are skipped, so fewer than 20 may
                                // appear.
                                for (int i = 0; i < strList.Count && i < listResultCount; i++)
                                {
                                    // Each entry is read as "id,name". Fields after the second are
                                    // ignored.
                                    string[] symbolArry = strList[i].Split(new char[] { ',' });
                                    if (symbolArry.Length > 1)
                                    {
                                        SymbolLookupData lookupData = new SymbolLookupData(symbolArry[0], symbolArry[1]);
                                        symbolList.Add(lookupData);
                                    }
                                }

                                // Opens the drop-down after refilling so new results show without
                                // further typing.
                                if (!TextContract.IsDropDownOpen)
                                {
                                    TextContract.IsDropDownOpen = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region private void HideWindow()
        /// <summary>
        /// 隱藏
        /// </summary>
        private void HideWindow()
        {
            // Deferred to the UI thread, so it is safe to call from event handlers and other
            // threads. It clears the selection, list and text, then hides and closes the window.
            // WPF does not allow a closed window to be shown again, so each instance is used once.
            this.Dispatcher.BeginInvoke(
                       System.Windows.Threading.DispatcherPriority.Normal,
                       new ThreadStart(() =>
                       {
                           TextContract.SelectedItem = null;
                           symbolList.Clear();
                           TextContract.Text = "";
                           this.Hide();
                           this.Close();
                       }));
        }
        #endregion

        #region private void ButtonClose_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// 按鈕關閉按下後隱藏視窗
        /// </summary>
        /// <param name="sender">System.Object.</param>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            HideWindow();
        }
        #endregion

        #region  public void ResetSymbolLookup(string text="")
        /// <summary>
        /// Resets the symbol lookup.
        /// </summary>
        public void ResetSymbolLookup(string text="")
        {
            // Expects the box's template to be applied, with the TextBox as the first child of its
            // first visual child. GetChild throws before the template exists, and the "as" cast
            // gives null if the element is not a TextBox.
            textbox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(TextContract, 0), 0) as TextBox;
        

            if (textbox.Text != null)
            {
                textbox.Focus();
                Keyboard.Focus(textbox);
                // Puts the caret at the end of the existing text with nothing selected.
                textbox.Select(textbox.Text.Length, 0);
            }
            
        }
        #endregion
    }

}
