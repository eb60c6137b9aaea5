/*
 * Plays an overlay animation between two screens. Change activates this object, stores the next
 * screen, starts the intro animation, raises the container's sorting order, notifies screenManager
 * and makes the next screen current. When the clip is no longer transitionIn, afterTransitionIn
 * disables the parent screen, brings the next screen in and starts this screen's exit animation.
 * Once the clip named out is current, afterTransitionOut disables this screen and its animator
 * before any extra callbacks run. Without an animator, each step runs immediately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TransitionScreen : AbstractScreen
{
    protected CanvasGroup renderer;

    public TransitionScreen()
    {
    }

    public override void Start()
    {
        base.Start();
    }

    public override void Build()
    {
        base.Build();

    }

    public override void Change(AbstractScreen _nextScreen)
    {
        base.gameObject.SetActive(true);
        this.nextScreen = _nextScreen;
        this.TransitionIn();
        // A sortingOrder of 1000 draws the container above elements that have a lower order.
        this.container.sortingOrder = 1000;

        // Runs before currentScreen is overwritten, so ChangeScreenDetected receives the outgoing
        // screen; without an animator, the next screen has already been transitioned in by this
        // point.
        screenManager.ChangeScreenDetected(screenManager.currentScreen, nextScreen);
        screenManager.currentScreen = this.nextScreen;
    }

    public override void TransitionIn()
    {
        this.Enable();
        if (this.animator != null)
        {
            this.animator.enabled = true;
            this.container.enabled = true;
            this.animator.Play("transitionIn", 0, 0);
            StartCoroutine(AnimatorHandler.endTransition(this.animator, new List<Action> { this.afterTransitionIn }, "transitionIn", true));
        }
        else
        {
            this.afterTransitionIn();
        }
    }

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
    {
        List<Action> cb = new List<Action>();
        // afterTransitionOut goes first, so this screen is disabled before any caller callbacks
        // run.
        cb.Add(this.afterTransitionOut);
        if (callbacks != null)
        {
            cb.AddRange(callbacks);
        }
        if (this.animator != null)
        {
            this.parentScreen.Disable();
            this.animator.enabled = true;
            this.animator.Play("transitionOut", 0, 0);
            StartCoroutine(AnimatorHandler.endTransition(this.animator, cb, "out", false));
        }
        else
        {
            foreach (Action action in cb)
            {
                action();
            }
        }
    }

    protected virtual void afterTransitionOut()
    {
        this.Disable();
        if(this.animator != null)
        {
            this.animator.enabled = false;
        }
    }

    protected virtual void afterTransitionIn()
    {
        // Needs nextScreen, which Change sets; the TransitionOut that follows carries no extra
        // callbacks.
        this.parentScreen.Disable();
        this.nextScreen.TransitionIn();
        this.TransitionOut();
    }
}
