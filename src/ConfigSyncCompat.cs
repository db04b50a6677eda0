/*
 * Wraps the ConditionalConfigSync calls: Initialize creates one ConfigSync for the plugin, and
 * after that the two add methods register config entries with it.
 */
using BepInEx.Configuration;
using ConditionalConfigSync;

namespace ParryRework
{
    // Everything that touches ConditionalConfigSync lives here, so it loads
    // only when that soft dependency is installed.
    internal static class ConfigSyncCompat
    {
        /// <summary>
        /// Held as object and cast back to ConfigSync in each method; if Initialize has not run,
        /// the cast gives null and the call throws.
        /// </summary>
        private static object configSync;

        /// <summary>
        /// NoInlining keeps each ConditionalConfigSync reference inside its own method, so callers
        /// are not compiled against those types.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize(string guid, string name, string version)
        {
            configSync = new ConfigSync(guid)
            {
                DisplayName = name,
                CurrentVersion = version,
                MinimumRequiredVersion = version,
                ModRequired = true,
            };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddLockingConfigEntry(ConfigEntry<bool> entry) =>
            ((ConfigSync)configSync).AddLockingConfigEntry(entry);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddConfigEntry<T>(ConfigEntry<T> entry, bool serverControlled) =>
            ((ConfigSync)configSync).AddConfigEntry(entry, serverControlled
                ? ConfigSyncMode.ServerControlled : ConfigSyncMode.ClientControlled);
    }
}
