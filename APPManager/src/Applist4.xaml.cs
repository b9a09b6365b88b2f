/*
 * Code-behind for the AppList4 user control; its constructor only loads the XAML-defined layout
 * through InitializeComponent, and the class adds no members of its own.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using I4Framework.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SevenZip;
using TCoreAPI;
using I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for AppList4.xaml
    /// </summary>
    public partial class AppList4 : UserControl
    {
        public AppList4()
        {
            InitializeComponent();
        }
        
    }
}
