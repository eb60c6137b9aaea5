/*
 * A slider tab button that shows either its active or its inactive visual, according to its
 * SliderState.
 */
using TdF.Player;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.UI;

public class TeamButtonsTabs : SliderButton
{
    public RectTransform activeState;
    public RectTransform unactiveState;

    /// <summary>
    /// Returns to NONE and shows the inactive visual.
    /// </summary>
    public override void Reset()
    {
        currentState = SliderState.NONE;
        activeState.gameObject.SetActive( false );
        unactiveState.gameObject.SetActive( true );
    }

    public override void Enable()
    {
        if( currentState != 0 )
        {
            activeState.gameObject.SetActive( true );
            unactiveState.gameObject.SetActive( false );
            currentState = SliderState.ENABLED;
        }
    }

    public override void Disable()
    {
        // A call while the tab is already disabled changes neither the state nor the visuals.
        if( currentState != SliderState.DISABLED )
        {
            activeState.gameObject.SetActive( false );
            unactiveState.gameObject.SetActive( true );
            currentState = SliderState.DISABLED;
        }
    }
}
