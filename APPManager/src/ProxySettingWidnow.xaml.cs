/*
 * Fills the proxy dialog's fields from the saved common properties when it loads, and ends the
 * dialog with a true or false DialogResult from OK or Cancel. Nothing here writes the settings
 * back.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;


namespace APPManager {

	/// <summary>
	/// Interaction logic for ProxySettingWidnow.xaml
	/// </summary>
	public partial class ProxySettingWidnow : Window {

		public ProxySettingWidnow() {
			this.InitializeComponent();
			this.Loaded += new RoutedEventHandler(this.SettingProxyWidnow_Loaded);
			this.btn_cancel.Click += new RoutedEventHandler(this.btn_cancel_Click);
			this.btn_ok.Click += new RoutedEventHandler(this.btn_ok_Click);

			// Only under the Dark theme does the window get a one-pixel border, whose brush the
			// two handlers below swap on activation and deactivation.
			if(MainContent.AppExtendedResources == "Dark") {
				this.Activated += new System.EventHandler(this.ProxySettingWidnow_Activated);
				this.Deactivated += new System.EventHandler(this.ProxySettingWidnow_Deactivated);

				this.border.BorderThickness = new Thickness(1, 1, 1, 1);
			}
		}

		private void ProxySettingWidnow_Deactivated(object sender, System.EventArgs e) {
			this.border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush", null) as System.Windows.Media.SolidColorBrush;
		}

		private void ProxySettingWidnow_Activated(object sender, System.EventArgs e) {
			this.border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush", null) as System.Windows.Media.SolidColorBrush;
		}

		private void SettingProxyWidnow_Loaded(object sender, RoutedEventArgs e) {
			// Each property is read with a default, so an unset ProxyEnabled counts as off.
			string value = Func.GetAppCommonProperty("ProxyEnabled", "0").ToString();
			string value2 = Func.GetAppCommonProperty("ProxyServer", "").ToString();
			string value3 = Func.GetAppCommonProperty("ProxyPort", "").ToString();
			string value4 = Func.GetAppCommonProperty("ProxyUserName", "").ToString();
			string value5 = Func.GetAppCommonProperty("ProxyPassword", "").ToString();
			// Only the exact string "0" clears the checkbox; any other stored value, such as "1"
			// or "true", checks it.
			if(value == "0") {
				this.checkbox_useProxy.IsChecked = new bool?(false);
			}else {
				this.checkbox_useProxy.IsChecked = new bool?(true);
			}
			this.textBox_server.Text = value2;
			this.textBox_port.Text = value3;
			this.textBox_id.Text = value4;
			this.textBox_pwd.Password = value5;
		}

		private void btn_ok_Click(object sender, RoutedEventArgs e) {
			// On a window shown with ShowDialog, setting DialogResult closes it and hands the
			// value back as that call's result.
			base.DialogResult = new bool?(true);
		}

		private void btn_cancel_Click(object sender, RoutedEventArgs e) {
			base.DialogResult = new bool?(false);
		}
	}
}
