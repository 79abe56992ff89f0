// Stand-in for the scanning host program's configuration, which is not rebuilt here.
namespace DentalConfig
{
	public class ApplicationSettingsProvider
	{
		public bool ScanManagerAllowArticulatorScanning { get; set; } = true;
	}

	public class TranslationProvider
	{
		public string StringFormat(string key, params object[] args)
		{
			// The host's translation tables are not rebuilt: the key is followed by the arguments.
			return key + " " + string.Join(" ", args);
		}
	}

	public static class ConfigBase
	{
		public static ApplicationSettingsProvider ApplicationSettings { get; } = new ApplicationSettingsProvider();

		public static TranslationProvider Translation { get; } = new TranslationProvider();
	}
}
