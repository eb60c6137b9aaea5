/*
 * Animates a two-state button between a plus icon and a minus icon using DOTween. Awake adds a
 * CanvasGroup to each icon so it can fade. Enable shrinks the minus icon over 0.2 s, then pops the
 * plus icon with an elastic ease from half size to full size over 0.5 s, fading it in at the same
 * time. Disable does the same with the two icons swapped. Reset shows the plus icon at full size
 * without any animation.
 */
using DG.Tweening;
using UnityEngine;

public class ShowDetailsButtonController : TwoStatesButton
{
    public RectTransform plusButton;

    public RectTransform minusButton;

    private CanvasGroup canvasMinus;

    private CanvasGroup canvasPlus;

    private void Awake()
    {
        canvasMinus = minusButton.gameObject.AddComponent<CanvasGroup>();
        canvasPlus = plusButton.gameObject.AddComponent<CanvasGroup>();
    }

    public override void Reset()
    {
        minusButton.gameObject.SetActive(value: false);
        plusButton.gameObject.SetActive(value: true);
        plusButton.transform.localScale = new Vector3(1f, 1f, 1f);
        base.Reset();
    }

    public override void Enable()
    {
        Sequence sequence = DOTween.Sequence();
        plusButton.transform.localScale = new Vector3(1f, 1f, 1f);
        plusButton.SetAsFirstSibling();
        canvasPlus.alpha = 0f;
        sequence.Append(minusButton.DOScale(0f, 0.2f));
        // From() makes the tween start at 0.5 and end at the current scale, which is why the scale
        // is set to 1 just before. The fade is inserted at time 0 with a 0.2 s delay, so it starts
        // when the shrink ends and runs alongside the pop.
        sequence.Append(plusButton.DOScale(0.5f, 0.5f).SetEase(Ease.OutElastic).From());
        sequence.Insert(0f, canvasPlus.DOFade(1f, 0.3f).SetDelay(0.2f));
        sequence.Play();
        plusButton.gameObject.SetActive(value: true);
        base.Enable();
    }

    public override void Disable()
    {
        Sequence sequence = DOTween.Sequence();
        minusButton.transform.localScale = new Vector3(1f, 1f, 1f);
        minusButton.SetAsFirstSibling();
        canvasMinus.alpha = 0f;
        sequence.Append(plusButton.DOScale(0f, 0.2f));
        sequence.Append(minusButton.DOScale(0.5f, 0.5f).SetEase(Ease.OutElastic).From());
        sequence.Insert(0f, canvasMinus.DOFade(1f, 0.3f).SetDelay(0.2f));
        sequence.Play();
        minusButton.gameObject.SetActive(value: true);
        base.Disable();
    }
}
