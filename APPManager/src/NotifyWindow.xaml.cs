/*
 * Shows a topmost window that does not take focus on showing, closes along with the application's
 * main window, and on load pins itself to the primary screen's top-right corner.
 */
using System.Windows;

namespace APPManager {
	/// <summary>
	/// NotifyWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class NotifyWindow : Window {
		public NotifyWindow() {
			InitializeComponent();

			this.ShowActivated = false;
			this.Topmost = true;

			this.Loaded += new RoutedEventHandler(NotifyWindow_Loaded);
			Application.Current.MainWindow.Closed += new System.EventHandler(MainWindow_Closed);
		}

		void MainWindow_Closed(object sender, System.EventArgs e) {
			this.Close();
		}

		void NotifyWindow_Loaded(object sender, RoutedEventArgs e) {
			double width = SystemParameters.PrimaryScreenWidth;
			double height = SystemParameters.WorkArea.Height;
			this.Height = height;

			// Width comes from the markup; a 1920-wide screen and a 300-wide window give Left
			// 1620.
			this.Left = width - this.Width;
			this.Top = 0;
		}
	}
}
