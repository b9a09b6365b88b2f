using System;
using System.ComponentModel;
using System.Windows;

namespace NewOrderBox
{
    /// <summary>
    /// The window an OrderBox is shown in. MutilControl shows it modeless and keeps it in its list;
    /// once closed it leaves that list, so the next ShowOrderBox opens a new window. A caller that
    /// keeps one window and shows it with ShowDialog again and again (Order) gets it hidden instead
    /// of closed.
    /// </summary>
    public class OrderBoxWindow : Window
    {
        private bool modal;

        public OrderBoxWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Title = "Order";
        }

        public new bool? ShowDialog()
        {
            modal = true;
            return base.ShowDialog();
        }

        /// <summary>
        /// Called by the box's cancel button and after an order when the box closes itself.
        /// </summary>
        public void WindowClose()
        {
            if (modal)
            {
                Hide();
            }
            else
            {
                Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // A window cannot be hidden while it is closing, so the hide is queued.
            if (modal)
            {
                e.Cancel = true;
                Dispatcher.BeginInvoke(new Action(Hide));
            }
        }

        /// <summary>
        /// The box's subscriptions end with the window, however it was closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            OrderBox ob = Content as OrderBox;
            if (ob != null)
            {
                ob.UnSubProduct();
                ob.UnSubAll();
            }
            MutilControl.ForgetWin(this);
        }
    }
}
