/*
 * Animates a two-state fill button with DOTween. Enable and Disable swap which icon is shown by
 * scaling one to 1 and the other to 0, and rotate the cross. OnTouch plays a
 * shrink-and-spring-back pop, but only while the inherited active flag is set.
 */
using DG.Tweening;
using UnityEngine;

public class FillButtonController : TwoStatesButton
{

    public RectTransform AbleToFill;
    public RectTransform UnableToFill;
    public RectTransform Cross;

    public GameObject PrefabParticle;


    public override void Disable()
    {
        UnableToFill.DOScale(1, 1).SetEase(Ease.OutBack);
        AbleToFill.DOScale(0, 1);
        // Disable turns the cross 45 degrees about z, and Enable turns it back to 0, so the same
        // graphic shows both states.
        Cross.DOLocalRotate(new Vector3(0, 0, -45f), 1).SetEase(Ease.OutBack);
        base.Disable();
    }

    public override void Enable()
    {
        AbleToFill.DOScale(1, 1).SetEase(Ease.OutBack);
        UnableToFill.DOScale(0, 1);
        Cross.DOLocalRotate(new Vector3(0, 0, 0), 1).SetEase(Ease.OutBack);
        base.Enable();
    }

    public override void OnTouch()
    {
        if(active)
        {
            // Stop any running scale tween first, such as one left from Enable, so it does not
            // fight the pop animation.
            AbleToFill.DOKill();
            AbleToFill.localScale = new Vector3(0.8f, 0.8f, 1f);
            AbleToFill.DOScale(1, 2).SetEase(Ease.OutElastic);
            Cross.localScale = new Vector3(0.8f, 0.8f, 1f);
            Cross.DOScale(1, 1);
        }
    }

    public override void Reset()
    {
        base.Reset();
        // Hide the unable icon at once, with no tween, after the base reset.
        UnableToFill.localScale = new Vector3();
    }
}
