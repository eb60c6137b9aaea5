using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One star of a rating: shows the filled or the empty sprite.
/// </summary>
public class StarView : MonoBehaviour
{
    [SerializeField] private Image starImage;
    [SerializeField] private Sprite filledSprite;
    [SerializeField] private Sprite emptySprite;

    public bool IsFilled { get; private set; }

    public void fill()
    {
        SetFilled(true);
    }

    public void unfill()
    {
        SetFilled(false);
    }

    private void SetFilled(bool filled)
    {
        IsFilled = filled;
        if (starImage != null)
            starImage.sprite = filled ? filledSprite : emptySprite;
    }
}
