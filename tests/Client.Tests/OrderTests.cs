using System.Collections.Generic;
using Order;
using Xunit;

namespace Client.Tests
{
    // The order manager's other row models (PositionData, MarginData, ReportData) and Common hold
    // WPF types (Visibility, BitmapImage), which Mono can't load; only EditOrderData can be reached.
    public class OrderTests
    {
        [Fact]
        public void TheEditedOrderNotifiesOnlyRealChanges()
        {
            EditOrderData data = new EditOrderData();
            List<string> changed = new List<string>();
            data.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            data.Price = "100.5";
            data.Price = "100.5";
            data.Qty = 3;
            data.Qty = 3;
            data.OrderType = 2;
            data.StopPrice = null;

            Assert.Equal(new[] { "Price", "Qty", "OrderType" }, changed);
            Assert.Null(data.OrderTypeString);
        }
    }
}
