/*
 * Checks TCoreAPI's Util conversions and lookups against instrument info stored in
 * QuoteStandIn.Api. It covers hours from trading sessions, scaled prices to text and back in plain
 * and fractional form, stepping by tick across price bands, subscription and lookup, Greeks, and
 * currency-rate caching. A last case checks Trade.Connect's naming, and it restores the session
 * type it changes.
 */
using System.Collections.Generic;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Xunit;

namespace Client.Tests
{
    [Collection("QuoteStandIn")]
    public class TCoreAPITests
    {
        /// <summary>
        /// Info key "2" holds the tick size, "5" the fraction denominator, "6" the point value and
        /// "3" the trading sessions. Each test passes its own symbol, so entries in the shared
        /// QuoteStandIn.Api never clash.
        /// </summary>
        private static string Instrument(string symbol, string tickSize, string denominator = "")
        {
            QuoteStandIn.Api.SetInstrumentInfo(symbol, "2", tickSize);
            QuoteStandIn.Api.SetInstrumentInfo(symbol, "5", denominator);
            QuoteStandIn.Api.SetInstrumentInfo(symbol, "6", "50");
            QuoteStandIn.Api.SetInstrumentInfo(symbol, "3", "08:45~13:45;15:00~17:00");
            return symbol;
        }

        [Fact]
        public void InstrumentInfoComesFromTheQuoteAPI()
        {
            Util.InstrumentInfo info = Util.GetInstrumentInfo(Instrument("TC.F.T1.INFO", "0.25"));

            Assert.Equal("0.25", info.TickSize);
            Assert.Equal("50", info.PointValue);
            // 08:45~13:45 is 5 hours and 15:00~17:00 is 2 more, so 7. A single tick size gives a
            // one-entry list.
            Assert.Equal(7, info.TotalTradableHour);
            Assert.Single(info.TickSizeList);
        }

        [Fact]
        public void NightSessionPastMidnightCountsItsHours()
        {
            string symbol = Instrument("TC.F.T1.NIGHT", "0.25");
            // A session ending past midnight wraps: 08:45~13:45 is 5 hours plus 15:00 to 05:00
            // next day at 14 hours, so 19.
            QuoteStandIn.Api.SetInstrumentInfo(symbol, "3", "08:45~13:45;15:00~05:00");

            Assert.Equal(19, Util.GetInstrumentInfo(symbol).TotalTradableHour);
        }

        [Fact]
        public void PlainPricesConvertBothWays()
        {
            string symbol = Instrument("TC.F.T1.PLAIN", "0.25");

            // 1234.5 × 10^10 = 12345000000000. The display drops the trailing zero, and "1234.50"
            // parses back to the same integer.
            Assert.Equal("1234.5", Util.ConvertToDisplay(symbol, 12345000000000));
            Assert.Equal(12345000000000, Util.ConvertToTrade(symbol, "1234.50"));
        }

        [Fact]
        public void FractionalPricesConvertBothWays()
        {
            string symbol = Instrument("TC.F.T1.FRAC", "1", "32");

            // 1002500000000 / 10^10 = 100.25. With denominator 32, 0.25 × 32 = 8, so "100 8/32",
            // and that text parses back.
            Assert.Equal("100 8/32", Util.ConvertToDisplay(symbol, 1002500000000));
            Assert.Equal(1002500000000, Util.ConvertToTrade(symbol, "100 8/32"));
        }

        [Fact]
        public void EmptyAndMarketPrices()
        {
            string symbol = Instrument("TC.F.T1.MKT", "0.25");

            // Zero is expected to show as "-", and "-" is expected to convert back to 0.
            Assert.Equal("-", Util.ConvertToDisplay(symbol, 0));
            Assert.Equal("Market", Util.ConvertToDisplay(symbol, 9999999990000000));
            Assert.Equal(0, Util.ConvertToTrade(symbol, "-"));
        }

