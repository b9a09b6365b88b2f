/*
 * Checks PopupOrder's AlertData: the comma-joined alert string, with price fields scaled to
 * integer quote units and quantities kept as typed. It also checks how Copy differs from CopyAll
 * in what it carries, and what ResetCondition leaves behind.
 */
using PopupOrder;
using Xunit;

namespace Client.Tests
{
    public class PopupOrderTests
    {
        /// <summary>
        /// Every alert is built on the same SSE stock with the value passed in, and Field is set
        /// afterwards so each test picks its field; Condition is left as constructed, so the
        /// strings below expect "&gt;=".
        /// </summary>
        private static AlertData Alert(string field, string value)
        {
            AlertData alert = new AlertData(1, "SSE", "TC.S.SSE.600000", "600000", "Bank", value);
            alert.Field = field;
            return alert;
        }

        [Fact]
        public void AlertStringCarriesPricesInQuoteUnitsRounded()
        {
            // 0.043 × 10^10 = 430000000, so a price field's value is expected in the integer unit
            // where 1 equals 10^10.
            Assert.Equal("TC.S.SSE.600000,TradingPrice,>=,430000000", Alert("TradingPrice", "0.043").ToAlertString());
        }

        [Fact]
        public void AlertStringCarriesQuantitiesAsEntered()
        {
            AlertData alert = Alert("TradeVolume", "5000");
            alert.Condition = "<=";

            // A volume field is not scaled: the typed 5000 goes into the string unchanged.
            Assert.Equal("TC.S.SSE.600000,TradeVolume,<=,5000", alert.ToAlertString());
        }

        [Fact]
        public void CopyLeavesTheRegistrationAndCopyAllRestoresIt()
        {
            AlertData stored = Alert("Bid", "10");
            stored.AlertID = "K1";
            stored.Status = (int)AlertData.AlertStatus.Activated;
            AlertData edited = new AlertData();
            edited.Copy(stored);
            edited.Value = "11";
            AlertData backup = new AlertData();
            backup.CopyAll(stored);

            // Copy moves the edited value across but keeps stored's AlertID, and the earlier Copy
            // into edited left its AlertID empty. Only CopyAll brings back the ID and the
            // Activated status, which compares as 1.
            stored.Copy(edited);
            Assert.Equal(new object[] { "11", "K1" }, new object[] { stored.Value, stored.AlertID });
            Assert.Equal("", edited.AlertID);

            stored.CopyAll(backup);
            Assert.Equal(new object[] { "10", "K1", 1 }, new object[] { stored.Value, stored.AlertID, stored.Status });
        }

        [Fact]
        public void ResetLeavesAnAlertWithNoValue()
        {
            AlertData alert = Alert("LowPrice", "9.5");
            alert.Condition = "<=";

            alert.ResetCondition();

            Assert.Equal(new[] { "TradingPrice", ">=", "" }, new[] { alert.Field, alert.Condition, alert.Value });
        }
    }
}
