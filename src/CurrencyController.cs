/*
 * Shows the player's hard and soft currency on two labels, printing values of 10000 or more in a
 * shortened form such as "12.3 K". RefreshCurrency writes both current inventory amounts and
 * cancels any running count unless the mandatory tutorial is in progress. AnimateBy snapshots the
 * soft amount and arms a countdown, and Update then counts the soft label from that snapshot by
 * the given amount in unscaled time, so the count still runs while time is scaled or paused.
 */
using UnityEngine;

using TMPro;

public class CurrencyController : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI hardCurrencyLabel;
    [SerializeField]
    TextMeshProUGUI softCurrencyLabel;

    /// <summary>
    /// Length of the count in seconds; zero or less makes Update do nothing.
    /// </summary>
    float animateTime = 0.0f;
    /// <summary>
    /// Counts down from time plus delay, so the first `delay` seconds pass with the label
    /// unchanged.
    /// </summary>
    float animateTimer = 0.0f;
    int animateByAmount = 0;

    /// <summary>
    /// Soft amount read when AnimateBy was called; the counted label is this base plus a share of
    /// animateByAmount.
    /// </summary>
    int cache = 0;

    private void Update()
    {
        if (animateTime > 0.0f)
        {
            animateTimer -= Time.unscaledDeltaTime;
            if (animateTimer > 0.0f)
            {
                if (animateTimer < animateTime && animateTime > 0.0f)
                {
                    // v rises from 0 to 1 once the delay has passed. Example: amount 500, time 2,
                    // delay 1 gives a timer of 3; at timer 1, v = 0.5 and the label shows cache +
                    // 250.
                    float v = 1.0f - animateTimer / animateTime;
                    SetLabelWithShortcut(softCurrencyLabel, cache + (int)(animateByAmount * (v)));
                }
            }
            else if (cache == Singleton<TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount)
            {
                // After the timer ends, and only while the inventory still equals the snapshot,
                // the label shows the snapshot plus the amount. Nothing in Update clears
                // animateTime, so this runs every frame until RefreshCurrency resets it.
                SetLabelWithShortcut(softCurrencyLabel, Singleton<TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount + animateByAmount);
            }
        }
    }

    public void AnimateBy(int amount, float time, float delay)
    {
        animateByAmount = amount;
        animateTime = time;
        animateTimer = time + delay;
        cache = Singleton<TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount;
    }

    public void RefreshCurrency()
    {
        // InitCheck runs before the PlayerInventory singleton is read below.
        Singleton<Controller>.Instance.InitCheck();

        if (!TutorialController.IsMandatoryTutorialInProgress())
        {
            animateTimer = 0.0f;
            animateTime = 0.0f;
            animateByAmount = 0;
        }

        if (hardCurrencyLabel != null)
        {
            SetLabelWithShortcut(hardCurrencyLabel, Singleton<TdF.Player.PlayerInventory>.Instance.HardCurrencyAmount);
        }

        if (softCurrencyLabel != null)
        {
            SetLabelWithShortcut(softCurrencyLabel, Singleton<TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount);
        }
    }

    void SetLabelWithShortcut(TextMeshProUGUI label, int value)
    {
        if (label != null)
        {
            // Values below 10000, negatives included, print in full.
            if (value < 10000)
            {
                label.text = value.ToString();
            }
            else
            {
                label.text = GetShorterNumberString(value.ToString());
            }
        }
    }

    /// <summary>
    /// Keeps only the first three digits, cutting off the rest without rounding, and puts a dot
    /// where a thousands group would start. Example: "12345" gives "12." then "3", then stops at
    /// three digits, giving "12.3 K". "1234567" gives "1.23 M", and "123456" gives "123 K".
    /// </summary>
    string GetShorterNumberString(string numberAsString)
    {
        string numberAsStringToReturn = string.Empty;
        int digitsCounter = 0;
        string shorthandDesignator = string.Empty;

        if (numberAsString.Length <= 3)
        {
            shorthandDesignator = string.Empty;
        }
        else if (numberAsString.Length <= 6)
        {
            shorthandDesignator = " K";
        }
        else if (numberAsString.Length <= 9)
        {
            shorthandDesignator = " M";
        }
        else
        {
            shorthandDesignator = " B";
        }

        for (int i = 0; i < numberAsString.Length; i++)
        {
            numberAsStringToReturn += numberAsString[i].ToString();
            digitsCounter++;

            if (digitsCounter == 3)
            {
                break;
            }

            if (numberAsString.Length > 3)
            {
                // True when the remaining digit count after i is a multiple of 3, which is where a
                // thousands group boundary falls.
                if ((numberAsString.Length - 1 - i) % 3 == 0)
                {
                    numberAsStringToReturn += ".";
                }
            }
        }

        return numberAsStringToReturn + shorthandDesignator;
    }
}
