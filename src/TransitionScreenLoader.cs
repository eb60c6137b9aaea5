/*
 * Transition overlay that loads the next screen while it covers the view. Once its intro animation
 * ends, it asks the next screen to load and passes onLoadComplete as the completion. Only after
 * that does it disable the parent screen, bring the next screen in and start its own exit
 * animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TransitionScreenLoader : TransitionScreen
{

    private Text info;

    public TransitionScreenLoader()
    {
    }

    public override void Start()
    {
        base.Start();
    }

    public override void Build()
    {
        Debug.LogWarning("TransitionScreenLoader BUILD");
        base.Build();
    }

    public override void TransitionIn()
    {
        // Without an animator, base.TransitionIn has already started the load before the label
        // below is found and filled in; if there is no Text child, info is null.
        base.TransitionIn();
        this.info = this.GetComponentInChildren<Text>();

        if (this.screenModel != null)
        {
            info.text = "LOADING EVENT " + screenModel.origin;
        }
    }

    protected override void afterTransitionIn()
    {
        startLoad();
    }

    public override void setParams(ScreenModel _params)
    {
        base.setParams(_params);
    }

    public override void Enable()
    {
        base.Enable();
    }

    public override void startLoad(Action callback = null)
    {
        Debug.LogWarning("TransitionScreenLoader startLoad to" + nextScreen);
        // Completion always goes to onLoadComplete and not to the callback argument.
        nextScreen.startLoad(onLoadComplete);
    }

    private IEnumerator doSomething()
    {
        // WaitForSeconds uses scaled time, so a timeScale of 0 stalls this wait.
        yield return new WaitForSeconds(2.0f);

        onLoadComplete();
    }

    protected override void onLoadComplete()
    {
        Debug.LogWarning("TransitionScreenLoader onLoadComplete");

        this.parentScreen.Disable();
        this.nextScreen.TransitionIn();
        this.TransitionOut();
    }
}
