using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TQuote
{
    /// <summary>
    /// The board's shared state: the target symbols of the panel, the strikes of the loaded series with their
    /// call and put rows, and the option symbols subscribed. The collections are changed on the UI thread only.
    /// </summary>
    public static class Common
    {
        public static string target_symbol_underlying = "";
        public static string target_symbol_future = "";
        public static string target_symbol_hot = "";

        public static List<string> list_sub_symbols = new List<string>();
        public static List<decimal> list_price = new List<decimal>();

        public static ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        public static Dictionary<decimal, PriceData> dict_priceDatas = new Dictionary<decimal, PriceData>();

        public static ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public static ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();
        public static Dictionary<decimal, OptionData> dict_optionDatas_call = new Dictionary<decimal, OptionData>();
        public static Dictionary<decimal, OptionData> dict_optionDatas_put = new Dictionary<decimal, OptionData>();

        /// <summary>
        /// Empties the strikes and their rows in place, so the board's views over the collections stay valid.
        /// </summary>
        public static void ClearData()
        {
            list_price.Clear();
            priceDatas.Clear();
            dict_priceDatas.Clear();
            optionDatasCall.Clear();
            optionDatasPut.Clear();
            dict_optionDatas_call.Clear();
            dict_optionDatas_put.Clear();
        }

        /// <summary>
        /// The row of a loaded option symbol, found by its strike (the last part) on the call or the put side;
        /// null for any other symbol.
        /// </summary>
        public static OptionData GetOptionData(string symbol)
        {
            decimal strike;
            OptionData data;
            if (symbol == null || !decimal.TryParse(symbol.Substring(symbol.LastIndexOf('.') + 1), out strike))
                return null;
            if (dict_optionDatas_call.TryGetValue(strike, out data) && data.Symbol == symbol)
                return data;
            if (dict_optionDatas_put.TryGetValue(strike, out data) && data.Symbol == symbol)
                return data;
            return null;
        }

        /// <summary>
        /// Marks the strike nearest the underlying price at the money (2) and the rows in the money (1): calls
        /// below the price, puts above it. A price of 0 or less clears the marks.
        /// </summary>
        public static void SetATM(decimal price)
        {
            decimal atm = price > 0 && list_price.Count > 0 ? list_price.OrderBy(p => Math.Abs(p - price)).First() : -1;
            foreach (PriceData data in priceDatas)
                data.Status = data.Price == atm ? 2 : 0;
            foreach (OptionData data in optionDatasCall)
                data.Status = price > 0 && data.StrikePrice < price ? 1 : 0;
            foreach (OptionData data in optionDatasPut)
                data.Status = price > 0 && data.StrikePrice > price ? 1 : 0;
        }
    }
}
