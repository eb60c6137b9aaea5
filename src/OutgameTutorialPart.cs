/*
 * Drives one tutorial step's visual layer: a canvas group, a text label, and a highlight rectangle
 * with four fade panels around it. All of these are placed through anchors in viewport fractions.
 * Scenarios call SetRectangleAndFades every frame with a screen-space position and call
 * HideRectangleAndFades when there is nothing to point at. Setting isHidding fades the canvas
 * group out in Update, and OnEnable restores full alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OutgameTutorialPart : MonoBehaviour
{
	private const float HAND_PULSING_AMPLITUDE = 0.05f;
	private const float HAND_PULSING_FREQUENCE = 5;

    /// <summary>
    /// Alpha lost per second while hiding, so at 1 a fully opaque part fades out in one second.
    /// </summary>
    private const float ANIMATION_TIME_FACTOR = 1;

    [Header("public")]
	public GameObject PartGameObject;

	public CanvasGroup CanvasGroup;

	public TextMeshProUGUI TextLabel;

	[Header("private")]
	[SerializeField] private RectTransform Rectangle;

	[SerializeField] private RectTransform LeftFade;

	[SerializeField] private RectTransform RightFade;

	[SerializeField] private RectTransform TopFade;

	[SerializeField] private RectTransform BottomFade;
	/// <summary>
	/// While this object is active, UpdateRectangle hides the rectangle. A null reference counts as
	/// inactive.
	/// </summary>
	[SerializeField] private GameObject appearOnlyWhenThisNotActive;

	/// <summary>
	/// Height as a viewport fraction. At 0, the vertical anchors are left as authored.
	/// </summary>
	[SerializeField] private float rectangleHeight;

	[SerializeField] private float bottomOffset;

	/// <summary>
	/// The first SetRectangleAndFades call only hides everything and sets this flag, so the
	/// highlight first appears on the second call.
	/// </summary>
	private bool positionUpdated = false;
	[System.NonSerialized] public bool isHidding = false;

	private void Update()
	{
		// Uses scaled time, so the fade stalls while the time scale is 0.
		if (isHidding && CanvasGroup.alpha > 0)
		{
			CanvasGroup.alpha = Mathf.Max(CanvasGroup.alpha - (Time.deltaTime * ANIMATION_TIME_FACTOR), 0);
		}
	}

	private void OnEnable()
	{
		CanvasGroup.alpha = 1;
		isHidding= false;
    }
	
	public void UpdateRectangle()
    {
		bool activeIfActive = appearOnlyWhenThisNotActive != null && appearOnlyWhenThisNotActive.activeInHierarchy;
		if(activeIfActive == true)
        {
			if (this.Rectangle != null)
			{
				this.Rectangle.gameObject.SetActive(false);
			}
			return;
		}

		if (this.Rectangle != null)
		{
			this.Rectangle.gameObject.SetActive(true);
		} 
	}

	public void SetRectangleAndFades(Vector3 positionOfObject, float rectangleWidth)
	{
		// A zero position is treated as having no target, and the highlight and fades are hidden.
		if (positionOfObject == Vector3.zero || !positionUpdated)
		{
			positionUpdated = true;
			if (this.Rectangle != null)
			{
				this.Rectangle.gameObject.SetActive(false);
			}
			if (this.LeftFade != null)
			{
				this.LeftFade.gameObject.SetActive(false);
			}
			if (this.RightFade != null)
			{
				this.RightFade.gameObject.SetActive(false);
			}
			if (this.TopFade != null)
			{
				this.TopFade.gameObject.SetActive(false);
			}
			if (this.BottomFade != null)
			{
				this.BottomFade.gameObject.SetActive(false);
			}
			return;
		}

		if (this.Rectangle != null)
		{
			this.Rectangle.gameObject.SetActive(true);
		}
		if (this.LeftFade != null)
		{
			this.LeftFade.gameObject.SetActive(true);
		}
		if (this.RightFade != null)
		{
			this.RightFade.gameObject.SetActive(true);
		}
		if (this.TopFade != null)
		{
			this.TopFade.gameObject.SetActive(true);
		}
		if (this.BottomFade != null)
		{
			this.BottomFade.gameObject.SetActive(true);
		}

		// The rectangle width is a viewport fraction. For example, x=540 on a 1080-wide screen
		// gives 0.5, and a width of 0.2 gives anchors from 0.4 to 0.6. The left fade ends at 0.4
		// and the right fade starts at 0.6.
		float halfWidth = rectangleWidth * 0.5f;
		float halfHeight = rectangleHeight * 0.5f;

		Vector2 viewportPosition = new Vector2(positionOfObject.x / Screen.width, positionOfObject.y / Screen.height);
        if (this.Rectangle != null)
        {
            this.Rectangle.anchorMin = new Vector2(viewportPosition.x - halfWidth, this.Rectangle.anchorMin.y);
            this.Rectangle.anchorMax = new Vector2(viewportPosition.x + halfWidth, this.Rectangle.anchorMax.y);
            // The fades are repositioned only when a rectangle is assigned, since the whole layout
            // sits inside this check.
            if (this.LeftFade != null)
                this.LeftFade.anchorMax = new Vector2(viewportPosition.x - halfWidth, LeftFade.anchorMax.y);
            if (this.RightFade != null)
                this.RightFade.anchorMin = new Vector2(viewportPosition.x + halfWidth, RightFade.anchorMin.y);

            // For example, with y at 0.5, a height of 0.1 and bottomOffset 0.02, the band spans
            // 0.43 to 0.55. The top fade starts at 0.55 and the bottom fade ends at 0.43.
            if (rectangleHeight != 0)
            {
                this.Rectangle.anchorMin = new Vector2(this.Rectangle.anchorMin.x, viewportPosition.y - halfHeight - bottomOffset);
                this.Rectangle.anchorMax = new Vector2(this.Rectangle.anchorMax.x, viewportPosition.y + halfHeight);
                if (this.LeftFade != null)
                {
                    this.LeftFade.anchorMin = new Vector2(this.LeftFade.anchorMin.x, viewportPosition.y - halfHeight - bottomOffset);
                    this.LeftFade.anchorMax = new Vector2(this.LeftFade.anchorMax.x, viewportPosition.y + halfHeight);
                }
                if (this.RightFade != null)
                {
                    this.RightFade.anchorMin = new Vector2(this.RightFade.anchorMin.x, viewportPosition.y - halfHeight - bottomOffset);
                    this.RightFade.anchorMax = new Vector2(this.RightFade.anchorMax.x, viewportPosition.y + halfHeight);
                }
                if (this.TopFade != null)
                    this.TopFade.anchorMin = new Vector2(this.TopFade.anchorMin.x, viewportPosition.y + halfHeight);
                if (this.BottomFade != null)
                    this.BottomFade.anchorMax = new Vector2(this.BottomFade.anchorMax.x, viewportPosition.y - halfHeight - bottomOffset);
            }

            // Zero offsets make the rectangle fill exactly the anchor box set above.
            this.Rectangle.anchoredPosition = Vector2.zero;
            this.Rectangle.offsetMin = Vector2.zero;
            this.Rectangle.offsetMax = Vector2.zero;
        }
	}

	public bool IsRectangleVisible()
	{
		if (this.Rectangle != null)
		{
			// Scenarios use this to detect the shown-to-hidden transition. It returns false when
			// no rectangle is assigned.
			return this.Rectangle.gameObject.activeInHierarchy;
		}
		return false;
	}

	public void HideRectangleAndFades()
	{
		// Does not reset positionUpdated, so a later SetRectangleAndFades call shows the highlight
		// immediately.
		if (this.Rectangle != null)
		{
			this.Rectangle.gameObject.SetActive(false);
		}
		if (this.LeftFade != null)
		{
			this.LeftFade.gameObject.SetActive(false);
		}
		if (this.RightFade != null)
		{
			this.RightFade.gameObject.SetActive(false);
		}
		if (this.TopFade != null)
		{
			this.TopFade.gameObject.SetActive(false);
		}
		if (this.BottomFade != null)
		{
			this.BottomFade.gameObject.SetActive(false);
		}
	}

	public void ConfigureTextLabel(string text)
	{
		this.TextLabel.text = text;
	}
}
