/*
 * Slides a booster panel on and off screen and keeps its booster list refreshed. Show sets a
 * target anchored position and starts a two-second timer. Update eases the panel toward the target
 * each frame, then snaps it there and deactivates the object if the widget was closed. The list
 * refreshes on enable, or on the next Update if that did not happen. While the widget is visible
 * and not forced, an active clan view closes it.
 */
using Selrolor.Social.Clans;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF {
    public class BoosterSelectionWidget : MonoBehaviour {
        [SerializeField] private RectTransform parent;
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private BoostersController boostersController;
        [SerializeField] private RectTransform closeButton;

        private bool isVisible = false;
        private bool forced = false;

        private bool isOpened = false;
        private bool refreshed = false;
        private Vector2 targetPosParent;

        private float animationTimer;
        private bool animationFinished = true;

        public bool IsVisible {
            get { return isVisible; }
        }

        public bool IsOpened {
            get { return isOpened; }
        }

        // Use this for initialization
        void Start() {
            Show(false);
        }

        private void OnEnable() {
            refreshed = false;
            Refresh();
        }

        // Update is called once per frame
        void Update() {
            if (!refreshed) {
                Refresh();
            }

            if(animationFinished == false) {
                animationTimer -= Time.deltaTime;
                if(animationTimer <= 0f) {
                    parent.anchoredPosition = targetPosParent;
                    animationFinished = true;
                    gameObject.SetActive(isOpened);
                } else {
                    // Moves deltaTime*5 of the remaining distance each frame, about 8% at 60 fps,
                    // so the panel only lands exactly on the target when the timer ends.
                    parent.anchoredPosition = new Vector2(
                        parent.anchoredPosition.x + (targetPosParent.x - parent.anchoredPosition.x) * Time.deltaTime * 5f, 
                        parent.anchoredPosition.y + (targetPosParent.y - parent.anchoredPosition.y) * Time.deltaTime * 5f);
                }
            }

            //the clans view is active, closing
            if (isVisible && !forced && ClanSystem.CurrentView != ClanView.None) {
                CloseClicked();
            }
        }

        public void Build() {
            boostersController.Refresh();
        }

        public void Refresh() {
            boostersController.Refresh();
            refreshed = true;
        }

        public void OpenClicked() {
            if (isOpened) {
                Show(false);
            } else {
                Show();
            }
        }

        public void CloseClicked() {
            Show(false);
        }

        private void Show(bool show = true) {
            isOpened = show;
            // The object is activated even when hiding, so that Update can run the slide-out; it
            // is deactivated when the timer ends.
            gameObject.SetActive(true);
            if(show == true) {
                targetPosParent = new Vector2(0f, 0f);
            } else {
                // -4000 on x places the panel off to the left.
                targetPosParent = new Vector2(-4000f, 0f);
            }
            animationTimer = 2f;
            animationFinished = false;
        }

        public void HandleBackButton() {
            Show(false);
        }

        /// <summary>
        /// force stops Update from closing the widget while a clan view is active.
        /// </summary>
        public void DisableWidget(bool disable = true, bool force = false) {
            isVisible = !disable;
            forced = force;
            if (!isVisible) {
                Show(false);
            }
        }
    }
}
