/*
 * Card for one selected clan event cyclist, or an empty slot when Setup gets null. Setup fills in
 * the value, portrait, speciality icons and rarity look, and Tapped reports the cyclist id to the
 * callback given to Setup.
 */
using System;
using System.Collections.Generic;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class ClanEventSelectedCyclistView : MonoBehaviour
    {
        [SerializeField] private List<Material> rarityMaterials;

        [SerializeField] private GameObject mainContainer;
        [SerializeField] private GameObject emptyContainer;
        
        [SerializeField] private TextMeshProUGUI overallValueLabel;
        [SerializeField] private TextMeshProUGUI overallValueLabelShadow;
        [SerializeField] private Image specialityImage;
        [SerializeField] private Image specialityImageShadow;
        [SerializeField] private Image portraitImage;
        [SerializeField] private Image rarityBG;
        [SerializeField] private Image masterRarityOutline;
        
        [SerializeField] private Image glowOutline;

        private CyclistData cyclist;
        private Action<int> tappedCallback;

        public void Setup(CyclistData _cyclist, Action<int> _tappedCallback = null)
        {
            cyclist = _cyclist;
            tappedCallback = _tappedCallback;

            mainContainer.SetActive(cyclist != null);
            emptyContainer.SetActive(cyclist == null);

            // Hidden first so that a card reused for null or for a non-master cyclist does not
            // keep the outline.
            masterRarityOutline.gameObject.SetActive(false);
            
            if (cyclist != null)
            {
                overallValueLabel.text = overallValueLabelShadow.text = cyclist.GetOverallValueAsInt().ToString();

                SpriteLoader.LoadSprite(portraitImage, "portraits-gfx", cyclist.StaticData.Portrait, false, false);
                Helpers.SetSpecialityImage(cyclist.StaticData.Type, specialityImage);
                Helpers.SetSpecialityImage(cyclist.StaticData.Type, specialityImageShadow);

                masterRarityOutline.gameObject.SetActive(cyclist.StaticData.LeagueLevel == LeagueCategory.MASTER);

                // League level minus one picks the material, so a level of 1 uses material 0; an
                // out-of-range index leaves the current material in place.
                int rarityIndex = (int)cyclist.StaticData.LeagueLevel - 1;
                if (rarityMaterials != null && rarityIndex >= 0 && rarityIndex < rarityMaterials.Count)
                    rarityBG.material = rarityMaterials[rarityIndex];
            }

            GlowCard(false);
        }

        public void Tapped()
        {
            if (tappedCallback != null && cyclist != null)
            {
                tappedCallback.Invoke(cyclist.StaticData.CyclistId);
            }
        }

        public void GlowCard(bool glow = true)
        {
            // Turning the outline off before setting it lets a glow request disable and then
            // re-enable the object, so its components get enabled again.
            glowOutline.gameObject.SetActive(false);
            glowOutline.gameObject.SetActive(glow);
        }
    }
}
