/*
 * Drives the wheel of fortune entry button. On its first enable it initializes the wheel screen
 * and caches its IWheelOfFortune component. It hides its container while the mandatory tutorial
 * runs, checking again on enable and every two unscaled seconds, and it ignores presses during
 * that tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using Selrolor.TdF;
using Selrolor.WheelOfFortune;

namespace Selrolor.TdF
{
    public class WheelOfFortuneButton : MonoBehaviour
    {
	    [SerializeField]
	    private Transform container;

	    private IWheelOfFortune wheelController = null;

	    private float updateTimer = 1.0f;

	    private void OnEnable()
	    {
		    if (wheelController == null)
		    {
			    ((ScreenManager.Instance as TDFScreenManager).WheelOfFortuneScreen as WheelOfFortuneScreen).Init();
			    wheelController = (ScreenManager.Instance as TDFScreenManager).WheelOfFortuneScreen.GetComponent<IWheelOfFortune>();
		    }

		    if (container != null)
		    {
			    container.gameObject.SetActive(TutorialController.IsMandatoryTutorialInProgress() == false);
		    }
	    }

	    private void Update()
	    {
		    updateTimer -= Time.unscaledDeltaTime;
		    if (updateTimer <= 0.0f)
		    {
			    // Adding keeps a steady two-second cadence; the first check comes one second after
			    // load.
			    updateTimer += 2.0f;

			    if (container != null)
			    {
				    container.gameObject.SetActive(TutorialController.IsMandatoryTutorialInProgress() == false);
			    }
		    }
	    }

	    public void OnButtonPressed()
    	{
		    if (TutorialController.IsMandatoryTutorialInProgress() == false)
		    {
			    ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).WheelOfFortuneScreen);
		    }
	    }
    }
}
