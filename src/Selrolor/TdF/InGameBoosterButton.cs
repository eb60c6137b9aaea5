/*
 * Drives one booster button. Setup binds the booster type, loads its icon, and hides the icon when
 * the slot is empty. OnClick starts the booster through GameplayController's Adaptee when none is
 * running from this button and it is available. The returned duration becomes ongoingTimer, which
 * Update counts down at fast-forward speed before hiding the ongoing indicator.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selrolor.TdF
{
public class InGameBoosterButton : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private Image ongoingIndicator;
    [SerializeField] private Image icon;

    private BoosterType boosterType;

    private bool empty;

    private float ongoingTimer;

    private void Update()
    {
        if (ongoingTimer <= 0.0f)
        {
            return;
        }

        // Fast-forward scales the countdown: at speed 2 the timer runs out twice as fast.
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        ongoingTimer -= deltaTime;

        if (ongoingTimer <= 0.0f && ongoingIndicator != null)
        {
            ongoingIndicator.gameObject.SetActive(false);
        }
    }

    public void Setup(BoosterType _boosterType, bool _empty)
    {
        boosterType = _boosterType;
        // A NONE booster is always treated as empty.
        empty = _empty || boosterType == BoosterType.NONE;

        if (ongoingIndicator != null)
        {
            ongoingIndicator.gameObject.SetActive(false);
        }

        BoosterStaticData.LoadCorrectIcon(icon, boosterType);

        if (empty)
        {
            SetEmptyState();
        }
    }

    public void SetEmptyState()
    {
        icon.gameObject.SetActive(false);
    }

    public void OnClick()
    {
        if (ongoingTimer <= 0.0f && GameplayController.Instance.Adaptee.IsBoosterAvailable(boosterType))
        {
            // StartBooster's return value is used as the duration, and a value above zero plays
            // the sound.
            ongoingTimer = GameplayController.Instance.Adaptee.StartBooster(boosterType);
            if (ongoingTimer > 0.0f)
            {
                Singleton<SoundManager>.Instance.PlaySound("MORALE");
            }

            // The icon is hidden after any accepted click, so the button cannot be used again.
            SetEmptyState();
            if (ongoingIndicator != null)
            {
                ongoingIndicator.gameObject.SetActive(true);
            }
        }
    }
}
}
