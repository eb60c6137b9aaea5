using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// One reward pack of an event: its image, the points it needs, a highlight when it is the
    /// highest pack reached, and the bar filling from the previous score to the current one.
    /// </summary>
    public class PackEventPackView : MonoBehaviour
    {
        [SerializeField] private Image packImage;
        [SerializeField] private Image highlightImage;
        [SerializeField] private Image progressBar;
        [SerializeField] private TextMeshProUGUI pointsLabel;

        private const float FILL_TIME = 1f;

        public string PackId { get; private set; }
        public string ImageName { get; private set; }
        public string ImageBundleName { get; private set; }

        /// <summary>
        /// higherPackHighlighted dims the pack, since a higher one is already reached. The bar
        /// fills from previousProgress to progress (0 to 1).
        /// </summary>
        public void Setup(string packId, string imageName, string imageBundleName, int pointsNeeded, bool highlighted, bool higherPackHighlighted, float progress, float previousProgress)
        {
            PackId = packId;
            ImageName = imageName;
            ImageBundleName = imageBundleName;

            if (pointsLabel != null)
                pointsLabel.text = pointsNeeded.ToString();
            if (highlightImage != null)
                highlightImage.gameObject.SetActive(highlighted);
            if (packImage != null)
                packImage.color = higherPackHighlighted ? new Color(0.5f, 0.5f, 0.5f) : Color.white;

            if (progressBar != null)
            {
                progressBar.gameObject.SetActive(true);
                progressBar.DOKill();
                progressBar.fillAmount = Mathf.Clamp01(previousProgress);
                if (progress > previousProgress)
                    progressBar.DOFillAmount(Mathf.Clamp01(progress), FILL_TIME);
                else
                    progressBar.fillAmount = Mathf.Clamp01(progress);
            }
        }

        public void HideProgressBar()
        {
            if (progressBar != null)
            {
                progressBar.DOKill();
                progressBar.gameObject.SetActive(false);
            }
        }
    }
}
