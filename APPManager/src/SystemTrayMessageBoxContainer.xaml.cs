/*
 * An empty user control that only loads its XAML layout; this code adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Effects;
using I4Framework;
using System.Security.Cryptography;

namespace APPManager
{
    /// <summary>
    /// SystemTrayMessageBoxContainer.xaml 的互動邏輯
    /// </summary>
    public partial class SystemTrayMessageBoxContainer : UserControl
    {
        public SystemTrayMessageBoxContainer()
        {
            InitializeComponent();
        }
    }
}
