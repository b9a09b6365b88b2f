/*
 * Picks and formats a mid price for the quote panel, collapses empty depth rows, maps a price to a
 * colour code against reference and limit prices, and enables the buy or sell button from the
 * position-effect choice. CalcMidPrice scales bid, ask and last trade to decimals, snaps their
 * average to a tick price, and breaks ties using the last trade. ShowHideBidAsk runs its row
 * changes later on the UI dispatcher, reading symbolData only when that runs. getColorType is
 * static and uses only its arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using I4Framework;
using I4Framework.Define;
using TCoreAPI;
using TCoreAPI.Define;

using System.Windows.Threading;
using System.Windows.Interop;
using Newtonsoft.Json;
using System.Windows.Media.Animation;

namespace NewOrderBox
{
    public partial class OrderBox
    {
        #region Function Override

        private string CalcMidPrice(string Symbol, string Bid, string Ask, string TradingPrice)
        {

            // Stays "-" when any step throws, for example when m_priceInterval is zero (decimal
            // division by zero) or a quotient is too large for the int cast; the exception is
            // logged and "-" is returned.
            string _MidPrice = "-";
            try
            {

                #region

                decimal _tradePrice = 0, _Bid = 0, _Ask = 0, _MidPriceOrg = 0;
                // ConvertToTrade's result is divided by 1e10, turned into a string and parsed back
                // to decimal. A failed parse leaves the value at 0, so a bad bid yields a mid of
                // half the ask.
                decimal.TryParse((Util.ConvertToTrade(Symbol, Bid) / 1e10).ToString(), out _Bid);
                decimal.TryParse((Util.ConvertToTrade(Symbol, Ask) / 1e10).ToString(), out _Ask);
                decimal.TryParse((Util.ConvertToTrade(Symbol, TradingPrice) / 1e10).ToString(),
                    out _tradePrice);

                // Mid of bid 100.0 and ask 100.5 is 100.25, which may fall between two ticks and
                // needs snapping.
                _MidPriceOrg = (_Bid + _Ask) / 2;
                var _MidPrice_Quo = (int)(_MidPriceOrg / m_priceInterval);

                var _Bid_Quo = (int)(_Bid / m_priceInterval);
                decimal _tmpMidPrice0;
                decimal _tmpMidPrice1;

                int _tryTimes = 0;
                // Tick offset from the bid to the mid, in m_priceInterval steps. With interval
                // 0.5, mid 100.25 and bid 100.0, both quotients are 200, so the offset starts at
                // 0.
                int _tmpMidPrice_Quo = _MidPrice_Quo - _Bid_Quo;
                do
                {
                    _tryTimes++;
                    // Candidate tick prices on either side of the mid: one at the current offset
                    // from the bid and one a step above.
                    _tmpMidPrice0 = Util.GetPriceByTick(Symbol, _Bid, _tmpMidPrice_Quo);
                    _tmpMidPrice1 = Util.GetPriceByTick(Symbol, _Bid, _tmpMidPrice_Quo+1);

                    // A mid that lands exactly on a tick is shown unrounded, scaled back by 1e10
                    // and truncated to long for ConvertToDisplay.
                    if (_tmpMidPrice0 == _MidPriceOrg)
                    {

                        long _priceUnits = (long)(_MidPriceOrg * 10000000000m);
                        _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                        break;
                    }
                    else if (_tmpMidPrice1 == _MidPriceOrg)
                    {

                        long _priceUnits = (long)(_MidPriceOrg * 10000000000m);
                        _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                        break;
                    }
                    else if (_tmpMidPrice0 > _MidPriceOrg)
                    {

                        decimal dRange0 = Math.Abs(_Bid - _tradePrice);
                        decimal dRange1 = Math.Abs(_tmpMidPrice0 - _tradePrice);
                        if (dRange0 > dRange1)
                        {
                            long _priceUnits = (long)(_tmpMidPrice0 * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                        else if (dRange0 < dRange1)
                        {
                            long _priceUnits = (long)(_Bid * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                        else
                        {
                            long _priceUnits = (long)(_Bid * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                    }
                    else if (_tmpMidPrice1 < _MidPriceOrg)
                    {
                        decimal dRange0 = Math.Abs(_Ask - _tradePrice);
                        decimal dRange1 = Math.Abs(_tmpMidPrice1 - _tradePrice);
                        if (dRange0 > dRange1)
                        {
                            long _priceUnits = (long)(_tmpMidPrice1 * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                        else if (dRange0 < dRange1)
                        {
                            long _priceUnits = (long)(_Ask * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                        else
                        {
                            long _priceUnits = (long)(_Ask * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                    }
                    else if ((_tmpMidPrice0 < _MidPriceOrg) && (_tmpMidPrice1 > _MidPriceOrg))
                    {

                        decimal dRange0 = Math.Abs(_tmpMidPrice0 - _tradePrice);
                        decimal dRange1 = Math.Abs(_tmpMidPrice1 - _tradePrice);

                        if (dRange0 > dRange1)
                        {
                            long _priceUnits = (long)(_tmpMidPrice1 * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                        else if (dRange0 < dRange1)
                        {
                            long _priceUnits = (long)(_tmpMidPrice0 * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                        else
                        {
                            long _priceUnits = (long)(_tmpMidPrice0 * 10000000000m);
                            _MidPrice = Util.ConvertToDisplay(Symbol, _priceUnits);
                            break;
                        }
                    }
                    _tmpMidPrice_Quo++;
                } while ((_tmpMidPrice0 <= _Ask) && (_tryTimes < 10));

                #endregion

                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return _MidPrice;
        }

        #endregion

        private void ShowHideBidAsk()
        {
            // BeginInvoke queues the work and returns at once, so callers on any thread can use
            // it. The rows change only after the dispatcher runs it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    // Rows 5 to 8 hold depth levels 1 to 4. A row collapses to zero height only
                    // when both its bid and its ask are empty strings. A null value is not equal
                    // to "", so it keeps the row visible at auto height. A grid with fewer than
                    // nine rows throws, and the exception is caught and logged.
                    if (symbolData.Bid1 == "" && symbolData.Ask1 == "")
                    {
                        grid_quote.RowDefinitions[5].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[5].Height = new GridLength(1, GridUnitType.Auto);
                    }

                    if (symbolData.Bid2 == "" && symbolData.Ask2 == "")
                    {
                        grid_quote.RowDefinitions[6].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Auto);
                    }

                    if (symbolData.Bid3 == "" && symbolData.Ask3 == "")
                    {
                        grid_quote.RowDefinitions[7].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[7].Height = new GridLength(1, GridUnitType.Auto);
                    }

                    if (symbolData.Bid4 == "" && symbolData.Ask4 == "")
                    {
                        grid_quote.RowDefinitions[8].Height = new GridLength(0);
                    }
                    else
                    {
                        grid_quote.RowDefinitions[8].Height = new GridLength(1, GridUnitType.Auto);
                    }

                    }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            #region

            // long.MinValue marks a missing price, which is always black whatever the type.
            if (value == long.MinValue)
            {
                return (int)Const.PriceColor.Black;
            }
            // Limits that are zero or long.MinValue cannot be compared, so the UpperLower scheme
            // falls back to the reference-only FullZero colours.
            if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
            {
                type = (int)Const.PriceColorSet.FullZero;
            }

            switch (type)
            {
                case (int)Const.PriceColorSet.FullZero:
                    // A zero price is black before any comparison, so zero is never coloured as
                    // below the reference.
                    if (value == 0)
                    {
                        return (int)Const.PriceColor.Black;
                    }
                    else if (value == reference)
                    {
                        return (int)Const.PriceColor.Black;
                    }
                    else if (value > reference)
                    {
                        return (int)Const.PriceColor.Red;
                    }
                    else if (value < reference)
                    {
                        return (int)Const.PriceColor.Green;
                    }

                    return (int)Const.PriceColor.Black;

                case (int)Const.PriceColorSet.UpperLower:
                    if (value == 0)
                    {
                        return (int)Const.PriceColor.Black;
                    }
                    else if (value == reference)
                    {
                        return (int)Const.PriceColor.Black;
                    }
                    else if (value >= upper)
                    {
                        return (int)Const.PriceColor.Red1;
                    }
                    else if (value <= lower)
                    {
                        return (int)Const.PriceColor.Green1;
                    }
                    else if (value > reference)
                    {
                        return (int)Const.PriceColor.Red;
                    }
                    else if (value < reference)
                    {
                        return (int)Const.PriceColor.Green;
                    }

                    return (int)Const.PriceColor.Black;
            }

            // A type matching neither scheme falls through to black.
            return (int)Const.PriceColor.Black;

            #endregion
        }

        private void combobox_PositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection, or an item that is not a ComboBoxItem or has a null Tag, the
                // Tag access throws. The exception is logged and both buttons keep their previous
                // state.
                ComboBoxItem _item = combobox_PositionEffect.SelectedItem as ComboBoxItem;
                // Tag "10" allows only selling and "11" allows only buying. Any other tag enables
                // both.
                if (_item.Tag.ToString() == "10")
                {
                    btn_buy.IsEnabled = false;
                    btn_sell.IsEnabled = true;
                }
                else if (_item.Tag.ToString() == "11")
                {
                    btn_buy.IsEnabled = true;
                    btn_sell.IsEnabled = false;
                }
                else
                {
                    btn_buy.IsEnabled = true;
                    btn_sell.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
