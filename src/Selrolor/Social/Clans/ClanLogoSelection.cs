/*
 * Grid of clan logo buttons. When enabled, it makes sure the logos are loaded, then replaces the
 * grid's buttons with one button per logo. Clicking a button passes that logo to the notifier and
 * closes the LogoSelection view through ClanSystem. The optional loading image is shown on enable
 * and hidden only after a successful build.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.Social.Clans
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public class ClanLogoSelection : MonoBehaviour
    {
        [Inject] private IClanLogoNotifier ClanLogoNotifier { get; set; }

        [Inject] private IClanLogoGetter ClanLogoGetter { get; set; }

        [SerializeField] private ClanLogoButton clanLogoButtonPrefab;
        [SerializeField] private Image loadingImage;

        /// <summary>
        /// Buttons built by the last successful load; they are destroyed and rebuilt each time the
        /// logos arrive, so enabling again doesn't duplicate them.
        /// </summary>
        private List<ClanLogoButton> logoButtonsList = new List<ClanLogoButton>();

        void OnEnable()
        {
            if (loadingImage != null)
            {
                loadingImage.gameObject.SetActive(true);
            }

            // Cached logos skip the network load; otherwise LoadLogos calls back with a success
            // flag.
            if (ClanLogoGetter.AreLogosReady())
            {
                OnLogosReady(true);
            }
            else
            {
                ClanLogoGetter.LoadLogos(OnLogosReady);
            }
        }

        private void OnLogosReady(bool _isSuccessful)
        {
            // On failure the loading image stays visible, since only a successful build hides it.
            if (!_isSuccessful)
            {
                Debug.LogError("The logos couldn't be loaded from the server!!");
                return;
            }

            ClanLogoGetter.GetLogos((ClanLogoInfo[] _logos) =>
            {
                if (_logos == null)
                {
                    Debug.LogError("The sprite logos couldn't be loaded!");
                    return;
                }

                if (logoButtonsList != null)
                {
                    for (int i = 0; i < logoButtonsList.Count; i++)
                    {
                        // DestroyImmediate removes old buttons at once rather than at the end of
                        // the frame, so the grid never lays out old and new buttons together.
                        DestroyImmediate(logoButtonsList[i].gameObject);
                    }
                    logoButtonsList.Clear();
                }
                else
                {
                    logoButtonsList = new List<ClanLogoButton>();
                }

                foreach (ClanLogoInfo logoInfo in _logos)
                {
                    ClanLogoButton newLogoElement = Instantiate(clanLogoButtonPrefab);
                    // worldPositionStays false keeps the prefab's local layout, so the
                    // GridLayoutGroup places it.
                    newLogoElement.transform.SetParent(transform, false);
                    newLogoElement.Init(logoInfo, OnLogoSelected);

                    logoButtonsList.Add(newLogoElement);
                }

                if (loadingImage != null)
                {
                    loadingImage.gameObject.SetActive(false);
                }
            });
        }

        /// <summary>
        /// Callback given to each button's Init.
        /// </summary>
        private void OnLogoSelected(ClanLogoInfo _logoInfo)
        {
            ClanLogoNotifier.NotifyClanLogoChange(_logoInfo);
            ClanSystem.CloseView(ClanView.LogoSelection);
        }
    }
}
