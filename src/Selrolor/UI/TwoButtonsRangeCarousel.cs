/*
 * Number picker with previous and next buttons. It keeps an int between firstNumber and
 * lastNumber, moves it by increment, and can wrap around. Button clicks update the value, the
 * text, the button sprites and the onElementChange callback, in that order. Setting CurrentElement
 * clamps the value and refreshes the text and sprites, but does not fire the callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.UI
{
    public class TwoButtonsRangeCarousel : MonoBehaviour
    {
        [SerializeField] private Button               previousElement          = null;
        [SerializeField] private TextMeshProUGUI      elementText              = null;
        [SerializeField] private Button               nextElement              = null;
        [SerializeField] private bool                 loopEnabled              = false;
        [SerializeField] private int                  firstNumber              = 0;
        [SerializeField] private int                  lastNumber               = 1;
        [SerializeField] private int                  currentElement           = 0;
        [SerializeField] private int                  increment                = 1;
        [SerializeField] private Sprite               activeButton             = null;
        [SerializeField] private Sprite               unactiveButton           = null;
        [SerializeField] private Image                nextButtonImage          = null;
        [SerializeField] private Image                prevButtonImage          = null;

        /// <summary>
        /// Invoked only from UpdateElement, that is after a button click or on enable. It is not
        /// invoked when CurrentElement is assigned.
        /// </summary>
        public Action<int> onElementChange;

        /// <summary>
        /// These flags mirror which sprite each button shows, so a sprite is swapped only when the
        /// state flips. Both start true, which assumes the images begin with the active sprite.
        /// </summary>
        private bool isNextActive = true;
        private bool isPrevActive = true;

        public int CurrentElement 
        { 
            get
            {
                return currentElement;
            }
            set
            {
                // E.g. limits 1..5 and a value of 9 store 5.
                currentElement = Mathf.Clamp(value, this.firstNumber, this.lastNumber);
                elementText.text = currentElement.ToString();

                UpdateButtonsSprites();
            }  
        }

        /// <summary>
        /// Stores the new limits without clamping or redisplaying currentElement. Assign
        /// CurrentElement afterwards if the stored value may now fall outside the range.
        /// </summary>
        public void SetLimits(int _firstNumber, int _lastNumber, int _increment)
        {
            this.firstNumber = _firstNumber;
            this.lastNumber = _lastNumber;
            increment = _increment;
        }

        /// <summary>
        /// Clearing before adding keeps each button at one listener across repeated enables. The
        /// closing UpdateElement also fires onElementChange with the current value.
        /// </summary>
        private void OnEnable()
        {
            // If there are listeners already, clear them (useful if the linked OnEnable - OnDisable)
            previousElement.onClick.RemoveAllListeners();

            // Add listener to go to previous element
            previousElement.onClick.AddListener(() => GoToPreviousElement());

            // If there are listeners already, clear them (useful if the linked OnEnable - OnDisable)
            nextElement.onClick.RemoveAllListeners();

            // Add listener to go to next element
            nextElement.onClick.AddListener(() => GoToNextElement());

            // Update element
            UpdateElement();
        }

        /// <summary>
        /// With looping the value wraps by modulo the range width, counted from firstNumber,
        /// e.g. limits 1..5 step 1 from 5 gives 1.
        /// </summary>
        private void GoToNextElement()
        {
            currentElement += increment;
            // E.g. limits 1..5, step 2, from 5: the sum is 7, then 1 + (6 % 5) = 2. Without
            // looping, the value stops at lastNumber, so from 4 it gives 5.
            if(loopEnabled)
                currentElement = firstNumber + (currentElement - firstNumber) % (lastNumber - firstNumber + 1); 
            else
                currentElement = Mathf.Min(currentElement, lastNumber);

            // Update element
            UpdateElement();
        }

        /// <summary>
        /// Wrapping adds the range width lastNumber - firstNumber + 1, e.g. limits 0..5 step 1 from 0
        /// gives -1 + 6 = 5.
        /// </summary>
        private void GoToPreviousElement()
        {
            currentElement -= increment;
            if(loopEnabled)
            {
                // The range width is added only once, so a step wider than the range can leave the
                // value below firstNumber.
                if(currentElement < firstNumber)
                    currentElement += (lastNumber - firstNumber + 1); 
            }
            else
                currentElement = Mathf.Max(currentElement, firstNumber);

            // Update element
            UpdateElement();
        }

        private void UpdateElement()
        {   
            UpdateButtonsSprites();
            // Update the InfoText
            elementText.text = currentElement.ToString();

            if(onElementChange != null)
            {
                onElementChange(currentElement);
            }
        }

        public void UpdateButtonsSprites()
        {
            // In loop mode neither button is ever shown as inactive.
            if (loopEnabled)
                return;

            // The next button goes inactive once the value reaches lastNumber, e.g. 5 with limits
            // 0..5. It becomes active again as soon as the value drops below lastNumber.
            if(currentElement >= lastNumber && isNextActive)
            {
                isNextActive = false;
                nextButtonImage.sprite = unactiveButton;
            }
            else if( currentElement < lastNumber && !isNextActive)
            {
                isNextActive = true;
                nextButtonImage.sprite = activeButton;
            }

            // The same rule mirrored at the low end: the previous button is inactive at or below
            // firstNumber.
            if(currentElement <= firstNumber && isPrevActive)
            {
                isPrevActive = false;
                prevButtonImage.sprite = unactiveButton;
            }
            else if(currentElement > firstNumber && !isPrevActive)
            {
                isPrevActive = true;
                prevButtonImage.sprite = activeButton;
            }             
        }
    }
}
