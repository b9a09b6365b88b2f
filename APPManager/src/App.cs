// The shell's application as its code names it (App.Current): the application the host runs.
using System.Windows;

namespace APPManager
{
    public class App : Application
    {
    }
}
