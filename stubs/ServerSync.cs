// Stands in for ServerSync, which syncs config entries with a game server. No server is here: it takes the entries and sends nothing.
using BepInEx.Configuration;

namespace ServerSync
{
	public class ConfigSync
	{
		public string DisplayName, CurrentVersion, MinimumRequiredVersion;

		public ConfigSync(string name)
		{
		}

		public void AddLockingConfigEntry(ConfigEntry<bool> entry)
		{
		}

		public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> entry) => new();
	}

	public class SyncedConfigEntry<T>
	{
		public bool SynchronizedConfig = true;
	}
}
