/*
 * Displays one daily task in a list. Setup fills the title and description, colours and badges by
 * achieved state, sets the progress text and bar, staggers the appearance animation by row index,
 * and picks an icon by task type. Select only stores a flag, and Update eases the container's
 * anchors toward the selected or unselected layout every frame. Clicked hands the row back to the
 * callback given in Setup.
 */
using System;
using System.Collections.Generic;
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.TdF
{
    public class DailyTasksListRow : MonoBehaviour
    {
        [SerializeField]
        private RectTransform container;
        [SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;
        [SerializeField]
        private TextMeshProUGUI stateLabel;
        [SerializeField]
        private Image achievedBG;
        [SerializeField]
        private Color labelDefaultColor;
        [SerializeField]
        private Color labelAchievedColor;
        [SerializeField]
        private Color labelDescDefaultColor;
        [SerializeField]
        private Color labelDescAchievedColor;
        [SerializeField]
        private Image achievedIcon;
        [SerializeField]
        private GameObject progressBarParent;
        [SerializeField]
        private Image progressBarImage;
        [SerializeField]
        private GenericAnimationColorChange appearanceAnimation;
        [SerializeField]
        private Image icon;
        /// <summary>
        /// Indexed by the numeric value of DailyTaskType.
        /// </summary>
        [SerializeField]
        private List<Sprite> iconsList;

        [SerializeField]
        private float selectionAnimationSpeed = 5f;

        public DailyTaskData Data
        {
            get
            {
                return data;
            }
        }

        private DailyTaskData data = null;
        private Action<DailyTasksListRow> clickCallback = null;
        private bool isSelected;

        private void Update()
        {
            UpdateSelectionAnimation();
        }

        public void Setup(DailyTaskData _data, Action<DailyTasksListRow> _clickCallback, int _index)
        {
            data = _data;
            clickCallback = _clickCallback;

            var achieved = data.IsAchieved();

            titleLabel.text = data.GetTitle();
            descriptionLabel.text = data.GetDescription(data.Goal <= 1);
            titleLabel.color = achieved ? labelAchievedColor : labelDefaultColor;
            descriptionLabel.color = achieved ? labelDescAchievedColor : labelDescDefaultColor;

            achievedBG.gameObject.SetActive(achieved);
            progressBarParent.SetActive(!achieved);
            achievedIcon.gameObject.SetActive(achieved);

            // The count is capped at the goal for display, so 7 of 5 reads "5/5", while the bar
            // ratio below is not capped.
            stateLabel.text = Mathf.Min(data.CurrentAmount, data.Goal) + "/" + data.Goal;
            // The float cast avoids integer division, so 3 of 10 gives a bar reaching 0.3 of the
            // width.
            progressBarImage.rectTransform.anchorMax = new Vector2((float)data.CurrentAmount / data.Goal, 1f);
            progressBarImage.rectTransform.anchoredPosition = Vector2.zero;

            if (appearanceAnimation != null)
                appearanceAnimation.delay = _index * 0.1f;

            int index = (int)data.DailyTaskType;
            // An icon is set only when the task type maps to an existing sprite in the list.
            if (icon != null && iconsList != null && iconsList.Count > index && index >= 0)
                icon.sprite = iconsList[index];
        }

        public void Select(bool selected)
        {
            isSelected = selected;
        }

        private void UpdateSelectionAnimation()
        {
            if (container != null)
            {
                // Each frame moves the anchors a fraction dt × speed of the remaining distance,
                // for example 0.02 × 5 closes 10% of the gap. Unscaled time keeps this moving
                // while the game is paused. Selected rows span 0.05–1 of the width and unselected
                // rows span 0–0.95.
                container.anchorMin = new Vector2(container.anchorMin.x + ((isSelected ? 0.05f : 0f) - container.anchorMin.x) * Time.unscaledDeltaTime * selectionAnimationSpeed, 0f);
                container.anchorMax = new Vector2(container.anchorMax.x + ((isSelected ? 1f : 0.95f) - container.anchorMax.x) * Time.unscaledDeltaTime * selectionAnimationSpeed, 1f);
                container.anchoredPosition = Vector2.zero;
            }
        }

        public void Clicked()
        {
            if (clickCallback != null)
                clickCallback(this);
        }
    }
}
