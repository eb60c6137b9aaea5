/*
 * Fills the stamina shop with a small, medium and large pack item, once. For the first five frames
 * the horizontal layout group controls child widths, and after that the widths are left fixed.
 */
using Selrolor.TdF;
using Selrolor.TdF.Shop;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
    public class StaminaShop : MonoBehaviour
    {
        [SerializeField] private GameObject itemPrefab = null;
        [SerializeField] private Transform contentParent = null;
        [SerializeField] private HorizontalLayoutGroup layoutGroup = null;

        private bool setupDone = false;

        /// <summary>
        /// Frames left before child width control is turned off in LateUpdate.
        /// </summary>
        private int layoutFix = 5;

        private void Start()
        {
            Setup();
        }

        private void LateUpdate()
        {
            if(layoutFix > 0)
            {
                layoutFix--;

                if(layoutFix <= 0)
                {
                    // Turned off after five frames, once the layout has sized the items.
                    layoutGroup.childControlWidth = false;
                }
            }
        }

        private void OnDisable()
        {
            // Keeps the shop inactive after a parent is re-enabled, until something activates it
            // again.
            this.gameObject.SetActive( false );
        }

        private void Setup()
        {
            // Prevents the items from being created again if Setup is called more than once.
            if(!setupDone)
            {
                Instantiate( itemPrefab, contentParent ).GetComponent<StaminaShopItem>().Setup(StaminaPack.PACK_SMALL);
                Instantiate( itemPrefab, contentParent ).GetComponent<StaminaShopItem>().Setup(StaminaPack.PACK_MEDIUM);
                Instantiate( itemPrefab, contentParent ).GetComponent<StaminaShopItem>().Setup(StaminaPack.PACK_LARGE);
                setupDone = true;
            }

            contentParent.position = new Vector3(10000f, contentParent.position.y, contentParent.position.z); // move shop items to not disable them (to keep infinite loop animation running)
        }
    }
}
