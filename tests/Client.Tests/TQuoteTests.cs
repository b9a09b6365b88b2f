/*
 * Checks TQuote's option table: Common's static call/put dictionaries and price rows marked around
 * an underlying price by SetATM, lookup by symbol, and clearing. It also checks how one OptionData
 * row formats a quote and its Greeks, with prices scaled by 10^10 and "-" for missing values.
 */
using TCQuoteWrapperAPILib;
using TQuote;
using Xunit;

namespace Client.Tests
{
    [Collection("QuoteStandIn")]
    public class TQuoteTests
    {
        /// <summary>
        /// Each option goes into both the dictionary by strike and the list for its side. A
        /// strike's PriceData row is added only the first time that strike appears, so calls and
        /// puts share it.
        /// </summary>
        private static OptionData Load(string symbol, decimal strike, bool call)
        {
            OptionData data = new OptionData(symbol, strike);
            (call ? Common.dict_optionDatas_call : Common.dict_optionDatas_put)[strike] = data;
            (call ? Common.optionDatasCall : Common.optionDatasPut).Add(data);
            if (!Common.list_price.Contains(strike))
            {
                Common.list_price.Add(strike);
                Common.priceDatas.Add(Common.dict_priceDatas[strike] = new PriceData(strike, 14));
            }
            return data;
        }

        [Fact]
        public void TheSeriesIsMarkedAroundTheUnderlyingPrice()
        {
            // Common is static and shared across tests, so the series starts from an empty table.
            Common.ClearData();
            OptionData call100 = Load("TC.O.T1.OPT.202612.C.100", 100, true);
            OptionData call110 = Load("TC.O.T1.OPT.202612.C.110", 110, true);
            OptionData put100 = Load("TC.O.T1.OPT.202612.P.100", 100, false);
            OptionData put110 = Load("TC.O.T1.OPT.202612.P.110", 110, false);

            // At 107, the 100 call and the 110 put are in the money and are marked 1, the others
            // 0. The price row for 110 is expected as 2 and the row for 100 as 0.
            Common.SetATM(107);

            Assert.Equal(0, Common.dict_priceDatas[100].Status);
            Assert.Equal(2, Common.dict_priceDatas[110].Status);
            Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { call100.Status, call110.Status, put100.Status, put110.Status });
            Assert.Same(put110, Common.GetOptionData("TC.O.T1.OPT.202612.P.110"));
            Assert.Null(Common.GetOptionData("TC.O.T1.OPT.202612.P.120"));

            // An underlying of 0 is expected to clear every mark.
            Common.SetATM(0);
            Assert.Equal(0, Common.dict_priceDatas[110].Status + call100.Status + put110.Status);

            Common.ClearData();
            Assert.Empty(Common.priceDatas);
            Assert.Null(Common.GetOptionData("TC.O.T1.OPT.202612.C.100"));
        }

        [Fact]
        public void AnOptionQuoteAndItsGreeksAreShownOnTheRow()
        {
            QuoteStandIn.Api.SetInstrumentInfo("TC.O.T1.ROW.202612.C.100", "2", "0.5");
            OptionData row = new OptionData("TC.O.T1.ROW.202612.C.100", 100);

            row.Update(new QuoteDataOption
            {
                Symbol = row.Symbol, SecurityName = "Row call", TradingPrice = 125000000000, ReferencePrice = 100000000000,
                Change = -25000000000, Bid = 120000000000, Ask = long.MinValue, BidVolume = 3, TradeVolume = 42,
                UpperLimitPrice = 125000000000, LowerLimitPrice = 50000000000, TradeDate = 20261201, FilledTime = 93015,
            });
            row.UpdateGreeks(new OptionGreeks { Symbol = row.Symbol, ImpVol = 253400000000, Delta = long.MinValue });

            // 125000000000 / 10^10 = 12.5. A long.MinValue ask shows "-", and -2.5 against
            // reference 10 is -25%.
            Assert.Equal("12.5", row.Price);
            Assert.Equal("12", row.BidPrice);
            Assert.Equal("-", row.AskPrice);
            Assert.Equal("-2.5", row.Change);
            Assert.Equal((-25.0).ToString("0.00") + "%", row.Percent);
            // The trading price equals UpperLimitPrice, and PriceStatus is expected as 3.
            Assert.Equal(3, row.PriceStatus);
            Assert.Equal("42", row.Volume);
            // ImpVol 253400000000 / 10^10 = 25.34, shown as a percent. A long.MinValue delta shows
            // "-".
            Assert.Equal("25.34%", row.IV);
            Assert.Equal("-", row.Delta);
        }
    }
}
