/*
 * Picks the background and icon sprites for one wheel reward from the reward's type flags, and
 * tints both images together.
 */
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using TdF.ResourcesManagement.Loading;

namespace Selrolor.FenvaLin
{
    public class WoFRewardEntryIcon : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Image IconBg;
        [SerializeField]
        private UnityEngine.UI.Image Icon;

        public void SetRewardIcon(TdF.WoFRewardTdF reward, bool freeConfig)
        {
            // Bike parts are the only case with a visible background. Other rewards still load the
            // glow sprite into the hidden background image.
            if (reward.IsBikeParts) 
            {
                IconBg.enabled = true;
                SpriteLoader.LoadSprite(IconBg, "iap-packs-gfx", "bike_part_background");
                SpriteLoader.LoadSprite(Icon, "bike-parts-gfx", "genericBikePart");
            }
            else
            {
                IconBg.enabled = false;
                SpriteLoader.LoadSprite(IconBg, "iap-packs-gfx", "pack_default_glow");

                // The flags are checked in order, so the first true one wins: a reward that is
                // both hard currency and a pack uses the hard currency bundle and "money_icon".
                // Rewards with no matching flag fall back to "small-icons-gfx"; a spin token, for
                // example, shows "star_filled" from it. The soft currency icon depends on
                // freeConfig.
                string packName = reward.IsHardCurrency ? "menu-scene-generic-assets" :
                                  reward.IsPack         ? "iap-packs-gfx" :
                                  reward.IsStamina      ? "career-level3-assets" :
                                  "small-icons-gfx";

                string iconName = reward.IsHardCurrency ? "money_icon" :
                                  reward.IsSpinToken    ? "star_filled" :
                                  reward.IsStamina      ? "bolts" :
                                  freeConfig            ? "daily_reward_soft_2" : "daily_reward_soft_3";

                if (reward.IsPack)
                {
                    // A pack takes its image name from the shop pack whose NameLocId equals the
                    // reward name. If none matches, the reward name itself is used as the sprite
                    // name.
                    var pack = ItemDatabase.Instance.GetShopPacksList().Find(s => s.NameLocId.Equals(reward.Name));
                    iconName = pack != null ? pack.PackImageName : reward.Name;
                }

                SpriteLoader.LoadSprite(Icon, packName, iconName);
            }
        }

        public void SetColor(Color color)
        {
            IconBg.color = color;
            Icon.color = color;
        }
    }
}
