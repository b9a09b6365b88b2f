using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// One course in the store page's course list (AppList3.SetClass): its name, and its link in Tag,
    /// opened with the locale on a click.
    /// </summary>
    public partial class ClassItem : UserControl
    {
        public ClassItem()
        {
            InitializeComponent();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Tag != null && Tag.ToString() != "")
            {
                AppList3.self.OpenLink(Tag.ToString() + "&locale=" + MainContent.url_locale);
            }
        }
    }
}
