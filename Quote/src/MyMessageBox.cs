/*
 * A yes/no confirmation window that reads its question prefix, button captions and OK button style
 * from resources. The question is the prefix, the given name and a trailing "?". OK sets
 * DialogResult to true and cancel sets it to false, which also closes a window opened with
 * ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace Quote
{
    public partial class MyMessageBox : Window
    {
      
        public MyMessageBox(string strName)
        {
            InitializeComponent();
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            // The name is appended as given, so a null name just leaves the prefix followed by
            // "?".
            text1.Text =Func.GetResource("Custom.k20", "").ToString() + strName+"?";
            btn_ok.Content = Func.GetResource("Custom.k21", "").ToString();
            btn_cancel.Content = Func.GetResource("Custom.k22", "").ToString();
            btn_ok.Style = (Style)Func.GetResource("RedButton", null);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
