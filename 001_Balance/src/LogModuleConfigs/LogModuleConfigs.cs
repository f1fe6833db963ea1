/*
 * Declares the log module configs for push notification and in-app purchase logging.
 */
namespace LogModuleConfigs
{
	public class PushNotifications : LogModuleConfig<PushNotifications> {}
	public class InAppPurchase : LogModuleConfig<InAppPurchase> {}
}
