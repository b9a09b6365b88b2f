/*
 * Lets the user edit a list of TAC servers, shown as name/IP rows in a grid bound to an observable
 * collection. The constructor first loads the globally stored servers as fixed rows with a hidden
 * remove button. It then adds the app's own stored servers, except those that exactly match a
 * global row, as removable rows. Add, remove and clear-all change only the in-memory collection.
 * Nothing is saved until OK joins every row into comma-separated IP and name strings and writes
 * them to the app's stored settings, while Cancel closes without saving.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// TCoreServerWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TCoreServerWindow : Window
    {
        /// <summary>
        /// Backs the data grid; because it is an ObservableCollection, rows added or removed here
        /// show up in the grid without any manual refresh.
        /// </summary>
        private ObservableCollection<ServerItem> serverItems = new ObservableCollection<ServerItem>();

        public TCoreServerWindow()
        {
            InitializeComponent();
            // Binding happens before loading, so the rows added below appear in the grid as they
            // are added.
            dataGrid_server.ItemsSource = serverItems;

            btn_clearAll.Click += new RoutedEventHandler(btn_clearAll_Click);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            btn_add.Click += new RoutedEventHandler(btn_add_Click);

            try
            {
                string TACServer_Postfix1 = Func.GetAppGlobalPermanentData("TACServer", "", false);
                string TACServerName_Postfix1 = Func.GetAppGlobalPermanentData("TACServerName", "", false);
                string[] TACServerArray_Postfix1 = TACServer_Postfix1.Split(new Char[] { ',' });
                string[] TACServerNameArray_Postfix1 = TACServerName_Postfix1.Split(new Char[] { ',' });

                for (int i = 0; i < TACServerNameArray_Postfix1.Length; i++)
                {
                    // Global rows get a Hidden remove button, which also keeps them out of
                    // clear-all, since clear-all only takes Visible rows.
                    serverItems.Add(new ServerItem(TACServerNameArray_Postfix1[i], TACServerArray_Postfix1[i], Visibility.Hidden));
                }

                string TACServer = Func.GetAppPermanentData("TACServer", "");
                string TACServerName = Func.GetAppPermanentData("TACServerName", "");

                // App-level entries are read only when both stored lists are non-empty.
                if (TACServer != "" && TACServerName != "")
                {
                    //設定
                    string[] TACServerArray = TACServer.Split(new Char[] { ',' });
                    string[] TACServerNameArray = TACServerName.Split(new Char[] { ',' });

                    //加入伺服器列表
                    for (int i = 0; i < TACServerNameArray.Length; i++)
                    {
                        //檢查是否與全域設定重複
                        bool isAdded = false;
                        foreach (ServerItem item in serverItems)
                        {
                            // A row counts as already present only when both name and IP match, so
                            // the same name with a different IP is still added as a separate row.
                            if (item.ServerName == TACServerNameArray[i] && item.ServerIP == TACServerArray[i])
                            {
                                isAdded = true;
                                break;
                            }
                        }
                        if (!isAdded)
                        {
                            serverItems.Add(new ServerItem(TACServerNameArray[i], TACServerArray[i], Visibility.Visible));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while loading is logged, and the window opens with whatever rows were
                // added before it.
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            string serverName = text_serverName.Text;
            string serverIP = text_serverIP.Text;

            // Both boxes must be non-empty; unlike the loading step, no duplicate check is made,
            // so the same server can be added twice.
            if (serverName != "" && serverIP != "")
            {
                serverItems.Add(new ServerItem(serverName, serverIP, Visibility.Visible));
            }
        }

        private void btn_clearAll_Click(object sender, RoutedEventArgs e)
        {
            // 全刪 (不含置頂)
            System.Collections.Generic.List<ServerItem> removeList = new System.Collections.Generic.List<ServerItem>();
            // Rows to drop are gathered first, because removing from the collection inside this
            // foreach would throw for a modified collection.
            foreach (ServerItem item in serverItems)
            {
                // Hidden marks a fixed global row, so those rows survive clear-all.
                if (item.RemoveVisibility == Visibility.Visible)
                {
                    removeList.Add(item);
                }
            }
            foreach (ServerItem item in removeList)
            {
                serverItems.Remove(item);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string ServerIPList = "";
            string ServerNameList = "";

            foreach (ServerItem item in serverItems)
            {
                // A comma goes before every item except the first, so neither string gets a
                // leading or trailing separator.
                if (ServerIPList.Length > 0)
                    ServerIPList += ",";
                ServerIPList += item.ServerIP;

                if (ServerNameList.Length > 0)
                    ServerNameList += ",";
                ServerNameList += item.ServerName;
            }

            // Fixed global rows are saved too; on the next open they match the global list and are
            // skipped by the duplicate check.
            Func.SetAppPermanentData("TACServer", ServerIPList);
            Func.SetAppPermanentData("TACServerName", ServerNameList);
            Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Removes every row whose name equals the clicked button's Tag, so rows sharing that name
        /// are all removed, whatever their IP.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // With a null Tag nothing is removed.
            if (btn.Tag != null)
            {
                string delKey = btn.Tag.ToString();
                System.Collections.Generic.List<ServerItem> removeList = new System.Collections.Generic.List<ServerItem>();

                foreach (ServerItem item in serverItems)
                {
                    if (item.ServerName == delKey)
                    {
                        removeList.Add(item);
                    }
                }

                foreach (var r in removeList)
                {
                    serverItems.Remove(r);
                }
            }
        }
    }


    /// <summary>
    /// ServerItem
    /// </summary>
    public class ServerItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by each property setter so the grid refreshes the bound cell.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _ServerName;
        public string ServerName
        {
            get { return _ServerName; }
            set
            {
                _ServerName = value;
                Notify("ServerName");
            }
        }

        private string _ServerIP;
        public string ServerIP
        {
            get { return _ServerIP; }
            set
            {
                _ServerIP = value;
                Notify("ServerIP");
            }
        }

        /// <summary>
        /// Visible marks a row the user may remove; Hidden marks a fixed global row.
        /// </summary>
        private Visibility _RemoveVisibility;
        public Visibility RemoveVisibility
        {
            get { return _RemoveVisibility; }
            set
            {
                _RemoveVisibility = value;
                Notify("RemoveVisibility");
            }
        }

        /// <summary>
        /// Sets the backing fields directly, so no change notifications fire during construction.
        /// </summary>
        public ServerItem(string serverName, string serverIP, Visibility removeVisibility)
        {
            this._ServerName = serverName;
            this._ServerIP = serverIP;
            this._RemoveVisibility = removeVisibility;
        }
    }
}
