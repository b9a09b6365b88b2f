using System;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace Quote
{
    /// <summary>
    /// The custom quote panel: a fixed set of tiles (UserControl7), each showing the symbol put on it, with the
    /// quantity for its orders. The tiles report their changes by their index, and the panel keeps the list of
    /// (symbol, name, quantity) as the app's permanent data "CustomList" ("symbol,name,qty|..."), from which it
    /// restores the tiles when it is made.
    /// </summary>
    public partial class UserControl5 : UserControl
    {
        public static UserControl5 self = null;

        private const int TileCount = 12;

        private string[][] items = new string[TileCount][];

        public UserControl5()
        {
            InitializeComponent();
            self = this;
            string[] saved = Func.GetAppPermanentData("CustomList", "").Split('|');
            for (int i = 0; i < TileCount; i++)
            {
                string[] item = i < saved.Length ? saved[i].Split(',') : new string[0];
                items[i] = item.Length == 3 ? item : new string[] { "", "", "1" };
                UserControl7 tile = new UserControl7();
                tile.children_index = i;
                panel.Children.Add(tile);
                int num;
                if (items[i][0] != "")
                    tile.AddIdFromOther(items[i][0], items[i][1], int.TryParse(items[i][2], out num) ? num : 1);
            }
        }

        /// <summary>
        /// The tile's symbol and name; its quantity stays, as the tile reports it through ChangeNum.
        /// </summary>
        public void AddIdIntoList(int index, string symbol, string name)
        {
            if (index >= 0 && index < TileCount)
                items[index] = new string[] { symbol, name, items[index][2] };
        }

        public void RemoveIdIntoList(int index)
        {
            if (index >= 0 && index < TileCount)
                items[index] = new string[] { "", "", "1" };
        }

        public void ChangeNum(int index, int num)
        {
            if (index >= 0 && index < TileCount)
            {
                items[index][2] = num.ToString();
                SaveCustom();
            }
        }

        public void SaveCustom()
        {
            Func.SetAppPermanentData("CustomList", string.Join("|", Array.ConvertAll(items, item => string.Join(",", item))));
        }

        /// <summary>
        /// A click on the panel between the tiles takes the focus border off the focused tile.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.Request, null, "QuoteCustomClearBorder");
        }
    }
}
