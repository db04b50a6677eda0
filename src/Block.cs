using System;

namespace ParryRework
{
    /// <summary>
    /// A player's block, by the settings at the time of the hit: who parries, what the block
    /// stops and costs, whether a parry staggers the attacker, and a tower shield's overflow.
    /// </summary>
    internal static class Block
    {
        // The block timer is below this while no block is timed.
        private const float TimerStart = 0f;
        // What is left of a hit that is stopped in full.
        private const float NoDamage = 0f;
        // The share of the block stamina drain that a weapon or the fists pay.
        private const float PlainCost = 1f;

        // Blocks the hit with the player's current blocker; false when there is none.
        internal static bool Resolve(Player player, HitData hit, Character attacker)
        {
            ItemDrop.ItemData blocker = player.GetCurrentBlocker();
            if (blocker == null)
                return false;

            ItemDrop.ItemData.SharedData shared = blocker.m_shared;
            bool fists = player.m_unarmedWeapon != null && blocker == player.m_unarmedWeapon.m_itemData;
            bool parry = player.m_blockTimer >= TimerStart
                && player.m_blockTimer < ParryReworkPlugin.ParryWindow.Value
                && (shared.m_timedBlockBonus > Shields.NoParryBonus || ParryReworkPlugin.AnyBlockerCanParry.Value)
                && (!fists || ParryReworkPlugin.FistsCanParry.Value);

            // A parry multiplies the block power by the blocker's parry bonus.
            float power = blocker.GetBlockPower(player.GetSkillFactor(Skills.SkillType.Blocking));
            hit.BlockDamage(parry ? power * shared.m_timedBlockBonus : power);
            if (parry && ParryReworkPlugin.ParryNegatesDamage.Value)
                hit.m_damage.Modify(NoDamage);
            player.UseStamina(player.m_blockStaminaDrain * StaminaMultiplier(blocker));

            if (parry)
            {
                player.AddAdrenaline(shared.m_perfectBlockAdrenaline);
                if (attacker != null)
                    Stagger(player, hit, attacker);
            }
            if (ParryReworkPlugin.OverflowToStamina.Value && Shields.IsTower(blocker))
                Overflow(player, hit);
            return true;
        }

        // A shield pays its kind's share of the block stamina drain, tested in Shields' order.
        private static float StaminaMultiplier(ItemDrop.ItemData blocker)
        {
            if (!Shields.IsShield(blocker))
                return PlainCost;
            if (Shields.IsTower(blocker))
                return ParryReworkPlugin.TowerBlockCost.Value;
            return Shields.IsBuckler(blocker)
                ? ParryReworkPlugin.BucklerBlockCost.Value : ParryReworkPlugin.RoundBlockCost.Value;
        }

        // A parry staggers the attacker only when the player's Block skill meets its tier.
        private static void Stagger(Player player, HitData hit, Character attacker)
        {
            float skill = player.GetSkillLevel(Skills.SkillType.Blocking);
            int needed = CreatureTier.RequiredLevel(attacker);
            bool staggered = skill >= needed;
            if (staggered)
                attacker.Stagger(-hit.m_dir);
            if (ParryReworkPlugin.LogStagger.Value)
                ParryReworkPlugin.Log.LogInfo($"Parry: Block skill {skill}, "
                    + $"{Utils.GetPrefabName(attacker.gameObject)} needs {needed}, "
                    + (staggered ? "staggered" : "not staggered"));
        }

        // What gets past a tower shield is paid from stamina while it lasts; only the rest is
        // left for health.
        private static void Overflow(Player player, HitData hit)
        {
            float left = hit.GetTotalDamage();
            if (left <= NoDamage)
                return;
            float perDamage = ParryReworkPlugin.StaminaPerDamage.Value;
            float paid = Math.Min(left, player.GetStamina() / perDamage);
            player.UseStamina(paid * perDamage);
            hit.m_damage.Modify((left - paid) / left);
        }
    }

    /// <summary>
    /// Players block by the settings; other humanoids keep the game's own block.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Humanoid), "BlockAttack")]
    internal static class HumanoidBlockAttackPatch
    {
        private static bool Prefix(Humanoid __instance, HitData hit, Character attacker, ref bool __result)
        {
            if (!(__instance is Player player))
                return true;
            __result = Block.Resolve(player, hit, attacker);
            return false;
        }
    }
}
