/*
 * Shared constants: the group names that tag framework messages, which handlers match as plain
 * strings, and the three integer codes an alert status can take, 0 to 2.
 */
namespace PopupOrder
{
    public sealed class Defines
	{
		//grp
		public const string GROUP_PLACE_ORDER                       = "PlaceOrder";

		//alert
		public const string GROUP_ALERT_SETTING                     = "AlertSetting";
		public const string GROUP_ALERT_LOG                         = "AlertLog";
		public const string GROUP_UPDATE_ALERT_STATUS               = "UpdateAlertStatus";
		public const string GROUP_REQUEST_ALERT_STATUS              = "RequestAlertStatus";
		//alert status
		public const int    ALERT_STATUS_DISABLED                   = 0; 
		public const int    ALERT_STATUS_ACTIVATED                  = 1; 
		public const int    ALERT_STATUS_ALERTED                    = 2; 
	}
}
