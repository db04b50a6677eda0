/*
 * Drives a blocking player through the game's own Character.Damage with a blunt blow, then checks
 * the parry rules by the health, stamina and adrenaline left afterwards and by whether the
 * attacker staggers. Each test first reads the default outcome, then flips one setting with Set
 * and checks that the outcome follows. A block timer of 0.2 gives a late, ordinary block, while
 * the helper's default timer gives a parry. A second class checks how the block skill needed to
 * stagger a creature is chosen from the settings.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ParryRework.Tests
{
    public class BlockTests : PluginTest
    {
        /// <summary>
        /// Starting health and stamina of the player, so results read as what is left of 100.
        /// </summary>
        private const float Full = 100f;
        /// <summary>
        /// A block timer past the default parry window, so the hit is an ordinary block.
        /// </summary>
        private const float Late = 0.2f;
        private const float Blow = 50f;
        private const float Power = 20f;
        private const float TowerPower = 40f;
        /// <summary>
        /// Timed block bonus of the round shield; it only shows when parries do not fully negate
        /// damage.
        /// </summary>
        private const float Bonus = 2f;
        private const float Adrenaline = 7f;

        // Block armor off, so each hit shows the block alone.
        public BlockTests()
        {
            Set("Shields", "ArmorWhileBlocking", false);
            Set("Weapons", "ArmorWhileBlocking", false);
        }

        private static ItemDrop.ItemData Round() =>
            Item("ShieldWood", ItemType.Shield, Bonus, Adrenaline, Power);

        /// <summary>
        /// The tower gets no timed block bonus but twice the round shield's block power, which the
        /// overflow test relies on.
        /// </summary>
        private static ItemDrop.ItemData Tower() =>
            Item("ShieldWoodTower", ItemType.Shield, adrenaline: Adrenaline, blockPower: TowerPower);

        // A blunt blow from the attacker, through the game's Character.Damage.
        private static Player Strike(Player player, float damage = Blow, Character attacker = null)
        {
            // Each call builds a fresh hit, so the same player can be struck repeatedly, as in
            // FistsCanParry.
            var hit = new HitData { m_damage = { m_blunt = damage } };
            hit.SetAttacker(attacker ?? Creature("Draugr"));
            player.Damage(hit);
            return player;
        }

        [Fact]
        public void ParryWindow()
        {
            Assert.Equal(Full, Strike(Blocking(Round())).GetHealth());
            // A late block absorbs only the block power: 100 - 50 + 20 = 70.
            Assert.Equal(Full - Blow + Power, Strike(Blocking(Round(), Late)).GetHealth());
            Set("Parry", "ParryWindow", 0.3f);
            // Widening the window to 0.3 makes the 0.2 block a parry again.
            Assert.Equal(Full, Strike(Blocking(Round(), Late)).GetHealth());
        }

        [Fact]
        public void ParryNegatesDamage()
        {
            Assert.Equal(Full, Strike(Blocking(Round())).GetHealth());
            Set("Parry", "ParryNegatesDamage", false);
            // Without negation the parry still blocks with power times bonus: 100 - 50 + 20 × 2 =
            // 90.
            Assert.Equal(Full - Blow + Power * Bonus, Strike(Blocking(Round())).GetHealth());
        }

        [Fact]
        public void AnyBlockerCanParry()
        {
            Assert.Equal(Adrenaline, Strike(Blocking(Tower())).GetAdrenaline());
            Set("Parry", "AnyBlockerCanParry", false);
            // With the option off, a tower shield's timed block yields no adrenaline, while the
            // round shield still parries.
            Assert.Equal(0f, Strike(Blocking(Tower())).GetAdrenaline());
            Assert.Equal(Adrenaline, Strike(Blocking(Round())).GetAdrenaline());
        }

        [Fact]
        public void FistsCanParry()
        {
            // Blocking with no item; the unarmed weapon is attached by hand so its adrenaline
            // amount is known.
            Player player = Blocking(null);
            player.m_unarmedWeapon = new GameObject("PlayerUnarmed").AddComponent<ItemDrop>();
            player.m_unarmedWeapon.m_itemData.m_shared.m_perfectBlockAdrenaline = Adrenaline;
            // The same player is struck before and after the setting changes, and only the second
            // strike may give adrenaline.
            Assert.Equal(0f, Strike(player).GetAdrenaline());
            Set("Parry", "FistsCanParry", true);
            Assert.Equal(Adrenaline, Strike(player).GetAdrenaline());
        }

        [Fact]
        public void ParryGivesTheBlockersAdrenaline()
        {
            Assert.Equal(Adrenaline, Strike(Blocking(Round())).GetAdrenaline());
            Assert.Equal(0f, Strike(Blocking(Round(), Late)).GetAdrenaline());
        }

        [Fact]
        public void BlockStaminaByShieldKind()
        {
            // Stamina spent on a late block of a 1-damage blow, compared to three decimal places.
            float Cost(ItemDrop.ItemData blocker) => Full - Strike(Blocking(blocker, Late), 1f).GetStamina();
            Assert.Equal(13f, Cost(Item("ShieldBronzeBuckler", ItemType.Shield, blockPower: Power)), 3);
            Assert.Equal(10f, Cost(Round()), 3);
            Assert.Equal(6f, Cost(Tower()), 3);
            Assert.Equal(10f, Cost(Item("SwordIron", ItemType.OneHandedWeapon, blockPower: Power)), 3);
            // The buckler costs 13, the round shield 10, the tower 6 and a blocking weapon 10;
            // halving the round multiplier halves its cost to 5.
            Set("Shields", "RoundShieldBlockStaminaMultiplier", 0.5f);
            Assert.Equal(5f, Cost(Round()), 3);
        }

        [Fact]
        public void TowerOverflowToStamina()
        {
            // A late tower block of 100 leaves 60 past its 40 block power, and with overflow on
            // that comes out of stamina instead of health: 100 - 6 for the block - 60 = 34.
            Player player = Strike(Blocking(Tower(), Late), Full);
            Assert.Equal(Full, player.GetHealth(), 3);
            Assert.Equal(34f, player.GetStamina(), 3);
            Set("Shields", "TowerShieldStaminaPerDamage", 2f);
            // At 2 stamina per damage point, the 94 stamina left after the block covers only 47 of
            // the 60. The other 13 reach health (87) and stamina ends at 0.
            player = Strike(Blocking(Tower(), Late), Full);
            Assert.Equal(87f, player.GetHealth(), 3);
            Assert.Equal(0f, player.GetStamina(), 3);
            Set("Shields", "TowerShieldOverflowToStamina", false);
            // With overflow off, the 60 past block power hits health: 100 - 60 = 40.
            Assert.Equal(TowerPower, Strike(Blocking(Tower(), Late), Full).GetHealth(), 3);
        }

        [Fact]
        public void StaggerNeedsTheAttackersBlockSkill()
        {
            // Three separate attackers, so each stagger result belongs to one strike. At block
            // skill 35 the Draugr's requirement is met and the Wolf's 40 is not, and a late block
            // does not stagger.
            Character draugr = Creature("Draugr"), wolf = Creature("Wolf"), late = Creature("Draugr");
            Strike(Blocking(Round(), skill: 35f), attacker: draugr);
            Strike(Blocking(Round(), skill: 35f), attacker: wolf);
            Strike(Blocking(Round(), Late, 35f), attacker: late);
            Assert.Equal((true, false, false), (draugr.IsStaggering(), wolf.IsStaggering(), late.IsStaggering()));
        }

        [Fact]
        public void ChangedTiersTakeEffectAtTheNextParry()
        {
            Character first = Creature("Draugr"), second = Creature("Draugr"), third = Creature("Draugr");
            Strike(Blocking(Round(), skill: 35f), attacker: first);
            // Draugr now counts as Swamp and needs 40, so the second parry at 35 fails.
            Set("Parry", "StaggerBlockSkill", "Swamp=40,Meadows=10");
            Strike(Blocking(Round(), skill: 35f), attacker: second);
            // Mapping Draugr to Meadows drops its need to 10, and the first attacker's earlier
            // stagger still holds at the end.
            Set("Parry", "CreatureBiomes", "Draugr=Meadows");
            Strike(Blocking(Round(), skill: 35f), attacker: third);
            Assert.Equal((true, false, true), (first.IsStaggering(), second.IsStaggering(), third.IsStaggering()));
        }

        [Fact]
        public void LogStaggerWritesOneLineAParry()
        {
            // Console output is captured to read the log line, and restored in finally so a failed
            // assert cannot leave later tests writing into this buffer.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Strike(Blocking(Round(), skill: 35f), attacker: Creature("Wolf"));
                // With LogStagger off, a parry writes nothing.
                Assert.Equal("", log.ToString());
                Set("Debug", "LogStagger", true);
                Strike(Blocking(Round(), skill: 35f), attacker: Creature("Wolf"));
                // The late block is no parry, so the expected text holds only the one line from
                // the in-window strike.
                Strike(Blocking(Round(), Late, 35f), attacker: Creature("Wolf"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("[Info   :Parry Rework] Parry: Block skill 35, Wolf needs 40, not staggered"
                + Environment.NewLine, log.ToString());
        }
    }

    public class CreatureTierTests : PluginTest
    {
        // Standing in the Mountain ring of the stand-in world.
        private static readonly Vector3 Mountain = new Vector3(3500f, 0f, 0f);

        /// <summary>
        /// The block skill needed to stagger the given creature while it stands at the Mountain
        /// point.
        /// </summary>
        private static int Needed(string prefab) => CreatureTier.RequiredLevel(Creature(prefab, Mountain));

        [Fact]
        public void OverrideBeatsSpawnListBeatsStandingBiome()
        {
            Assert.Equal((30, 40), (Needed("Draugr"), Needed("Boar")));
            // The override name matches regardless of case, giving Draugr the Plains 50. The lone
            // Boar without '=' is skipped, so Boar stays at 40.
            Set("Parry", "CreatureBiomes", "draugr=Plains,Boar");
            Assert.Equal((50, 40), (Needed("Draugr"), Needed("Boar")));
        }

        [Fact]
        public void MalformedPairsAreSkippedAndTheLastRepeatWins()
        {
            // Mountain and Plains=x are skipped and the second Swamp replaces the first, so Draugr
            // needs 35 while Wolf and Fenring need 0 under this list.
            Set("Parry", "StaggerBlockSkill", "Swamp=30,Mountain,Plains=x,Swamp=35");
            Assert.Equal((35, 0, 0), (Needed("Draugr"), Needed("Wolf"), Needed("Fenring")));
        }

        [Fact]
        public void SeveralSpawnBiomesCountAsTheLowest()
        {
            Set("Parry", "StaggerBlockSkill", "Meadows=10,Plains=50,Ocean=99");
            Assert.Equal((10, 50, 99), (Needed("Greyling"), Needed("Fenring"), Needed("Serpent")));
        }
    }
}
