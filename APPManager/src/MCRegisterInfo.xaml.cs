/*
 * Shows one registration record, with name, code, expiry and number, for the trading system named
 * in the app's permanent data. The window subscribes to the ShowMCDRM message group at
 * construction and calls MainContent.GetMCDRM when it loads. When a ShowMCDRM message arrives, it
 * fills its text boxes by scanning MainContent.list_mcdrm. If no usable record is found, the info
 * grid is collapsed and a message border is shown instead. The subscription is dropped both by the
 * close button and by the finalizer.
 */
using I4Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// MCRegisterInfo.xaml 的互動邏輯
    /// </summary>
    public partial class MCRegisterInfo : Window
    {
        public MCRegisterInfo()
        {
            InitializeComponent();
            OnApplyTemplate();

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }

            this.Loaded += MCRegisterInfo_Loaded;
            // Subscribes this window to the ShowMCDRM group, whose messages OnFrameworkMessageEx
            // handles.
            Func.RegisterMessage(this, "ShowMCDRM");
        }

        /// <summary>
        /// Unregisters in case the window is collected without the close button having run.
        /// </summary>
        ~MCRegisterInfo()
        {
            I4Framework.Func.UnRegisterMessage(this, "ShowMCDRM");
        }

        private void MCRegisterInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors from the fetch are logged with their stack trace rather than raised, so a
                // failure does not escape the Loaded handler.
                MainContent.GetMCDRM();
            }
            catch (Exception etext)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, etext.Message + Environment.NewLine + etext.StackTrace);
            }
        }

        //Override OnApplyTemplate to get the control
        public override void OnApplyTemplate()
        {
            //Get the certain winodw control from WindowChromeTemplate
            Button btn = this.GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Unsubscribes before closing so this window stops receiving ShowMCDRM messages.
            I4Framework.Func.UnRegisterMessage(this, "ShowMCDRM");
            Close();
        }

        //滑鼠按下拖拉視窗的作用，缺少這個方法就不能拖拉視窗 set window draggable
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// Handles framework messages for this window; only the ShowMCDRM group is acted on, and
        /// any exception thrown while handling it is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ShowMCDRM")
                {
                    // TCSystemName selects which entry type applies. "MCTraderUAT", "MCTrader" and
                    // "MCTraderTELBETOR" take "mc9", the two "8s" names take "mc8", and
                    // "MCTraderJY" takes "mcjy". Any other name matches nothing.
                    string tname = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    string type = "";
                    string name = "";
                    string code = "";
                    string expire = "";
                    string number = "";
                    // Each entry is read through ToString and split on '|' into type, name, code,
                    // expiry and number; entries with fewer than five fields are skipped and
                    // fields past the fifth are ignored. For example, with TCSystemName
                    // "MCTrader", the entry "mc9|A|B|C|D" fills the boxes with A, B, C and D and
                    // returns, so the first matching entry in list order wins.
                    foreach (var item in MainContent.list_mcdrm)
                    {
                        string[] entryFields = item.ToString().Split('|');
                        if (entryFields.Length >= 5)
                        {
                            type = entryFields[0];
                            name = entryFields[1];
                            code = entryFields[2];
                            expire = entryFields[3];
                            number = entryFields[4];

                            switch (tname)
                            {
                                //測試機 APPManager for TClient
                                case "MCTraderUAT":
                                    if (type == "mc9")
                                    {
                                        this.textBox_name.Text = name;
                                        this.textBox_code.Text = code;
                                        this.textBox_expire.Text = expire;
                                        this.textBox_number.Text = number;
                                        return;
                                    }
                                    break;

                                case "MCTrader8s":
                                    if (type == "mc8")
                                    {
                                        this.textBox_name.Text = name;
                                        this.textBox_code.Text = code;
                                        this.textBox_expire.Text = expire;
                                        this.textBox_number.Text = number;
                                        return;
                                    }
                                    break;

                                    //正式機
                                case "MCTrader":
                                    if (type == "mc9")
                                    {
                                        this.textBox_name.Text = name;
                                        this.textBox_code.Text = code;
                                        this.textBox_expire.Text = expire;
                                        this.textBox_number.Text = number;
                                        return;
                                    }
                                    break;

                                case "MCTraderJY":
                                    if (type == "mcjy")
                                    {
                                        this.textBox_name.Text = name;
                                        this.textBox_code.Text = code;
                                        this.textBox_expire.Text = expire;
                                        this.textBox_number.Text = number;
                                        return;
                                    }
                                    break;

                                case "MCTraderTELBETOR8s":
                                    if (type == "mc8")
                                    {
                                        this.textBox_name.Text = name;
                                        this.textBox_code.Text = code;
                                        this.textBox_expire.Text = expire;
                                        this.textBox_number.Text = number;
                                        return;
                                    }
                                    break;

                                case "MCTraderTELBETOR":
                                    if (type == "mc9")
                                    {
                                        this.textBox_name.Text = name;
                                        this.textBox_code.Text = code;
                                        this.textBox_expire.Text = expire;
                                        this.textBox_number.Text = number;
                                        return;
                                    }
                                    break;

                            }
                        }
                    }

                    // Reached only when no entry matched. The four locals still hold the fields of
                    // the last entry with five or more fields, whatever its type, so the message
                    // border replaces the grid only when that entry had an empty field or when no
                    // entry had five fields.
                    if (name == "" || code == "" || expire == "" || number == "")
                    {
                        this.grid_info.Visibility = Visibility.Collapsed;
                        this.border_msg.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception etext)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, etext.Message + Environment.NewLine + etext.StackTrace);
            }
        }
    }
}
