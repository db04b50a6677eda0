/*
 * Checks that block power counts as body armor only while blocking. It is scaled by the blocker's
 * own section's ArmorMultiplier and turned off only by that same section's ArmorWhileBlocking. The
 * test runs once for a shield and once for a weapon.
 */
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ParryRework.Tests
{
    public class ArmorTests : PluginTest
    {
        private const float Power = 20f;
        /// <summary>
        /// A negative block timer means the player is not holding block, where armor must be zero.
        /// </summary>
        private const float NotBlocking = -1f;

        private static float Armor(ItemDrop.ItemData blocker, float blockTimer = InWindow) =>
            Blocking(blocker, blockTimer).GetBodyArmor();

        [Theory]
        [InlineData("Shields", "ShieldWood", ItemType.Shield)]
        [InlineData("Weapons", "SwordIron", ItemType.OneHandedWeapon)]
        public void BlockArmorWhileBlocking(string section, string name, ItemType type)
        {
            ItemDrop.ItemData blocker = Item(name, type, blockPower: Power);
            Assert.Equal(Power, Armor(blocker));
            Assert.Equal(0f, Armor(blocker, NotBlocking));
            Set(section, "ArmorMultiplier", 1.5f);
            Assert.Equal(30f, Armor(blocker));
            // The other section's switch must leave this blocker at 20 × 1.5 = 30.
            Set(section == "Shields" ? "Weapons" : "Shields", "ArmorWhileBlocking", false);
            Assert.Equal(30f, Armor(blocker));
            Set(section, "ArmorWhileBlocking", false);
            Assert.Equal(0f, Armor(blocker));
        }
    }
}
