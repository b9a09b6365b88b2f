using I4Framework;
using I4Framework.Define;
using System;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The settings host of the NewAppManager "1"/"2" layouts (and of SettingWindow): a button per
    /// section and the section's page in Context, where the account and quote pages also open
    /// their detail pages.
    /// </summary>
    public partial class SystemSettingPage : UserControl
    {
        public static SystemSettingPage self = null;
        private Help help = null;

        public SystemSettingPage()
        {
            InitializeComponent();
            self = this;
            btn_trade.Click += (s, e) => ShowPage(1);
            btn_quote.Click += (s, e) => ShowPage(2);
            btn_help.Click += (s, e) => ShowPage(3);
            ShowPage(1);
        }

        /// <summary>
        /// 1 shows the trade accounts (MainContent.page3), 2 the quote sources (page4), 3 help. The
        /// chosen button takes the selected style, which MainContent's back button reads.
        /// </summary>
        public void ShowPage(int page)
        {
            try
            {
                Style normal = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                Style selected = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                btn_trade.Style = page == 1 ? selected : normal;
                btn_quote.Style = page == 2 ? selected : normal;
                btn_help.Style = page == 3 ? selected : normal;
                if (page == 1) Context.Content = MainContent.page3;
                else if (page == 2) Context.Content = MainContent.page4;
                else if (page == 3) Context.Content = help ?? (help = new Help());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
