using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.UI
{
    /// <summary>
    /// Generic picker that cycles through an array of elements, showing each one's ToString with
    /// underscores as spaces.
    /// </summary>
    public class TwoButtonsTextCarousel<TElement> : MonoBehaviour
    {
        [SerializeField] private Button                 previousElement = null;
        [SerializeField] private TextMeshProUGUI        elementText = null;
        [SerializeField] private Button                 nextElement = null;
        [SerializeField] private int                    currentElement = 0;
        [SerializeField] private TElement[]             elements = new TElement[0];
        /// <summary>
        /// Throws if elements is empty or the index is out of range.
        /// </summary>
        public TElement CurrentElement { get { return elements[currentElement]; } }

        private bool init = false;

        /// <summary>
        /// Listeners are wired only once, on the first non-empty array; later arrays reuse them and
        /// the index is re-clamped and the text refreshed.
        /// </summary>
        public void SetElements(TElement[] _elements)
        {
            elements = _elements;
            if(elements.Length > 0 && !init)                Init();
            else if(elements.Length > 0)
            {
                currentElement = Mathf.Clamp(currentElement, 0, elements.Length - 1);
                elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
            }
        }

        /// <summary>
        /// The index is not checked; a value outside the array throws when the text is built.
        /// </summary>
        public void SetCurrentElement(int _elementNumber) 
        {
            this.currentElement = _elementNumber;
            this.elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
        }

        private void OnEnable()
        {
            if(!init && elements != null && elements.Length > 0)            Init();
        }

		private void Init()
        {
            // If there are listeners already, clear them (useful if the linked OnEnable - OnDisable)
            previousElement.onClick.RemoveAllListeners();

            // Add listener to go to previous element
            previousElement.onClick.AddListener(() => GoToPreviousElement());

            // If there are listeners already, clear them (useful if the linked OnEnable - OnDisable)
            nextElement.onClick.RemoveAllListeners();

            // Add listener to go to next element 
            nextElement.onClick.AddListener(() => GoToNextElement());

            // Keeps a serialized index inside the array, e.g. 7 with 3 elements becomes 2.
            currentElement = Mathf.Clamp(currentElement, 0, elements.Length - 1);
            elementText.text = elements[currentElement].ToString();
            elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());

            init = true;
		}

        /// <summary>
        /// Always wraps from the last element back to the first.
        /// </summary>
        private void GoToNextElement()
        {
            // Go to next element
            if (currentElement < elements.Length - 1)            currentElement++;
            else                                                 currentElement = 0; 

            // Update the InfoText
             elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
        }

        /// <summary>
        /// Always wraps from the first element to the last.
        /// </summary>
        private void GoToPreviousElement()
        {
            // Go to previous element
            if (currentElement > 0)             currentElement--;
            else                                currentElement = elements.Length - 1;

            elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
        }

        /// <summary>
        /// Enum names such as ONE_DAY_EVENT are shown as ONE DAY EVENT.
        /// </summary>
        private string SetTextWithRepacedUnderscore(string withUnderscore)
        {
            return withUnderscore.Replace("_", " ");
        }
    }
}
