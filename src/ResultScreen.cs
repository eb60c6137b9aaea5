/*
 * Runs the end-of-stage screen, which holds two pages in a DraggedPanel: results first and ranking
 * second, switched by two tab buttons that also swap two canvas overlays. The page controllers are
 * built 0.3 s after the screen comes in. The continue button stays hidden until ShowContinueButton
 * is called, and confirmCallback then hands control to the gameplay adaptee to change scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Selrolor.CrossPromo.CrossPromoInternal;

public class ResultScreen : AbstractScreen
{

    public RankingController RankingController;
    public ResultController ResultController;

    public GameObject RankingPrefab;
    public GameObject ResultPrefab;

    public DraggedPanel DraggedPanel;
    public Button ContinueButton;
    public Button ButtonRanking;
    public Button ButtonResult;
    public CanvasGroup CanvasRanking;
    public CanvasGroup CanvasResult;
    public GameObject Fade;


    public override void TransitionIn()
    {
        base.TransitionIn();
        Build();

        // Clearing and re-initialising the panel first stops pages from piling up when the screen
        // is entered again. GoTo uses indices in the order pages are added: results 0, ranking 1.
        DraggedPanel.DestroyContents();
        DraggedPanel.Init();

        var controllerObject = DraggedPanel.addDynamicContent(ResultPrefab);
        ResultController = controllerObject.GetComponent<ResultController>();
        ResultController.transform.localScale = Vector3.one;
    

        controllerObject = DraggedPanel.addDynamicContent(RankingPrefab);
        RankingController = controllerObject.GetComponent<RankingController>();
        RankingController.transform.localScale = Vector3.one;
      
        DraggedPanel.Build();

        DraggedPanel.Reset();

        ButtonResult.gameObject.SetActive(true);
		ButtonRanking.gameObject.SetActive(true);
        // Each tab click shows one canvas and hides the other; the ranking canvas is visible while
        // the results page is shown.
        CanvasRanking.alpha = 1;
        CanvasResult.alpha = 0;
        ButtonRanking.onClick.AddListener(delegate {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            CanvasRanking.alpha = 0;
            CanvasResult.alpha = 1;
            DraggedPanel.GoTo(1);
        });
        ButtonResult.onClick.AddListener(delegate {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            CanvasRanking.alpha = 1;
            CanvasResult.alpha = 0;
            DraggedPanel.GoTo(0);
        });

		ContinueButton.gameObject.SetActive(false);

        // Invoke calls the method by name, so the string must match buildControllers. The 0.3 s
        // delay lets the panel finish building before the controllers are built.
        Invoke("buildControllers",0.3f);

        // The fade is shown in single player and in head-to-head multiplayer, but not in other
        // multiplayer modes.
        if((GameplayController.Instance.IsMultiplayer && GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode) || !GameplayController.Instance.IsMultiplayer) {
            if(Fade != null) {
                Fade.SetActive(true);
            }
        }

        // Returns gameplay to normal speed, and the weather particles with it, while the results
        // are shown.
        GameplayController.Instance.SetFastForwardingSpeed(1);
        GameplayController.Instance.GameCamera.SetWeatherParticlesSimulationSpeed(false);

    }

    public void confirmCallback()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        // Hidden before the scene change starts, so a second press cannot start it again.
        ContinueButton.gameObject.SetActive(false);
        Coroutiner.StartCoroutine(GameplayController.Instance.Adaptee.StageFinishedChangeScene());
    }

    public void ShowContinueButton()
	{
		if(ContinueButton != null)
		{
			ContinueButton.gameObject.SetActive(true);
		}
    }

    void buildControllers()
    {
        RankingController.Build();
        ResultController.Build();

    }

    public override void endTransitionIn()
    {

        base.endTransitionIn();
    }
}
