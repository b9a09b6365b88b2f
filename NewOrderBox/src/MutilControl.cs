/*
 * Keeps a static list of order-box windows, each stored with a flag and the position it was given
 * when opened. ShowOrderBox first offers the order to existing windows: each one whose contract
 * box is enabled is cleared, unsubscribed and refilled on its own dispatcher. A new window opens
 * only when no window was refilled and every flag is true. New windows cascade from the last
 * listed one, or the first is centred on the main window. ChangeStateWin sets a window's flag, and
 * ForgetWin or RemoveWin drop its entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

namespace NewOrderBox
{
    public static class MutilControl
    {
        /// <summary>
        /// 最後開視窗的座標
        /// </summary>
        static List<Tuple<OrderBoxWindow, bool, double, double>> windowlist = new List<Tuple<OrderBoxWindow, bool, double, double>>();

        /// <summary>
        /// 首個視窗出現的絕對座標
        /// </summary>
        static double top = 0;
        /// <summary>
        /// Shifts the first window 50 units left of centre, while top adds no offset.
        /// </summary>
        static double left = -50;

        /// <summary>
        /// 呼叫委託小單元元件
        /// </summary>
        public static void ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null,int OrderTypes=0,string Price="0")
        {
            bool canset = false;
            windowlist.ForEach(win =>
                {
                    // Any entry whose flag is false blocks a new window, even when its contract
                    // box is disabled and it was not refilled.
                    if (win.Item2 == false)
                    {
                        canset = true;
                    }

                    OrderBoxWindow window = win.Item1;
                    // The window is touched only through its own dispatcher, and synchronously, so
                    // the flag is settled before it is checked.
                    window.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                    {
                        if (window.Content != null)
                        {
                            OrderBox ob = window.Content as OrderBox;
                            // Every window passing this test is refilled, so several windows can
                            // receive the same order.
                            if (ob.textBox_contract.IsEnabled == true)
                            {
                                canset = true;
                                ob.UnSubProduct();
                                ob.UnSubAll();
                                ob.ClearData();
                                ob.SetData(type, account, brokerid, symbol, qty, side, underlying, list_account, OrderTypes, Price);
                            }
                        }
                    }));
                });
            if (!canset)
            {
                OrderBoxWindow win = new OrderBoxWindow();
                OrderBox ob = new OrderBox(type, account, brokerid, symbol, qty, side,underlying,list_account, OrderTypes, Price);
                win.Content = ob;
                win.ShowInTaskbar = true;
                win.Show();
                double _top = 0;
                double _left = 0;
                if (windowlist.Count != 0)
                {
                    // Cascades from the last entry, e.g. a last window at Top 100, Left 200 puts
                    // the new one at 120, 220.
                    _top = windowlist[windowlist.Count - 1].Item3 + 20;
                    _left = windowlist[windowlist.Count - 1].Item4 + 20;
                }
                else
                {
                    // Centres on the main window, e.g. main Top 0 and height 800 with a 400-high
                    // box gives Top 200; the box's size is read after Show.
                    _top = Application.Current.MainWindow.Top + top + (Application.Current.MainWindow.ActualHeight - win.ActualHeight) / 2;
                    _left = Application.Current.MainWindow.Left + left + (Application.Current.MainWindow.ActualWidth - win.ActualWidth) / 2;
                }
                win.Top = _top;
                win.Left = _left;
                windowlist.Add(new Tuple<OrderBoxWindow, bool, double, double>(win, false, win.Top, win.Left));
            }
        }

        public static void ShowOrderBox(int type, string account, string brokerid, string symbol, int qty, int side, string underlying = "", List<string> list_account = null, int OrderTypes = 0, double Price=0)
        {
            ShowOrderBox(type,  account,  brokerid,  symbol,  qty,  side,  underlying , list_account ,  OrderTypes,  Price.ToString());

        
        }


        /// <summary>
        /// Drops the entry of a window that has closed itself.
        /// </summary>
        public static void ForgetWin(OrderBoxWindow win)
        {
            // Removes only the entry and does not close the window, unlike RemoveWin.
            windowlist.RemoveAll(p => p.Item1 == win);
        }

        public static void RemoveWin(OrderBoxWindow win)
        {
            windowlist.RemoveAll(p => p.Item1 == win);
            win.Close();
        }

        public static void ChangeStateWin(OrderBox ob, bool flag)
        {
            // Finds the entry by the window's content; if no window holds this box, nothing
            // changes.
            int i = windowlist.FindIndex(t => t.Item1.Content == ob);
            if (i != -1)
            {
                windowlist[i] = Tuple.Create(windowlist[i].Item1, flag,windowlist[i].Item3,windowlist[i].Item4);
            }
        }
    }
}
