namespace ParryRework
{
    /// <summary>
    /// While the player blocks, the current blocker's block armor, times its kind's multiplier,
    /// is added to the player's armor when its kind's ArmorWhileBlocking is on: the [Shields]
    /// pair for a shield, the [Weapons] pair for any other blocker.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Player), "GetBodyArmor")]
    internal static class PlayerGetBodyArmorPatch
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            ItemDrop.ItemData blocker = __instance.IsBlocking() ? __instance.GetCurrentBlocker() : null;
            if (blocker == null)
                return;
            bool shield = Shields.IsShield(blocker);
            if (!(shield ? ParryReworkPlugin.ShieldArmorWhileBlocking : ParryReworkPlugin.WeaponArmorWhileBlocking).Value)
                return;
            __result += blocker.GetBaseBlockPower()
                * (shield ? ParryReworkPlugin.ShieldArmorMultiplier : ParryReworkPlugin.WeaponArmorMultiplier).Value;
        }
    }
}
