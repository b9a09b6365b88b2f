/*
 * Shows one quote source as a row in a list, and its click sends the user down one of two paths.
 * The path depends on whether the arrow image is visible. One path fills a shared detail page with
 * this row's fields and shows it. The other asks the quote account API to log in with this row's
 * id. The creator sets the public fields before the control loads, and Loaded copies quotename
 * into the label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteListItemEX.xaml 的交互逻辑
    /// </summary>
    public partial class QuoteListItemEX : UserControl
    {
        public int status;
        public string source;
        public string quotename;
        public string quoteid;
        public string loginid;
        public string password;
        public string group;
        public string brokerGroupName;
        public int isBackup;
        public int isDefault;
        public int memoCode;
        /// <summary>
        /// Defaults to 1; the login window reads 1 as "show and enable the id and password fields"
        /// and any other value as "hide them".
        /// </summary>
        public int needpassword = 1;
        public string greeksID = "";

        public QuoteListItemEX()
        {
            InitializeComponent();
            grid.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(grid_MouseLeftButtonUp);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            text1.Text = quotename;
        }

        private void grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A visible arrow means the row opens its detail page; a hidden arrow means a click
            // logs in at once.
            if (this.image_arrow.Visibility == Visibility.Visible)
            {
                {
                        // The detail page is created on the first click and then reused, so each
                        // click overwrites its fields with this row's values.
                        if (QuoteInfoPage.self == null)
                        {
                            QuoteInfoPage.self = new QuoteInfoPage();
                        }
                        QuoteInfoPage.self.status = this.status;
                        QuoteInfoPage.self.source = this.source;
                        QuoteInfoPage.self.quotename = this.quotename;
                        QuoteInfoPage.self.quoteid = this.quoteid;
                        QuoteInfoPage.self.loginid = this.loginid;
                        QuoteInfoPage.self.password = this.password;
                        QuoteInfoPage.self.needpassword = this.needpassword;
                        // The page is hosted in the settings page's content area when
                        // NewAppManager is "1" or "2" or MainWindowPostfix is "4"; otherwise it
                        // goes into the main window's content area.
                        if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                       {
                           SystemSettingPage.self.Context.Content = QuoteInfoPage.self;
                       }
                       else
                       {
                           MainContent.self.Context.Content = QuoteInfoPage.self;
                       }
                }

            }
            else
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "QuoteAccountAPI.Login quoteid=" + this.quoteid);
                // Passes empty account and password strings, with only the quote id to identify
                // the source.
                MainContent.QuoteAccountAPI.Login(this.quoteid,"","");
            }
        }
    }
}
