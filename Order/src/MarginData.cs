/*
 * Holds one account's margin and equity figures as strings for WPF binding, and raises
 * PropertyChanged whenever a property's text changes. Input setters feed the private calculations.
 * EndingBalance, GrossPL, OpenTradeEquity, OpenTradeEquityFuture, OptionPremium, CashIn and
 * Commission run CalcDynamic, and the Dynamic setter then runs UpdateRisk, CalcNetLiquidityValue
 * and CalcExcessEquity. The NetLiquidityValue setter runs UpdateRefRisk, and CurrMargin runs both
 * risk updates and excess equity directly. Each calculation parses the current texts, computes a
 * decimal, formats it and assigns it through the property, so the cascade only goes on when the
 * formatted text differs. Calculation errors are logged through Func.SystemLogger and not
 * rethrown, so the earlier values stay in place.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Collections.ObjectModel;

using I4Framework;
using I4Framework.Define;
using Microsoft.Win32;

namespace Order
{
    /// <summary>
    /// View model for one account's margin figures, held as display strings so the grid can bind to
    /// them directly. Setters for input figures trigger recalculation of the derived ones, so
    /// assigning a value can change several other properties and raise several change
    /// notifications.
    /// </summary>
    public class MarginData : INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings subscribe to this event. Each setter raises it with the name of its own
        /// property, and some also raise it for a derived one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, or does nothing when no handler is attached.
        /// The name must match the property exactly, because bindings match on the text. A
        /// misspelled name still compiles but never refreshes the view.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// The identity fields have no default and stay null until the constructor assigns them.
        /// </summary>
        private string _AccountName;
        private string _LoginID;
        private string _BrokerID;
        /// <summary>
        /// Account is read by ShowAccount and forms the middle part of the key that CalcOTEnPL
        /// writes.
        /// </summary>
        private string _Account;
        /// <summary>
        /// The "-" defaults mark figures that have not arrived yet; the calculations read any
        /// unparsable text, including "-", as zero.
        /// </summary>
        private string _BeginningBalance = "-";
        private string _PreCredit = "-";
        private string _PreMortgage = "-";
        private string _Mortgage = "-";
        private string _Deposit = "-";
        private string _Withdraw = "-";
        private string _EndingBalance = "-";
        /// <summary>
        /// GrossPL's placeholder matters beyond display: CalcOTEnPL compares this text with "-" and
        /// "" to decide whether to run at all.
        /// </summary>
        private string _GrossPL = "-";
        private string _GrossOptionPL = "-";
        private string _OpenTradeEquity = "-";
        /// <summary>
        /// The Dynamic and OTEnPL formulas read this field, not _OpenTradeEquity.
        /// </summary>
        private string _OpenTradeEquityFuture = "-";
        private string _Commission = "-";
        /// <summary>
        /// CurrMargin is the numerator or the denominator of both risk ratios, depending on
        /// Common.MarginLevelCal.
        /// </summary>
        private string _CurrMargin = "-";
        private string _FrozenMargin = "-";
        private string _FrozenCommission = "-";
        private string _OptionPremium = "-";
        private string _FrozenCash = "-";
        private string _Credit = "-";
        private string _ExcessEquity = "-";
        /// <summary>
        /// Unlike _ExcessEquity, this field is only ever changed by outside assignment and is never
        /// written by a calculation.
        /// </summary>
        private string _ExcessEquity_Query = "-";
        private string _ReserveBalance = "-";
        private string _WithdrawQuota = "-";
        private string _PreMargin = "-";
        /// <summary>
        /// Once computed, Dynamic holds "N"-formatted text, and the later calculations parse that
        /// text back.
        /// </summary>
        private string _Dynamic = "-";
        private string _Dynamic_Query = "-";
        /// <summary>
        /// Both risk fields hold text ending in "%", such as "30.00%", so no parse in this class
        /// reads them.
        /// </summary>
        private string _Risk = "-";
        private string _RefRisk = "-";
        /// <summary>
        /// The currency fields and the account type have no "-" default. CurrencyToSystem is never
        /// set by the constructor, so it stays null until assigned.
        /// </summary>
        private string _CurrencyToClient;
        private string _CurrencyToSystem;
        private string _AccountType;
        private string _CashIn = "-";
        private string _OTEnPL = "-";
        private string _NetLiquidityValue = "-";
        /// <summary>
        /// The constructor overwrites this default with a formatted zero.
        /// </summary>
        private string _MVO = "-";
        private string _StockMarketValue = "-";
        private string _DeliveryMargin = "-";
        private string _PreFundMortgageIn = "-";
        private string _PreFundMortgageOut = "-";
        private string _FundMortgageIn = "-";
        private string _FundMortgageOut = "-";
        private string _FundMortgageAvailable = "-";
        private string _MortgageableFund = "-";
        private string _SpecProductMargin = "-";
        private string _SpecProductFrozenMargin = "-";
        private string _SpecProductCommission = "-";
        private string _SpecProductFrozenCommission = "-";
        private string _SpecProductPositionProfit = "-";
        private string _SpecProductCloseProfit = "-";
        private string _SpecProductPositionProfitByAlg = "-";
        private string _SpecProductExchangeMargin = "-";
        /// <summary>
        /// Starts as Collapsed, so whatever binds to it stays hidden until the value is changed.
        /// </summary>
        private System.Windows.Visibility _MultipleCurrencyVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Child rows share this type, so an account can hold per-currency detail rows under one
        /// summary row.
        /// </summary>
        private ObservableCollection<MarginData> _DetailData = new ObservableCollection<MarginData>();
        /// <summary>
        /// Filled once in the constructor. Each instance, including each detail row, gets its own
        /// image.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage _ExpandImage;

        /// <summary>
        /// Optional figures default to the empty string, which replaces the "-" field defaults for
        /// every parameter listed. Fields missing from the list, such as Dynamic or Risk, keep "-".
        /// </summary>
        public MarginData(string accountName, string loginID, string brokerID, string account,
                                                    string beginningBalance = "",
                                                    string preCredit = "",
                                                    string preMortgage = "",
                                                    string mortgage = "",
                                                    string deposit = "",
                                                    string withdraw = "",
                                                    string endingBalance = "",
                                                    string grossPL = "",
                                                    string grossOptionPL = "",
                                                    string openTradeEquity = "",
                                                    string commission = "",
                                                    string currMargin = "",
                                                    string frozenMargin = "",
                                                    string frozenCommission = "",
                                                    string optionPremium = "",
                                                    string frozenCash = "",
                                                    string credit = "",
                                                    string excessEquity = "",
                                                    string reserveBalance = "",
                                                    string withdrawQuota = "",
                                                    string preMargin = "",
                                                    string currencytoclient = "",
                                                    string cashIn = "",
                                                    string otenpl = "")
        {
            // MVO starts as a formatted zero rather than "-", so net liquidity value is always
            // computed with a zero MVO term until a real value is set.
            _MVO = 0.ToString("N");
            // The identity values are stored exactly as given, including null. They raise no
            // notification because nothing is bound to the object yet.
            _AccountName = accountName;
            _LoginID = loginID;
            _BrokerID = brokerID;
            _Account = account;
            // Assigning the fields directly skips the setters, so no derived figure is
            // recalculated during construction; Dynamic, ExcessEquity and the risk ratios stay
            // stale until a triggering setter runs.
            _BeginningBalance = beginningBalance;
            _PreCredit = preCredit;
            _PreMortgage = preMortgage;
            _Mortgage = mortgage;
            _Deposit = deposit;
            _Withdraw = withdraw;
            _EndingBalance = endingBalance;
            _GrossPL = grossPL;
            _GrossOptionPL = grossOptionPL;
            _OpenTradeEquity = openTradeEquity;
            _Commission = commission;
            _CurrMargin = currMargin;
            _FrozenMargin = frozenMargin;
            _FrozenCommission = frozenCommission;
            _OptionPremium = optionPremium;
            _FrozenCash = frozenCash;
            _Credit = credit;
            _ExcessEquity = excessEquity;
            _ReserveBalance = reserveBalance;
            _WithdrawQuota = withdrawQuota;
            _PreMargin = preMargin;
            _CurrencyToClient = currencytoclient;
            _CashIn = cashIn;
            _OTEnPL = otenpl;
            // AccountType starts as the empty string rather than null.
            _AccountType = "";
            // The image path is built from Prop.AppDictionariesRPath plus a relative file name. It
            // is fetched through Func.GetImageFromFile each time a MarginData is created.
            _ExpandImage = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/expand.png", ImageFormat.Png, true);
        }

        /// <summary>
        /// Excess equity = Dynamic - CurrMargin - FrozenMargin - FrozenCommission - DeliveryMargin
        /// - FrozenCash + Credit. For example, 10,000 - 3,000 - 500 - 20 - 0 - 100 + 1,000 =
        /// 7,380.00.
        /// </summary>
        private void CalcExcessEquity()
        {
            // Decimal arithmetic throws OverflowException when a sum leaves the decimal range. The
            // catch below logs it and leaves ExcessEquity at its previous text.
            try
            {
                // TryParse leaves the value at zero when the text is "-", empty or null, so a
                // missing figure drops out of the sum instead of throwing.
                decimal Dynamic_dec = 0;
                // Parsing uses the current culture. The "N" output contains group separators, and
                // the default number style accepts them, so a formatted Dynamic value can be read
                // back.
                decimal.TryParse(Dynamic, out Dynamic_dec);

                // Each figure is parsed on its own, so one unreadable value only removes its own
                // term from the sum.
                decimal CurrMargin_dec = 0;
                decimal.TryParse(CurrMargin, out CurrMargin_dec);

                decimal FrozenMargin_dec = 0;
                decimal.TryParse(FrozenMargin, out FrozenMargin_dec);

                decimal FrozenCommission_dec = 0;
                decimal.TryParse(FrozenCommission, out FrozenCommission_dec);

                // The local variable has the same name as the property, which is why the property
                // is read through this.DeliveryMargin.
                decimal DeliveryMargin = 0;
                decimal.TryParse(this.DeliveryMargin, out DeliveryMargin);

                decimal FrozenCash_dec = 0;
                decimal.TryParse(FrozenCash, out FrozenCash_dec);

                // Credit is the only term that is added. For example, raising Credit from 1,000 to
                // 1,500 raises excess equity by 500.
                decimal Credit_dec = 0;
                decimal.TryParse(Credit, out Credit_dec);

                // The result can be negative. For example, Dynamic 2,000 with CurrMargin 3,000
                // gives -1,000, formatted "-1,000.00". That text still parses back, because the
                // default style accepts a leading sign.
                decimal _ExcessEquity = Dynamic_dec - CurrMargin_dec - FrozenMargin_dec - FrozenCommission_dec - DeliveryMargin - FrozenCash_dec + Credit_dec;

                // The "N" format gives two decimals with thousands separators, for example 7380
                // becomes "7,380.00" in an en-US culture.
                this.ExcessEquity = _ExcessEquity.ToString("N");
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged and the exception is not rethrown, so the
                // setter that started the calculation finishes normally.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Dynamic equity = EndingBalance + GrossPL + OpenTradeEquityFuture + OptionPremium +
        /// CashIn - Commission. For example, 50,000 + 1,200 + (-300) + 0 + 0 - 45 = 50,855.00.
        /// Deposit and Withdraw are parsed but do not enter the sum.
        /// </summary>
        private void CalcDynamic()
        {
            // Any exception inside this block, such as an overflow in the sum, is logged below.
            // Dynamic then keeps its old text and nothing further is recalculated.
            try
            {
                // Each input is read through its property getter, so a value just assigned by the
                // calling setter is already visible here.
                decimal _EndingBalance = 0;
                decimal.TryParse(EndingBalance, out _EndingBalance);

                decimal _Deposit = 0;
                decimal.TryParse(Deposit, out _Deposit);

                decimal _Withdraw = 0;
                decimal.TryParse(Withdraw, out _Withdraw);


                // GrossPL counts here even when it is still "-", because it then parses as zero.
                // The same gate used in CalcOTEnPL is not applied here.
                decimal _GrossPL = 0;
                decimal.TryParse(GrossPL, out _GrossPL);


                decimal _OpenTradeEquityFuture = 0;
                decimal.TryParse(OpenTradeEquityFuture, out _OpenTradeEquityFuture);


                decimal _OptionPremium = 0;
                decimal.TryParse(OptionPremium, out _OptionPremium);

                decimal _CashIn = 0;
                decimal.TryParse(CashIn, out _CashIn);

                decimal _Commission = 0;
                decimal.TryParse(Commission, out _Commission);


                // The result is always a number. Once any triggering setter runs, Dynamic leaves
                // "-" even when every input is still a placeholder: all zeros give "0.00".
                decimal _Dynamic = _EndingBalance + _GrossPL + _OpenTradeEquityFuture + _OptionPremium + _CashIn - _Commission;

                // Assigning through the property starts the next stage: risk, net liquidity value
                // and excess equity are recalculated whenever the formatted result differs.
                this.Dynamic = _Dynamic.ToString("N");
            }
            catch (Exception ex)
            {
                // A logged failure here stops the cascade, so risk, net liquidity value and excess
                // equity keep their previous texts.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Open trade equity plus profit and loss is skipped until GrossPL holds a real value, so
        /// the shared per-account dictionary is not filled with a figure built from a placeholder.
        /// </summary>
        private void CalcOTEnPL()
        {
            try
            {
                // The checks compare by value. A null GrossPL passes both of them, parses as zero,
                // and still writes a result.
                if (this.GrossPL != "" && this.GrossPL != "-")
                {
                    decimal _GrossPL = 0;
                    // GrossPL is parsed again here even though the caller has just set it, because
                    // this method reads only through properties.
                    decimal.TryParse(GrossPL, out _GrossPL);

                    decimal _OpenTradeEquityFuture = 0;
                    // The "-" placeholder for OpenTradeEquityFuture reads as zero, so GrossPL
                    // alone then becomes OTEnPL.
                    decimal.TryParse(OpenTradeEquityFuture, out _OpenTradeEquityFuture);

                    // For example, GrossPL 1,200 plus OpenTradeEquityFuture -300 gives 900.00.
                    decimal _OTEnPL = _GrossPL + _OpenTradeEquityFuture;

                    // This assignment notifies only when the text changes. The shared store below
                    // is written on every pass that gets past the check.
                    this.OTEnPL = _OTEnPL.ToString("N");
                    // The key has the form BrokerID-Account-CurrencyToSystem. CurrencyToSystem is
                    // not set in the constructor, so the key can end with an empty currency part
                    // until that property is assigned.
                    Common.m_dict_AccOTEnPL[this.BrokerID + "-" + this.Account + "-" + this.CurrencyToSystem] = _OTEnPL;
                }
            }
            catch (Exception ex)
            {
                // If the store write throws, OTEnPL has already been updated, so the displayed
                // value and the stored one can differ.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Net liquidity value = Dynamic + MVO + StockMarketValue. For example, 50,855 + 0 + 2,000
        /// = 52,855.00. Its setter then recalculates the reference risk.
        /// </summary>
        private void CalcNetLiquidityValue()
        {
            try
            {
                // Dynamic must already hold the new value. Because the Dynamic setter calls this
                // method only after storing _Dynamic, the parse reads the updated text.
                decimal _Dynamic = 0;
                decimal.TryParse(Dynamic, out _Dynamic);

                decimal _MVO = 0;
                decimal.TryParse(MVO, out _MVO);

                decimal _StockMarketValue = 0;
                decimal.TryParse(StockMarketValue, out _StockMarketValue);

                // Before MVO or StockMarketValue is given a real value, MVO is "0.00" from the
                // constructor and StockMarketValue is "-", which parses as zero. Net liquidity
                // value then equals Dynamic.
                decimal _NetLiquidityValue = _Dynamic + _MVO + _StockMarketValue;

                // The NetLiquidityValue setter runs UpdateRefRisk only when the formatted text
                // changes, so an unchanged total leaves the reference risk as it is.
                this.NetLiquidityValue = _NetLiquidityValue.ToString("N");

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

        }

        private void CalcStockMarketValue()
        {

        }

        /// <summary>
        /// Common.MarginLevelCal picks the direction of the ratio. "1" gives margin over equity;
        /// any other value gives equity over margin. A zero divisor leaves the risk at 0.00%.
        /// </summary>
        private void UpdateRisk()
        {
            //Risk             = Derivative Total Margin  Dynamic 
            try
            {
                // CurrMargin and Dynamic are both read back from formatted text. The result
                // therefore reflects values already rounded to two decimals by "N".
                decimal _CurrMargin = 0;
                decimal.TryParse(CurrMargin, out _CurrMargin);

                decimal _Dynamic = 0;
                decimal.TryParse(Dynamic, out _Dynamic);


                // Zero is the value used when the chosen divisor is zero, so the display then
                // shows "0.00%" rather than failing.
                decimal _Risk = 0;

                // The match is an exact string comparison: only "1" selects margin over equity,
                // and null or any other text takes the else branch. For example, with CurrMargin
                // 3,000 and Dynamic 10,000, branch "1" gives 0.3000 × 100 = "30.00%", and the
                // other branch gives 3.3333 × 100 = "333.33%". Because rounding to four places
                // happens before the multiplication, the percentage has at most two decimals.
                if (Common.MarginLevelCal == "1")
                {
                    // Risk = MM/Dynamic.
                    if (_Dynamic != 0)
                        _Risk = Math.Round(_CurrMargin / _Dynamic, 4) * 100;
                }
                else
                {
                    // Risk = Dynamic/MM
                    if (_CurrMargin != 0)
                        _Risk = Math.Round(_Dynamic / _CurrMargin, 4) * 100;
                }

                // The "%" suffix makes the value text, and the calculations never parse it back.
                this.Risk = _Risk.ToString("F2") + "%";
            }
            catch (Exception ex)
            {
                // A failure leaves Risk at its previous text.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same rule as UpdateRisk, but net liquidity value is used in place of Dynamic. This is
        /// called both when CurrMargin changes and when NetLiquidityValue changes.
        /// </summary>
        private void UpdateRefRisk()
        {
            //Reference Risk = Derivative Total Margin  Net liquidity value 
            try
            {
                // CurrMargin is parsed fresh on every call, so the result is correct whichever of
                // the two callers runs it.
                decimal _CurrMargin = 0;
                decimal.TryParse(CurrMargin, out _CurrMargin);


                decimal _NetLiquidityValue = 0;
                // NetLiquidityValue is "-" until CalcNetLiquidityValue first runs, and it then
                // parses as zero. Branch "1" then yields "0.00%".
                decimal.TryParse(NetLiquidityValue, out _NetLiquidityValue);


                decimal _Risk = 0;

                // For example, with CurrMargin 3,000 and NetLiquidityValue 52,855, branch "1"
                // gives 3,000 / 52,855 = 0.05676, rounded to 0.0568, times 100 = "5.68%".
                if (Common.MarginLevelCal == "1")
                {
                    // Risk = MM/NetLiquidityValue
                    if (_NetLiquidityValue != 0)
                        _Risk = Math.Round(_CurrMargin / _NetLiquidityValue, 4) * 100;
                }
                else
                {
                    // Risk = NetLiquidityValue/MM   
                    if (_CurrMargin != 0)
                        _Risk = Math.Round(_NetLiquidityValue / _CurrMargin, 4) * 100;
                }

                // RefRisk's setter only notifies, so the chain of recalculations ends here.
                this.RefRisk = _Risk.ToString("F2") + "%";
            }
            catch (Exception ex)
            {
                // A failure leaves RefRisk at its previous text.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A fixed empty value for binding. The setter discards anything assigned.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        /// <summary>
        /// Accounts that start with "1998_" or "1999_" are shown as they are. Any other account
        /// shows the text after the first '-', so "B01-12345" shows "12345". If there is no '-',
        /// the whole account is shown. This assumes Account is not null.
        /// </summary>
        public string ShowAccount
        {
            // ShowAccount has no backing field and is computed on every read.
            get
            {
                if (Account.StartsWith("1998_") || Account.StartsWith("1999_"))
                {
                    return Account;
                }
                else
                {
                    // Only the second piece is shown. For example, "B01-12345-X" shows "12345",
                    // and "-12345" also shows "12345" because the first piece is empty.
                    string[] _code_info = Account.Split('-');
                    if (_code_info.Length > 1)
                        return _code_info[1];
                    else
                    {
                        return Account;
                    }
                }
            }
            // Assignments to ShowAccount are ignored. To change the displayed value, change
            // Account.
            set
            {
            }
        }
        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                if (value != _AccountName)
                {
                    _AccountName = value;
                    Notify("AccountName");
                    // ShowAccount is derived, so its change is raised here as well so bindings
                    // refresh.
                    Notify("ShowAccount");
                }
            }
        }
        /// <summary>
        /// LoginID is for display only; no calculation or key uses it.
        /// </summary>
        public string LoginID
        {
            get
            {
                return _LoginID;
            }
            set
            {
                if (value != _LoginID)
                {
                    _LoginID = value;
                    Notify("LoginID");
                }
            }
        }
        /// <summary>
        /// BrokerID is the first part of the key CalcOTEnPL writes. Changing it does not rerun that
        /// calculation, and nothing here removes an entry stored under the old key.
        /// </summary>
        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (value != _BrokerID)
                {
                    _BrokerID = value;
                    Notify("BrokerID");
                }
            }
        }
        /// <summary>
        /// Account also forms part of the shared key. Changing it refreshes ShowAccount but does
        /// not rewrite the stored OTEnPL entry.
        /// </summary>
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                // The comparison is by string value, so assigning identical text raises nothing.
                if (value != _Account)
                {
                    _Account = value;
                    Notify("Account");
                    Notify("ShowAccount");
                }
            }
        }
        /// <summary>
        /// No calculation in this class reads BeginningBalance, so changing it only refreshes its
        /// own binding.
        /// </summary>
        public string BeginningBalance
        {
            get
            {
                return _BeginningBalance;
            }
            set
            {
                if (value != _BeginningBalance)
                {
                    _BeginningBalance = value;
                    Notify("BeginningBalance");
                }
            }
        }
        /// <summary>
        /// PreCredit, PreMortgage and Mortgage are display-only figures and trigger no
        /// recalculation.
        /// </summary>
        public string PreCredit
        {
            get
            {
                return _PreCredit;
            }
            set
            {
                if (value != _PreCredit)
                {
                    _PreCredit = value;
                    Notify("PreCredit");
                }
            }
        }
        public string PreMortgage
        {
            get
            {
                return _PreMortgage;
            }
            set
            {
                if (value != _PreMortgage)
                {
                    _PreMortgage = value;
                    Notify("PreMortgage");
                }
            }
        }
        public string Mortgage
        {
            get
            {
                return _Mortgage;
            }
            set
            {
                if (value != _Mortgage)
                {
                    _Mortgage = value;
                    Notify("Mortgage");
                }
            }
        }
        /// <summary>
        /// Changing Deposit or Withdraw triggers no recalculation, because their setters call no
        /// calculation.
        /// </summary>
        public string Deposit
        {
            get
            {
                return _Deposit;
            }
            set
            {
                if (value != _Deposit)
                {
                    _Deposit = value;
                    Notify("Deposit");
                }
            }
        }
        public string Withdraw
        {
            get
            {
                return _Withdraw;
            }
            set
            {
                if (value != _Withdraw)
                {
                    _Withdraw = value;
                    Notify("Withdraw");
                }
            }
        }
        public string EndingBalance
        {
            get
            {
                return _EndingBalance;
            }
            set
            {
                // If the new text formats Dynamic to the same string as before, nothing after
                // Dynamic is recalculated.
                if (value != _EndingBalance)
                {
                    _EndingBalance = value;
                    Notify("EndingBalance");
                    // The change cascades: Dynamic, then risk, net liquidity value, reference risk
                    // and excess equity.
                    CalcDynamic();
                }
            }
        }
        /// <summary>
        /// GrossPL feeds both Dynamic and OTEnPL. A change of 100 raises Dynamic by 100, and raises
        /// OTEnPL by 100 once GrossPL holds a real value.
        /// </summary>
        public string GrossPL
        {
            get
            {
                return _GrossPL;
            }
            set
            {
                if (value != _GrossPL)
                {
                    _GrossPL = value;
                    Notify("GrossPL");
                    // Both calculations read their inputs fresh, so the order of the two calls
                    // does not change either result.
                    CalcDynamic();
                    CalcOTEnPL();
                }
            }
        }
        /// <summary>
        /// GrossOptionPL enters neither formula and only refreshes its own binding.
        /// </summary>
        public string GrossOptionPL
        {
            get
            {
                return _GrossOptionPL;
            }
            set
            {
                if (value != _GrossOptionPL)
                {
                    _GrossOptionPL = value;
                    Notify("GrossOptionPL");
                }
            }
        }
        public string OpenTradeEquity
        {
            get
            {
                return _OpenTradeEquity;
            }
            set
            {
                if (value != _OpenTradeEquity)
                {
                    // OpenTradeEquity does not enter either formula. The recalculation here reads
                    // OpenTradeEquityFuture, so it only matters if that field has also changed.
                    _OpenTradeEquity = value;
                    Notify("OpenTradeEquity");
                    CalcDynamic();
                    CalcOTEnPL();
                }
            }
        }
        /// <summary>
        /// OpenTradeEquityFuture is the open-equity term that both formulas read.
        /// </summary>
        public string OpenTradeEquityFuture
        {
            get
            {
                return _OpenTradeEquityFuture;
            }
            set
            {
                if (value != _OpenTradeEquityFuture)
                {
                    _OpenTradeEquityFuture = value;
                    Notify("OpenTradeEquityFuture");
                    CalcDynamic();
                    CalcOTEnPL();
                }
            }
        }
        /// <summary>
        /// Commission is subtracted from Dynamic. For example, raising it from 45 to 60 lowers
        /// Dynamic by 15, and the change then cascades onward.
        /// </summary>
        public string Commission
        {
            get
            {
                return _Commission;
            }
            set
            {
                if (value != _Commission)
                {
                    _Commission = value;
                    Notify("Commission");
                    CalcDynamic();
                }
            }
        }
        public string CurrMargin
        {
            get
            {
                return _CurrMargin;
            }
            set
            {
                if (value != _CurrMargin)
                {
                    // The field is stored before the calculations run, because each of them reads
                    // CurrMargin back through the getter.
                    _CurrMargin = value;
                    Notify("CurrMargin");
                    // Risk and reference risk are recalculated here directly, because a change in
                    // margin does not change Dynamic and so does not reach them through the
                    // Dynamic setter.
                    UpdateRisk();
                    UpdateRefRisk();
                    // Excess equity subtracts CurrMargin, so it is also recalculated when margin
                    // changes.
                    CalcExcessEquity();
                }
            }
        }
        /// <summary>
        /// FrozenMargin affects excess equity only; neither risk ratio reads it.
        /// </summary>
        public string FrozenMargin
        {
            get
            {
                return _FrozenMargin;
            }
            set
            {
                if (value != _FrozenMargin)
                {
                    _FrozenMargin = value;
                    Notify("FrozenMargin");
                    CalcExcessEquity();
                }
            }
        }
        /// <summary>
        /// FrozenCommission is likewise only a subtracted term in excess equity.
        /// </summary>
        public string FrozenCommission
        {
            get
            {
                return _FrozenCommission;
            }
            set
            {
                if (value != _FrozenCommission)
                {
                    _FrozenCommission = value;
                    Notify("FrozenCommission");
                    CalcExcessEquity();
                }
            }
        }
        /// <summary>
        /// OptionPremium is added into Dynamic, so it reaches risk, net liquidity value and excess
        /// equity through that setter.
        /// </summary>
        public string OptionPremium
        {
            get
            {
                return _OptionPremium;
            }
            set
            {
                if (value != _OptionPremium)
                {
                    _OptionPremium = value;
                    Notify("OptionPremium");
                    CalcDynamic();
                }
            }
        }
        /// <summary>
        /// FrozenCash is subtracted in excess equity only.
        /// </summary>
        public string FrozenCash
        {
            get
            {
                return _FrozenCash;
            }
            set
            {
                if (value != _FrozenCash)
                {
                    _FrozenCash = value;
                    Notify("FrozenCash");
                    CalcExcessEquity();
                }
            }
        }
        /// <summary>
        /// Credit is added in excess equity only.
        /// </summary>
        public string Credit
        {
            get
            {
                return _Credit;
            }
            set
            {
                if (value != _Credit)
                {
                    _Credit = value;
                    Notify("Credit");
                    CalcExcessEquity();
                }
            }
        }
        /// <summary>
        /// Any outside assignment stays only until the next excess equity recalculation overwrites
        /// it.
        /// </summary>
        public string ExcessEquity
        {
            get
            {
                return _ExcessEquity;
            }
            set
            {
                if (value != _ExcessEquity)
                {
                    _ExcessEquity = value;
                    Notify("ExcessEquity");
                }
            }
        }
        public string ExcessEquity_Query
        {
            get
            {
                return _ExcessEquity_Query;
            }
            set
            {
                if (value != _ExcessEquity_Query)
                {
                    _ExcessEquity_Query = value;
                    Notify("ExcessEquity_Query");
                }
            }
        }
        /// <summary>
        /// ReserveBalance, WithdrawQuota and PreMargin are display-only; no calculation reads them.
        /// </summary>
        public string ReserveBalance
        {
            get
            {
                return _ReserveBalance;
            }
            set
            {
                if (value != _ReserveBalance)
                {
                    _ReserveBalance = value;
                    Notify("ReserveBalance");
                }
            }
        }
        public string WithdrawQuota
        {
            get
            {
                return _WithdrawQuota;
            }
            set
            {
                if (value != _WithdrawQuota)
                {
                    _WithdrawQuota = value;
                    Notify("WithdrawQuota");
                }
            }
        }
        public string PreMargin
        {
            get
            {
                return _PreMargin;
            }
            set
            {
                if (value != _PreMargin)
                {
                    _PreMargin = value;
                    Notify("PreMargin");
                }
            }
        }
        /// <summary>
        /// Dynamic can also be set from outside, which runs the same cascade. The next change to
        /// any of its inputs overwrites that value.
        /// </summary>
        public string Dynamic
        {
            get
            {
                return _Dynamic;
            }
            set
            {
                // Comparing formatted text hides changes smaller than the displayed precision. For
                // example, a move from 50,855.001 to 50,855.004 formats both times as "50,855.00",
                // so no further figure is recalculated.
                if (value != _Dynamic)
                {
                    _Dynamic = value;
                    Notify("Dynamic");
                    // This order keeps each figure reading up-to-date inputs. Net liquidity value
                    // is set before ExcessEquity, and its own setter refreshes the reference risk.
                    UpdateRisk();
                    CalcNetLiquidityValue();
                    CalcExcessEquity();
                }
            }
        }
        /// <summary>
        /// Query variants hold figures as reported by a query and are never recalculated locally.
        /// </summary>
        public string Dynamic_Query
        {
            get
            {
                return _Dynamic_Query;
            }
            set
            {
                if (value != _Dynamic_Query)
                {
                    _Dynamic_Query = value;
                    Notify("Dynamic_Query");
                }
            }
        }
        /// <summary>
        /// Risk is written by UpdateRisk, and its setter triggers nothing further.
        /// </summary>
        public string Risk
        {
            get
            {
                return _Risk;
            }
            set
            {
                if (value != _Risk)
                {
                    _Risk = value;
                    Notify("Risk");
                }
            }
        }
        /// <summary>
        /// RefRisk is written by UpdateRefRisk and triggers nothing further.
        /// </summary>
        public string RefRisk
        {
            get
            {
                return _RefRisk;
            }
            set
            {
                if (value != _RefRisk)
                {
                    _RefRisk = value;
                    Notify("RefRisk");
                }
            }
        }
        /// <summary>
        /// CurrencyToClient is display-only and set by the constructor.
        /// </summary>
        public string CurrencyToClient
        {
            get
            {
                return _CurrencyToClient;
            }
            set
            {
                if (value != _CurrencyToClient)
                {
                    _CurrencyToClient = value;
                    Notify("CurrencyToClient");
                }
            }
        }
        /// <summary>
        /// CurrencyToSystem is the last part of the shared key. Setting it does not rerun
        /// CalcOTEnPL, so the next write under the new key waits for a GrossPL or open-equity
        /// change.
        /// </summary>
        public string CurrencyToSystem
        {
            get
            {
                return _CurrencyToSystem;
            }
            set
            {
                if (value != _CurrencyToSystem)
                {
                    _CurrencyToSystem = value;
                    Notify("CurrencyToSystem");
                }
            }
        }
        /// <summary>
        /// AccountType is display-only.
        /// </summary>
        public string AccountType
        {
            get
            {
                return _AccountType;
            }
            set
            {
                if (value != _AccountType)
                {
                    _AccountType = value;
                    Notify("AccountType");
                }
            }
        }

        /// <summary>
        /// CashIn is added into Dynamic, so a change of 500 moves Dynamic, net liquidity value and
        /// excess equity by 500 each.
        /// </summary>
        public string CashIn
        {
            get
            {
                return _CashIn;
            }
            set
            {
                if (value != _CashIn)
                {
                    _CashIn = value;
                    Notify("CashIn");
                    CalcDynamic();
                }
            }
        }

        /// <summary>
        /// OTEnPL is also written by CalcOTEnPL, and setting it here does not update the shared
        /// dictionary.
        /// </summary>
        public string OTEnPL
        {
            get
            {
                return _OTEnPL;
            }
            set
            {
                if (value != _OTEnPL)
                {
                    _OTEnPL = value;
                    Notify("OTEnPL");
                }
            }
        }
        /// <summary>
        /// Normally written by CalcNetLiquidityValue. An outside assignment still refreshes the
        /// reference risk and lasts until the next recalculation.
        /// </summary>
        public string NetLiquidityValue
        {
            get
            {
                return _NetLiquidityValue;
            }
            set
            {
                if (value != _NetLiquidityValue)
                {
                    _NetLiquidityValue = value;
                    Notify("NetLiquidityValue");
                    UpdateRefRisk();
                }
            }
        }
        /// <summary>
        /// MVO only recalculates net liquidity value, and through it the reference risk. Risk and
        /// excess equity are unaffected.
        /// </summary>
        public string MVO
        {
            get
            {
                return _MVO;
            }
            set
            {
                if (value != _MVO)
                {
                    _MVO = value;
                    Notify("MVO");
                    CalcNetLiquidityValue();
                }
            }
        }
        /// <summary>
        /// StockMarketValue takes the same path as MVO: net liquidity value, then reference risk.
        /// </summary>
        public string StockMarketValue
        {
            get
            {
                return _StockMarketValue;
            }
            set
            {
                if (value != _StockMarketValue)
                {
                    _StockMarketValue = value;
                    Notify("StockMarketValue");
                    CalcNetLiquidityValue();
                }
            }
        }
        /// <summary>
        /// DeliveryMargin is subtracted in excess equity only.
        /// </summary>
        public string DeliveryMargin
        {
            get
            {
                return _DeliveryMargin;
            }
            set
            {
                if (value != _DeliveryMargin)
                {
                    _DeliveryMargin = value;
                    Notify("DeliveryMargin");
                    CalcExcessEquity();
                }
            }
        }
        /// <summary>
        /// The fund mortgage figures are display-only; setting one raises only its own
        /// notification.
        /// </summary>
        public string PreFundMortgageIn
        {
            get
            {
                return _PreFundMortgageIn;
            }
            set
            {
                if (value != _PreFundMortgageIn)
                {
                    _PreFundMortgageIn = value;
                    Notify("PreFundMortgageIn");
                }
            }
        }
        public string PreFundMortgageOut
        {
            get
            {
                return _PreFundMortgageOut;
            }
            set
            {
                if (value != _PreFundMortgageOut)
                {
                    _PreFundMortgageOut = value;
                    Notify("PreFundMortgageOut");
                }
            }
        }
        public string FundMortgageIn
        {
            get
            {
                return _FundMortgageIn;
            }
            set
            {
                if (value != _FundMortgageIn)
                {
                    _FundMortgageIn = value;
                    Notify("FundMortgageIn");
                }
            }
        }
        public string FundMortgageOut
        {
            get
            {
                return _FundMortgageOut;
            }
            set
            {
                if (value != _FundMortgageOut)
                {
                    _FundMortgageOut = value;
                    Notify("FundMortgageOut");
                }
            }
        }
        public string FundMortgageAvailable
        {
            get
            {
                return _FundMortgageAvailable;
            }
            set
            {
                if (value != _FundMortgageAvailable)
                {
                    _FundMortgageAvailable = value;
                    Notify("FundMortgageAvailable");
                }
            }
        }
        public string MortgageableFund
        {
            get
            {
                return _MortgageableFund;
            }
            set
            {
                if (value != _MortgageableFund)
                {
                    _MortgageableFund = value;
                    Notify("MortgageableFund");
                }
            }
        }
        /// <summary>
        /// The SpecProduct figures are also display-only and never enter any calculation in this
        /// class.
        /// </summary>
        public string SpecProductMargin
        {
            get
            {
                return _SpecProductMargin;
            }
            set
            {
                if (value != _SpecProductMargin)
                {
                    _SpecProductMargin = value;
                    Notify("SpecProductMargin");
                }
            }
        }
        public string SpecProductFrozenMargin
        {
            get
            {
                return _SpecProductFrozenMargin;
            }
            set
            {
                if (value != _SpecProductFrozenMargin)
                {
                    _SpecProductFrozenMargin = value;
                    Notify("SpecProductFrozenMargin");
                }
            }
        }
        public string SpecProductCommission
        {
            get
            {
                return _SpecProductCommission;
            }
            set
            {
                if (value != _SpecProductCommission)
                {
                    _SpecProductCommission = value;
                    Notify("SpecProductCommission");
                }
            }
        }
        public string SpecProductFrozenCommission
        {
            get
            {
                return _SpecProductFrozenCommission;
            }
            set
            {
                if (value != _SpecProductFrozenCommission)
                {
                    _SpecProductFrozenCommission = value;
                    Notify("SpecProductFrozenCommission");
                }
            }
        }
        public string SpecProductPositionProfit
        {
            get
            {
                return _SpecProductPositionProfit;
            }
            set
            {
                if (value != _SpecProductPositionProfit)
                {
                    _SpecProductPositionProfit = value;
                    Notify("SpecProductPositionProfit");
                }
            }
        }
        public string SpecProductCloseProfit
        {
            get
            {
                return _SpecProductCloseProfit;
            }
            set
            {
                if (value != _SpecProductCloseProfit)
                {
                    _SpecProductCloseProfit = value;
                    Notify("SpecProductCloseProfit");
                }
            }
        }

        public string SpecProductPositionProfitByAlg
        {
            get
            {
                return _SpecProductPositionProfitByAlg;
            }
            set
            {
                if (value != _SpecProductPositionProfitByAlg)
                {
                    _SpecProductPositionProfitByAlg = value;
                    Notify("SpecProductPositionProfitByAlg");
                }
            }
        }

        public string SpecProductExchangeMargin
        {
            get
            {
                return _SpecProductExchangeMargin;
            }
            set
            {
                if (value != _SpecProductExchangeMargin)
                {
                    _SpecProductExchangeMargin = value;
                    Notify("SpecProductExchangeMargin");
                }
            }
        }

        /// <summary>
        /// Setting this to Visible shows whatever is bound to it.
        /// </summary>
        public Visibility MultipleCurrencyVisibility
        {
            get
            {
                return _MultipleCurrencyVisibility;
            }
            set
            {
                if (value != _MultipleCurrencyVisibility)
                {
                    _MultipleCurrencyVisibility = value;
                    Notify("MultipleCurrencyVisibility");
                }
            }
        }

        /// <summary>
        /// BitmapImage values are compared by reference, so assigning another instance of the same
        /// picture still raises a notification.
        /// </summary>
        public BitmapImage ExpandImage 
        { 
            get 
            { 
                return _ExpandImage; 
            } 
            set 
            { 
                if (value != _ExpandImage)
                {
                    _ExpandImage = value;
                    Notify("ExpandImage");
                }
            }
        }

        /// <summary>
        /// The collection starts empty and non-null, so bindings can attach before any detail rows
        /// exist.
        /// </summary>
        public ObservableCollection<MarginData> DetailData
        {
            get
            {
                return _DetailData;
            }
            set
            {
                // Replacing the collection raises a change notification. Adding or removing rows
                // inside the collection notifies through the ObservableCollection itself.
                if (_DetailData != value)
                {
                    _DetailData = value;
                    Notify("DetailData");
                }
            }
        }

        /// <summary>
        /// _ChkStatus starts false, so the row begins unchecked until a binding or caller sets it.
        /// </summary>
        private bool _ChkStatus;
        /// <summary>
        /// ChkStatus is a plain check state. It is not read by any calculation in this class.
        /// </summary>
        public bool ChkStatus
        {
            get
            {
                return (_ChkStatus);
            }
            set
            {
                if (value != _ChkStatus)
                {
                    _ChkStatus = value;
                    Notify("ChkStatus");
                }
            }
        }
    }
}
