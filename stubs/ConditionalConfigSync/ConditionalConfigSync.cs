// Stand-in for the ConditionalConfigSync plug-in, which can't be had here. Loading its plug-in
// class is what installs it. ConfigSync keeps the lock entry and each registered entry with its
// mode; nothing is sent over a network.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;

namespace ConditionalConfigSync
{
    public enum ConfigSyncMode
    {
        ServerControlled,
        ClientControlled,
    }

    [BepInPlugin("_shudnal.ConditionalConfigSync", "ConditionalConfigSync", "1.0.0")]
    public class ConditionalConfigSyncPlugin : BaseUnityPlugin
    {
    }

    public class ConfigSync
    {
        // Every ConfigSync made, one a plug-in.
        public static readonly List<ConfigSync> configSyncs = new List<ConfigSync>();

        public readonly string Name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;
        public bool ModRequired;

        // The entry that locks the others to server admins.
        public ConfigEntryBase LockingConfigEntry { get; private set; }
        // Each registered entry and its mode.
        public Dictionary<ConfigEntryBase, ConfigSyncMode> ConfigEntries { get; } =
            new Dictionary<ConfigEntryBase, ConfigSyncMode>();

        public ConfigSync(string name)
        {
            Name = name;
            configSyncs.Add(this);
        }

        public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) => LockingConfigEntry = lockingConfig;

        public void AddConfigEntry<T>(ConfigEntry<T> configEntry, ConfigSyncMode mode) =>
            ConfigEntries[configEntry] = mode;
    }
}
