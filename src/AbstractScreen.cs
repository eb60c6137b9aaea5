/*
 * Base screen that a ScreenManager drives. Build caches the Canvas and Animator and prepares an
 * optional transition screen. Enable and Disable switch the Canvas and the GameObject on and off.
 * TransitionIn and TransitionOut play Animator states when an Animator is present and switch at
 * once when it is not. Leaving stores the target in nextScreen, and endTransitionOut then disables
 * and un-builds this screen before toNext starts the target's TransitionIn.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbstractScreen : MonoBehaviour, UIManager.IInteractiveElement {

	protected string label;
	public ScreenManager screenManager;
	public Canvas container;
	protected Animator animator;	
	protected AbstractScreen parentScreen;
	protected AbstractScreen nextScreen;
	protected ScreenModel screenModel;
	public AbstractScreen customPrevScreen;

	public AbstractScreen transitionScreen;

	public static bool DEBUG = false;
	protected bool built = false;
	private bool transitionInstantiated = false;

	public string screenLabel;

	// Use this for initialization
	public virtual void Start () {
	}

	public void setParentScreen(AbstractScreen _parentScreen){
		parentScreen = _parentScreen;
	}

	public virtual void setParams(ScreenModel _params){
		screenModel = _params;
	}

	/* virtual methods */
	public virtual void startLoad(Action callback = null){
		Debug.Log("The Screen "+this.label+" have no method to Load");
	}

	protected virtual void onLoadComplete(){

	}

	public virtual void Build()
	{
		// Returns early while built is true. Destroy resets the flag, so a screen is built again
		// each time it is entered after leaving.
		if (built)
		{
			return;
		}

		if (transitionScreen != null)
		{
			// The prefab reference is replaced by its instance, so it is instantiated only once
			// and later builds reuse that instance.
			if (!transitionInstantiated)
			{
				transitionScreen = Instantiate(transitionScreen);
				transitionInstantiated = true;
			}
			transitionScreen.Build();
			transitionScreen.setParentScreen(this);
			transitionScreen.setScreenManager(screenManager);
			transitionScreen.Disable();
		}

		// label comes from the GameObject name and is only used in the startLoad log message.
		label = this.name;
		//-----------------
		container = this.GetComponent<Canvas>();
		animator = this.GetComponent<Animator>();

		if (container == null) {
			Debug.Log ("canvas needed");
		}

		if (animator != null)
		{
			// The Animator is switched off after building, and UpTransition turns it back on when
			// a transition plays.
			animator.enabled = false;
		}

		built = true;
	}

	public virtual void Change(AbstractScreen _nextScreen){
		
		// With a transition screen, the target takes the transition screen's model, that screen
		// carries on the change, and this screen is recorded as the manager's previous screen.
		// Without one, the manager changes directly.
		if(transitionScreen != null){
			transitionScreen.setParentScreen(this);
			_nextScreen.setParams(transitionScreen.screenModel);
			transitionScreen.Change(_nextScreen);
			screenManager.setPrevScreen(this);
		}else{
			screenManager.Change(_nextScreen);
		}
	}

	public virtual void Destroy(){
		built = false;
	}

	public virtual void Enable( ){

		if (container != null)
		{
			container.enabled = true;
		}		
		
		this.gameObject.SetActive (true);
		this.enabled = true;		
	}

	public virtual AbstractScreen CustomPrevScreen(){
		if (customPrevScreen != null)
		{
			return customPrevScreen;
		}

		// Returning this means there is no custom back target, and ScreenManager.CustomPrevScreen
		// treats that as nothing to do.
		return this;
	}

	public virtual void Disable( ){
		if (container != null)
		{
			container.enabled = false;
		}		
		this.gameObject.SetActive (false);
		this.enabled = false;
	}

	private void UpTransition(){
		if(animator != null){
			// SetAsLastSibling moves a transform to the end of its parent's children so it draws
			// above its siblings. The transition screen is moved after this one so it ends up on
			// top.
			animator.transform.SetAsLastSibling();
			animator.enabled = true;
			animator.gameObject.SetActive(true);
		}

		// bring transition on top
		if (transitionScreen != null && transitionScreen.animator != null) {
			transitionScreen.animator.transform.SetAsLastSibling ();
			transitionScreen.transform.SetAsLastSibling ();
			
			Canvas canvas = transitionScreen.GetComponent<Canvas> ();
			if (canvas != null) {
				canvas.transform.SetAsLastSibling();
			}
		}
	}

	public void setScreenManager(ScreenManager _screenManager){
		screenManager = _screenManager;
	}

	public virtual void TransitionIn(){
		Enable ();
		if (animator != null && animator.isInitialized) {
			if(screenManager != null){
				screenManager.startTransitionIn();
			}
			UpTransition();
			// A zero-length CrossFade to the out state resets the pose before transitionIn plays.
			animator.CrossFade("out",0);
			animator.Play("transitionIn");
			// The end coroutine is only started when nextScreen is set, which happens in
			// TransitionOut.
			if(nextScreen != null){
				StartCoroutine(AnimatorHandler.endTransition(animator,new List<Action>(){ endTransitionIn},"transitionIn")); //close current screen
			}
		}
	}

	//------------------------------------------
	public virtual void TransitionOut(UIManager.IInteractiveElement nextScreen = null, List<Action> callbacks = null){
		// endTransitionOut is placed first in the list handed to the end-of-animation coroutine,
		// ahead of any caller callbacks.
		List<Action> actions = new List<Action>() { endTransitionOut };
		
		if (callbacks != null && callbacks.Count > 0) {
			actions.AddRange(callbacks);
		}

		Enable ();
		this.nextScreen = nextScreen as AbstractScreen;
		if (animator != null) {
			UpTransition();
			animator.Play("transitionOut");
			StartCoroutine(AnimatorHandler.endTransition(animator,actions,"transitionOut")); //close current screen
		}else{
			container.enabled = false;
			endTransitionOut();
			if(nextScreen != null){
				nextScreen.TransitionIn();
			}
		}
	}

	public virtual void endTransitionIn(){

	}

	public virtual void endTransitionOut(){
		Disable();
		// Clears built, so the next Change into this screen runs Build again, which reuses the
		// transition screen instance.
		Destroy();
		toNext();
	}

	private void toNext(){
		// Assumes container exists; a screen with no Canvas throws here.
		container.enabled = false;
		if (animator != null)
		{
			animator.enabled = false;
		}
		if(nextScreen != null){
			nextScreen.TransitionIn();
		}
	}

	/// <summary>
	/// Open and Close implement the interactive-element interface, and param is ignored.
	/// </summary>
	public void Open(UnityEngine.Object param = null) {
		TransitionIn ();
	}

	public void Close(UnityEngine.Object param = null) {
		TransitionOut ();
	}

	public Canvas getContainer(){
		return container;
	}
}
