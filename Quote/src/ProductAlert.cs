namespace Quote
{
    /// <summary>
    /// A price alert's status as the alert window (PopupOrder) reports it in "UpdateAlertStatus": 2 is the alert
    /// running, the status the other tiles (UserControl6, UserControl7) show the alert icon for.
    /// </summary>
    public static class ProductAlert
    {
        public enum OrderStatus
        {
            Enabled = 2,
        }
    }
}
