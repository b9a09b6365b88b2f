/*
 * Lists the investment groups stored as sections of InvestGroupSetting.ini, binding one
 * InvestGroupData row per section, with its Description, Account and Product values, to dataGrid.
 * Adding or modifying opens an InvestGroupModifyWindow as a modal dialog and calls Reload
 * afterwards, so the grid shows what that dialog wrote. Deleting removes the row and the section
 * directly, and closing only hides the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using I4Framework;
using System.IO;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;




using ICSharpCode.AvalonEdit;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Web;
using System.Security.Cryptography;
using LogStatus = I4Framework.Define.LogStatus;

namespace APPManager
{
    public partial class InvestGroupSettingWindow : Window
    {
        /// <summary>
        /// Bound to dataGrid as an ObservableCollection, so the grid follows the Clear and Add
        /// calls in Reload without rebinding.
        /// </summary>
        public ObservableCollection<InvestGroupData> investGroupDatas = new ObservableCollection<InvestGroupData>();
        public InvestGroupSettingWindow()
        {
            InitializeComponent();
            Icon = Prop.MainWindow.Icon;
            dataGrid.ItemsSource = investGroupDatas;
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }
            OnApplyTemplate();
            Loaded += InvestGroupSettingWindow_Loaded;
            Closing += InvestGroupSettingWindow_Closing;
        }



        /// <summary>
        /// Cancels the close and hides the window, keeping the instance and its rows.
        /// </summary>
        private void InvestGroupSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }
        private void InvestGroupSettingWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Rebuilds the rows only when the file exists, so a missing file leaves earlier rows in
        /// place. Any exception while reading is logged, and the rows added so far stay.
        /// </summary>
        public void Reload()
        {
            try
            {
                var myIniFile = Prop.AppRootPath + "InvestGroupSetting.ini";
                if (File.Exists(myIniFile))
                {
                    investGroupDatas.Clear();

                    string[] myini_all_sections = Common.ReadSections(myIniFile);
                    for (int i = 0; i < myini_all_sections.Length; i++)
                    {
                        var description = Common.ReadValue(myini_all_sections[i], "Description", myIniFile, "");
                        var account = Common.ReadValue(myini_all_sections[i], "Account", myIniFile, "");
                        var products = Common.ReadValue(myini_all_sections[i], "Product", myIniFile, "");

                        investGroupDatas.Add(new InvestGroupData(myini_all_sections[i], description, account, products));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #region 自定義視窗邊框
       
        public override void OnApplyTemplate()
        {
            Button closebtn = GetTemplateChild("PART_Close") as Button;
            if (closebtn != null)
                closebtn.Click += new RoutedEventHandler(btn_close_Click);

            Border border = GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
                border.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }


        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        // 拖曳視窗
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    
        

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Hide();
            }
        }
        #endregion

        /// <summary>
        /// The button's Tag carries the group's section name. group_name is set before ShowDialog
        /// so the dialog's Loaded handler loads that section instead of starting a new group.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tag = (sender as Button).Tag.ToString();
                var modifyWindow = new InvestGroupModifyWindow();
                modifyWindow.group_name = tag;
                modifyWindow.Owner = this;
                modifyWindow.ShowDialog();
                Reload();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Iterates over a copy because removing from investGroupDatas while enumerating it would
        /// throw. The section is then removed from the file by writing a null key and value.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tag = (sender as Button).Tag.ToString();
                foreach (var inf in investGroupDatas.ToList())
                {
                    if (inf.Name == tag)
                    {
                        investGroupDatas.Remove(inf);
                    }
                }
                var myIniFile = Prop.AppRootPath + "InvestGroupSetting.ini";
                Common.WritePrivateProfileString(tag, null, null, myIniFile);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// A new dialog with the default empty group_name starts a new group.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InvestGroupModifyWindow modifyWindow = new InvestGroupModifyWindow();
                modifyWindow.Owner = this;
                modifyWindow.ShowDialog();
                Reload();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// One grid row per group. Only Name and Note raise change notifications, and RowTitle always
    /// reads as empty and ignores writes.
    /// </summary>
    public class InvestGroupData : INotifyPropertyChanged
    {
        private string _Name;
        private string _Note;
        private string _Account;
        private string _Product;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public InvestGroupData(string name, string note, string account, string product)
        {
            _Name = name;
            _Note = note;
            _Account = account;
            _Product = product;
        }

        public string RowTitle
        {
            get
            {
                return "";
            }
            set { }
        }
        public string Account
        {
            get
            {
                return _Account;
            }
            set { _Account = value; }
        }
        public string Product
        {
            get
            {
                return _Product;
            }
            set { _Product = value; }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this._Name = value;
                Notify("Name");
            }
        }
        public string Note
        {
            get
            {
                return _Note;
            }
            set
            {
                this._Note = value;
                Notify("Note");
            }
        }
    }
}
