/*
 * Screen that fades a CanvasGroup's alpha with DOTween instead of playing Animator states. It runs
 * endTransitionOut and any caller callbacks when a fade-out completes.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FadeScreen : AbstractScreen {

	public CanvasGroup renderer;
	public float transitionOutFadeTime = 0.5f;
	public float transitionInFadeTime = 0.5f;
    
	// Use this for initialization
	public override void Start () {
		base.Start ();
	}
	//------------------
	public override void Build(){
		base.Build();

		if(renderer == null){
			// A CanvasGroup created here starts invisible and ignores parent groups, so its alpha
			// is not combined with theirs.
			renderer = this.gameObject.AddComponent<CanvasGroup>();
			renderer.alpha = 0f;
            renderer.ignoreParentGroups = true;
		}
	}
	//------------------
	public override void TransitionIn( ){
		Enable ();
		if (renderer == null) {
			Debug.Log ("No renderer");
			return;
		}
		
		renderer.alpha = 0;
		// The Canvas stays off during the 0.01 s tween delay, and onStartFade turns it on as the
		// fade begins.
		container.enabled = false;
		renderer.DOFade(1f, transitionInFadeTime).SetDelay(0.01f).OnStart(onStartFade);
		screenManager.startTransitionIn ();
	}
	//------------------
	void onStartFade(){
		container.enabled = true;
	}
	//------------------
	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null){
		List<Action> actions = new List<Action>() { endTransitionOut };

		if (callbacks != null) {
			actions.AddRange(callbacks);
		}

		// Callbacks are kept in a field because the OnComplete handler takes no arguments.
		// endTransitionCallback clears them after running them.
		onEndTransitionCallbacks = actions;

		if (renderer == null) {
			Debug.Log ("No renderer");
			return;
		}

		this.nextScreen = _nextScreen as AbstractScreen;

		// DOKill stops a fade-in still running on the group, so the two tweens do not drive alpha
		// at the same time.
		renderer.DOKill();
		renderer.DOFade(0f, transitionOutFadeTime).OnComplete(endTransitionCallback);
	}

	/// <summary>
	/// Unlike the base version, this does not call Destroy, so the screen stays built and is not
	/// rebuilt on the next entry.
	/// </summary>
	public override void endTransitionOut(){
		Disable();
		if (nextScreen != null) {
			nextScreen.TransitionIn();
		}
	}

	private List<Action> onEndTransitionCallbacks;

	void endTransitionCallback() {
		foreach (Action a in onEndTransitionCallbacks) {
			a();
		}

		onEndTransitionCallbacks = null;
	}
}
