/*
 * Declares Application as the log module config for the application framework: loaders of balance,
 * asset bundles and content updates, scenes and quality settings.
 */
namespace LogModuleConfigs
{
	public class Application : LogModuleConfig<Application> {}
}
