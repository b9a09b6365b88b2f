using System;
using System.Collections.Generic;
using System.ComponentModel;
using I4Framework;

namespace PopupOrder
{
    /// <summary>
    /// The price alert of one symbol: it fires when the quote's Field meets Condition against Value.
    /// Window2 keeps one per symbol, registers it with the quote API (IAlgoCompute) under AlertID and
    /// saves them all to QuoteMonitor.AlertSetting.xml (XmlSerializer of AlertData[], root "Data").
    /// </summary>
    public class AlertData : INotifyPropertyChanged
    {
        public enum AlertStatus
        {
            Deactivated = Defines.ALERT_STATUS_DISABLED,
            Activated = Defines.ALERT_STATUS_ACTIVATED,
            Alerted = Defines.ALERT_STATUS_ALERTED,
        }

        /// <summary>
        /// The quote fields an alert can watch (Value is the quote data's member name), labelled as
        /// Window2's quote lines that show them.
        /// </summary>
        public static List<ComboBoxItem> FieldList = new List<ComboBoxItem>
        {
            new ComboBoxItem("TradingPrice", "Popup.w2.quote01"),
            new ComboBoxItem("Bid", "Popup.w2.quote02"),
            new ComboBoxItem("Ask", "Popup.w2.quote03"),
            new ComboBoxItem("TradeQuantity", "Popup.w2.quote04"),
            new ComboBoxItem("TradeVolume", "Popup.w2.quote05"),
            new ComboBoxItem("HighPrice", "Popup.w2.quote07"),
            new ComboBoxItem("LowPrice", "Popup.w2.quote08"),
        };

        public static List<ComboBoxItem> ConditionList = new List<ComboBoxItem>
        {
            new ComboBoxItem(">=", null),
            new ComboBoxItem("<=", null),
        };

        private string _Field, _Condition, _Value;

        public event PropertyChangedEventHandler PropertyChanged;

        public AlertData()
        {
            ResetCondition();
        }

        public AlertData(int secType, string exchange, string symbol, string displayId, string securityName, string value) : this()
        {
            Security_Type = secType;
            Exchange = exchange;
            Symbol = symbol;
            SymbolName = (displayId + " " + securityName).Trim();
            Value = value;
        }

        /// <summary>The key the quote API gave the registered alert; "" when none is registered.</summary>
        public string AlertID { get; set; } = "";

        public int Status { get; set; }

        public int Security_Type { get; set; }

        public string Exchange { get; set; } = "";

        public string Symbol { get; set; } = "";

        public string SymbolName { get; set; } = "";

        public string Field { get { return _Field; } set { _Field = value; Changed("Field"); } }

        public string Condition { get { return _Condition; } set { _Condition = value; Changed("Condition"); } }

        public string Value { get { return _Value; } set { _Value = value; Changed("Value"); } }

        /// <summary>Takes the symbol and the setting, not the registration (AlertID, Status).</summary>
        public void Copy(AlertData other)
        {
            Security_Type = other.Security_Type;
            Exchange = other.Exchange;
            Symbol = other.Symbol;
            SymbolName = other.SymbolName;
            Field = other.Field;
            Condition = other.Condition;
            Value = other.Value;
        }

        public void CopyAll(AlertData other)
        {
            Copy(other);
            AlertID = other.AlertID;
            Status = other.Status;
        }

        /// <summary>Back to the first field and condition with no value: an alert that is not registered.</summary>
        public void ResetCondition()
        {
            Field = FieldList[0].Value;
            Condition = ConditionList[0].Value;
            Value = "";
        }

        /// <summary>
        /// The rule handed to IAlgoCompute.AddAlgoCompute: "symbol,field,condition,value", a price in the
        /// quote's units (x Window2.factor, rounded) and a quantity as it stands, e.g. TradingPrice
        /// &gt;= 12.345 gives "TC.S.SSE.600000,TradingPrice,&gt;=,123450000000".
        /// </summary>
        public string ToAlertString()
        {
            string value = Field == "TradeQuantity" || Field == "TradeVolume" ? Value : ((long)Math.Round(Convert.ToDouble(Value) * Window2.factor)).ToString();
            return string.Join(",", Symbol, Field, Condition, value);
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A line of the alert log: when an alert fired, for which symbol, its condition text and the value that fired it.
    /// </summary>
    public class AlertLogData
    {
        public AlertLogData(string time, string symbolName, string condition, string status)
        {
            Time = time;
            SymbolName = symbolName;
            Condition = condition;
            Status = status;
        }

        public string Time { get; private set; }

        public string SymbolName { get; private set; }

        public string Condition { get; private set; }

        public string Status { get; private set; }
    }

    /// <summary>
    /// A choice of Window2's Field and Condition columns: the stored Value, its Display label (a resource,
    /// else the value itself) and the label used in the log.
    /// </summary>
    public class ComboBoxItem
    {
        public ComboBoxItem(string value, string resourceKey)
        {
            Value = value;
            Display = LogDisplay = resourceKey == null ? value : Func.GetResource(resourceKey, value).ToString();
        }

        public string Value { get; private set; }

        public string Display { get; private set; }

        public string LogDisplay { get; private set; }
    }
}
