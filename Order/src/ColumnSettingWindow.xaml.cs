using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace Order
{
    /// <summary>One column of the column settings: its header text and whether it is shown.</summary>
    public class ColumnData
    {
        public string Name { get; set; }
        public bool Check { get; set; }
    }

    /// <summary>
    /// Lists the owner's (UserControl2 or UserControl4) columns by header, a column with an empty
    /// header as the K-Bar entry; OK hands the choices to the owner's ModifyColumnSetting.
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        public static List<ColumnData> colDatas = new List<ColumnData>();
        private object owner;

        public ColumnSettingWindow(object owner)
        {
            InitializeComponent();
            this.owner = owner;
            this.Owner = Prop.MainWindow;
            DataGrid grid = owner is UserControl2 ? ((UserControl2)owner).myDataGrid : ((UserControl4)owner).myDataGrid;
            colDatas = new List<ColumnData>();
            foreach (DataGridColumn column in grid.Columns.Where(c => c.Header != null))
            {
                string name = column.Header.ToString() == "" ? Func.GetResource("Quote.k19", "K-Bar").ToString() : column.Header.ToString();
                if (!colDatas.Any(c => c.Name == name))
                {
                    colDatas.Add(new ColumnData { Name = name, Check = column.Visibility == Visibility.Visible });
                }
            }
            listBox.ItemsSource = colDatas;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (owner is UserControl2)
            {
                ((UserControl2)owner).ModifyColumnSetting();
            }
            else
            {
                ((UserControl4)owner).ModifyColumnSetting();
            }
            DialogResult = true;
        }
    }
}
