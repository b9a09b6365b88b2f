/*
 * Checks the Quote page's Data rows: FromSymbol splits a symbol into its column parts, and
 * SetQuote fills the price columns. Prices arrive as integers scaled by 10^10, and the text
 * expected for empty values is given below.
 */
using System;
using Quote;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another. Every class in QuoteStandIn
    /// writes instrument info into the same static QuoteStandIn.Api, so none of them can run
    /// alongside another.
    /// </summary>
    [Collection("QuoteStandIn")]
    public class QuoteTests
    {
        [Fact]
        public void ACategorySymbolBecomesARowWithTheDepthPanelsParts()
        {
            Data option = Data.FromSymbol("TC.O.TWF.TXO.202612.C.18000", "TXO call");
            Data stock = Data.FromSymbol("TC.S.TWSE.2330", "Stock");

            // The option symbol splits into exchange, product, month, call/put and strike columns,
            // with Security_Type 3. The stock has Security_Type 1 and no month or strike, so those
            // columns stay empty.
            Assert.Equal(new object[] { 3, "TWF", "TXO", "202612", "C", "18000", "TXO call" },
                new object[] { option.Security_Type, option.Exchange, option.C0, option.Month, option.C10, option.C11, option.C1 });
            Assert.Equal(new object[] { 1, "TWSE", "2330", "", "" }, new object[] { stock.Security_Type, stock.Exchange, stock.C0, stock.Month, stock.C11 });
            Assert.Equal("TC.S.TWSE.2330", ((symbolandname)stock).Symbol);
        }

        [Fact]
        public void AQuoteIsShownOnItsRow()
        {
            string symbol = "TC.F.T1.ROW.202612";
            QuoteStandIn.Api.SetInstrumentInfo(symbol, "2", "0.5");
            Data row = Data.FromSymbol(symbol, "Row future");

            // 10^12 / 10^10 gives "100" and 1005000000000 gives "100.5". long.MinValue leaves C3
            // empty, and the change of -1.5 shows as "▼1.5". -1.5 / 102 = -1.47% gives C6. Time
            // 93015 on 20261201 is read as 09:30:15 UTC and shown in local time.
            row.SetQuote(1000000000000, long.MinValue, 1005000000000, -15000000000, 1020000000000, 2, 345, 20261201, 93015);

            Assert.Equal(new[] { "100", "", "100.5", "▼1.5", (-1.47).ToString("0.00") + "%", "2", "345" },
                new[] { row.C2, row.C3, row.C4, row.C5, row.C6, row.C7, row.C8 });
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 15, DateTimeKind.Utc).ToLocalTime().TimeOfDay.ToString(), row.C9);

            // With zeros, the price and time columns go empty and the percent shows "-". The
            // change of +1.5 still shows, as "▲1.5".
            row.SetQuote(0, 0, 0, 15000000000, 0, 0, 0, 0, 0);
            Assert.Equal(new[] { "", "▲1.5", "-", "" }, new[] { row.C4, row.C5, row.C6, row.C9 });
        }
    }
}