        [Fact]
        public void TicksStepAcrossPriceBands()
        {
            // Each band is "from price:tick": 0.01 from 0, 0.05 from 10, 0.1 from 50.
            string symbol = Instrument("TC.S.T1.BANDS", "0:0.01;10:0.05;50:0.1");

            // Going up from 10 uses the band at 10 (10.05), while going down uses the band below
            // (9.99). At 50 likewise: 50.1 and 49.95. From 49.9, two ticks are 49.95, then 50.
            Assert.Equal(10.05m, Util.GetPriceByTick(symbol, 10m, 1));
            Assert.Equal(9.99m, Util.GetPriceByTick(symbol, 10m, -1));
            Assert.Equal(50.1m, Util.GetPriceByTick(symbol, 50m, 1));
            Assert.Equal(49.95m, Util.GetPriceByTick(symbol, 50m, -1));
            Assert.Equal(50m, Util.GetPriceByTick(symbol, 49.9m, 2));
        }

        [Fact]
        public void SubscriptionAndLookupReachTheQuoteAPI()
        {
            QuoteStandIn.Api.AddSymbol(2, "TC.F.T1.LOOKUP.202612", "Lookup future");

            // The key SubSymbol returns must appear in the QuoteStandIn.Api subscriptions. A
            // lookup by part of the symbol is expected to return "symbol,name".
            string key = TCoreAPI.Quote.SubSymbol(QuoteStandIn.Api, 1, "TC.F.T1.LOOKUP.202612");
            List<string> found = TCoreAPI.Quote.SymbolLookup(null, 0, "T1.LOOKUP");

            Assert.Contains(key, QuoteStandIn.Api.Subscriptions);
            Assert.Equal(new[] { "TC.F.T1.LOOKUP.202612,Lookup future" }, found);
        }

        [Fact]
        public void GreeksPriceAPutAndRecoverItsVolatility()
        {
            // The price passed in comes back as Theory, and implied volatility solved from it
            // comes back as the input 0.2, to three places.
            Greeks greeks = new Greeks(0.2, 100, 100, 1.6482178804713357);

            Assert.Equal(1.64822, greeks.Theory, 4);
            Assert.Equal(-0.48747, greeks.Delta, 4);
            Assert.Equal(0.2, greeks.IV, 3);
        }

        [Fact]
        public void CurrencyRatesAreCachedUntilTheCoreResetsThem()
        {
            QuoteStandIn.Api.SetCurrencyExchangeRate("USD/T1", "30");
            Assert.Equal("30", Util.GetCurrencyExchangeRate("USD/T1"));

            // The new rate of 31 is not seen while the cached 30 stands.
            QuoteStandIn.Api.SetCurrencyExchangeRate("USD/T1", "31");
            Assert.Equal("30", Util.GetCurrencyExchangeRate("USD/T1"));

            // The command message raised here is what drops the cache, so the next read gets 31.
            QuoteStandIn.Api.RaiseCommandMsg(2, 4, "");
            Assert.Equal("31", Util.GetCurrencyExchangeRate("USD/T1"));
        }

        [Fact]
        public void TradeConnectUsesTheSessionsSystemName()
        {
            CTCTradeAPIExClass api = new CTCTradeAPIExClass();
            // SessionType is read first and put back in finally, so later tests see the setting as
            // it was.
            string sessionType = Func.GetAppGlobalPermanentData("SessionType", "");
            string systemName = Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR");
            Func.SetAppGlobalPermanentData("SessionType", "SIM");
            try
            {
                int ret = Trade.Connect(api, 0);

                Assert.Equal(1, ret);
                Assert.Equal(Func.GetAppGlobalPermanentData("TCHostAddress", "."), api.HostAddress);
                // In the SIM session the system name is expected with "_SIM" added, and a null API
                // makes Connect return 0.
                Assert.Equal(systemName + "_SIM", api.SystemName);
                Assert.Equal(0, Trade.Connect(null, 0));
            }
            finally
            {
                Func.SetAppGlobalPermanentData("SessionType", sessionType);
            }
        }
    }
}
