/*
 * Shows the connection summary for one quote group and opens the group's detail page when clicked.
 * AddItem registers broker group items of the same group, keyed by broker group name. It then
 * works out the icon and label again from every stored item: the first connected item's broker
 * group name, a fixed label for Greeks, or a no-connection label. A click puts the shared
 * QuoteInfoPageEX, set to this group, into the host for the current window mode.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteListHeader.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteListHeader : UserControl
    {
        /// <summary>
        /// Keyed by brokerGroupName; when a name repeats, the first item registered is kept.
        /// </summary>
        public Dictionary<string, QuoteListGroupItemEX> dict_quoteListGroupItem = new Dictionary<string, QuoteListGroupItemEX>();

        public string group = "";

        public QuoteListHeader(string group)
        {
            InitializeComponent();

            this.group = group;

            grid.MouseLeftButtonUp += grid_MouseLeftButtonUp;
        }

        /// <summary>
        /// Creates the shared page on first use and reuses it afterwards. group is set before the
        /// page is placed, so its Loaded handler builds the table for this header's group.
        /// </summary>
        private void grid_MouseLeftButtonUp(object sender,MouseButtonEventArgs e)
        {
            try
            {
                if (QuoteInfoPageEX.self == null)
                {
                    QuoteInfoPageEX.self = new QuoteInfoPageEX();
                }

                QuoteInfoPageEX.self.group = this.group;

                if (MainContent.MainWindowPostfix == "4")
                {
                    MainContent.quoteWin.border.Child = QuoteInfoPageEX.self;
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = QuoteInfoPageEX.self;
                }
                else
                {
                    MainContent.self.Context.Content = QuoteInfoPageEX.self;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void AddItem(QuoteListGroupItemEX item)
        {
            try
            {

                // Items of another group are ignored and nothing changes.
                if (this.group != item.group)
                {
                    return ;
                }

                if (dict_quoteListGroupItem.ContainsKey(item.brokerGroupName) == false)
                {
                    this.dict_quoteListGroupItem[item.brokerGroupName] = item;
                }


                // The Greeks header always shows the connected image and a fixed label, whatever
                // the status of its items.
                if (group == "Greeks")
                {
                    // Images are replaced only when the file exists; otherwise the previous image
                    // stays.
                    if (System.IO.File.Exists(Prop.AppDictionariesRPath + "Images/connect.png"))
                    {
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/connect.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    }

                    text1.Text = Func.GetResource("SM.k148", "Greeks Quote Service").ToString();
                }
                else
                {
                    // Scans all stored items, not only the new one, and stops at the first with
                    // status 1, so the label names the first connected broker group in enumeration
                    // order.
                    foreach (QuoteListGroupItemEX itemgroup in dict_quoteListGroupItem.Values)
                    {
                        foreach (QuoteListItemEX itemex in itemgroup.dict_quoteListItem.Values)
                        {
                            if (itemex.status == 1)
                            {
                                if (System.IO.File.Exists(Prop.AppDictionariesRPath + "Images/connect.png"))
                                {
                                    image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/connect.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                }

                                text1.Text = itemex.brokerGroupName;

                                return;
                            }
                        }
                    }

                    // Reached only when no stored item is connected.
                    if (System.IO.File.Exists(Prop.AppDictionariesRPath + "Images/disconnect.png"))
                    {
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/disconnect.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    }

                    text1.Text = Func.GetResource("APPM.k2401", "No Connection").ToString();
                }


                


            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
    }
}
