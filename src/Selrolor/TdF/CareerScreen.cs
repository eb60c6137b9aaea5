/*
 * Drives the horizontally dragged career card strip. It rebuilds the cards when the screen
 * transitions in, tweens the strip to the player's current competition step, and after each drag
 * snaps to the step nearest to where the release velocity would carry it. GetStepUIPos computes
 * step positions from a fixed 800-unit card width and a screen-ratio offset set once in Awake, so
 * the snap search and GoToStep share one layout. Edge arrows are updated each frame from the
 * screen x positions of the first and last cards.
 */
namespace Selrolor.TdF
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public class CareerScreen : AbstractScreen
    {
        public DraggedPanel DraggedPanel;
        public CareersCardsList CareerCardList;

        public GameObject LeftArrow;
        public GameObject RightArrow;

        public float MinimumDragVelo = 700f;
        public float CareerStepOffsetDefault = 120f;

        bool snapAfterVelocityMet = false;
        float careerStepOffset;

        void Awake()
        {
            float RemappedUnityDefaultRatio = 1.95f;
            float ScreenRatio = Screen.width / (float)Screen.height;

            // The offset scales with aspect ratio and grows further above 1.95: for a ratio of
            // 2.0, 120 / 1.33 * 2 is about 180.45, and the 0.05 excess adds about 9.02, for
            // roughly 189.47.
            careerStepOffset = CareerStepOffsetDefault / 1.33f * ScreenRatio;

            if (ScreenRatio > RemappedUnityDefaultRatio)
            {
                float extraRatio = ScreenRatio - RemappedUnityDefaultRatio;
                careerStepOffset += careerStepOffset * extraRatio;
            }
        }
        
        void Update()
        {
            if (DraggedPanel != null && DraggedPanel.contents != null && CareerCardList.CareerStepsCards.Count > 0)
            {
                Transform first = CareerCardList.CareerStepsCards[0].transform;
                // The left arrow appears once the first card has moved left of 11% of screen
                // width; the right arrow shows while the last card is still right of 59%.
                LeftArrow.SetActive(first.position.x < Screen.width * 0.11f);

                Transform last = CareerCardList.CareerStepsCards[CareerCardList.CareerStepsCards.Count - 1].transform;
                RightArrow.SetActive(last.position.x > Screen.width * 0.59f);
            }

            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                // Holding a touch or the mouse kills any running snap tween so it does not fight
                // the drag, and arms a snap for the frame the input is released.
                DraggedPanel.RectDraggedContainer.DOKill();
                snapAfterVelocityMet = true;
            }
            else if (snapAfterVelocityMet)
            {
                snapAfterVelocityMet = false;
                // The scroll's current horizontal velocity decides how far the snap projects past
                // the release point.
                GoToClosestCareerStep(DraggedPanel.scroll.velocity.x);
            }
        }

        void afterDragBuild()
        {
            // The panel is reset to the origin before the cards are built, and
            // SetupDraggableCallbacks tweens to the current step only after this build.
            DraggedPanel.GoTo(0, 0, true);
            CareerCardList.Build();
        }

        public override void TransitionIn()
        {
            base.TransitionIn();
            SetupDraggableCallbacks();
        }

        void SetupDraggableCallbacks()
        {
            afterDragBuild();
            GoToCurrentCareerStep();
        }

        void GoToClosestCareerStep(float velocity)
        {
            // The scroll's own inertia is stopped so that only the tween moves the strip.
            DraggedPanel.scroll.velocity = Vector2.zero;

            bool check = false;
            // Projected stop point is the release x plus a third of the velocity: x -1900 moving
            // at -600 gives about -2098.
            float targetPos = DraggedPanel.RectDraggedContainer.localPosition.x + velocity * 0.33f;

            float step = Mathf.Abs((GetStepUIPos(2) - GetStepUIPos(1)));

            for (int i = 0; i < 100; i++)
            {
                float stepA = GetStepUIPos(i + 1);
                float stepB = GetStepUIPos(i + 1 + 1);

                // Step positions fall by 800 as the number grows, so this picks the step whose
                // position lies within half a step of the target; with offset 0, a target of -2098
                // falls between -2400 and -1600 and gives step 1. A target outside the first 100
                // steps leaves check false and falls back to step 1.
                if (stepA + step * 0.5f > targetPos && stepB + step * 0.5f < targetPos)
                {
                    GoToStep(i + 1);
                    check = true;
                    break;
                }
            }

            if (!check)
            {
                GoToStep(1);
            }
        }

        public void GoToCurrentCareerStep()
        {
            int arrayIndex = 0;

            if (DraggedPanel.contents.Count > arrayIndex)
            {
                // The strip first jumps to its first element, then tweens to the step numbered by
                // the current competition's Order.
                DraggedPanel.GoToElement(DraggedPanel.contents[arrayIndex]);
            }

            int currentCompetitionId = Singleton<global::TdF.Player.PlayerProfile>.Instance.GetSeasonCurrentCompetitionId();
            int stepUINumber = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetitionStaticData(currentCompetitionId).Order;
            GoToStep(stepUINumber);
        }

        void GoToStep(int stepUINumber, bool faster = false)
        {
            Vector3 target = new Vector3(GetStepUIPos(stepUINumber),
                                         DraggedPanel.RectDraggedContainer.position.y,
                                         DraggedPanel.RectDraggedContainer.position.z);

            DraggedPanel.RectDraggedContainer.DOKill();
            // Only target.x is used, applied as a local x over 0.3 seconds when faster is set and
            // 0.5 otherwise; killing first stops an earlier tween from overriding this one.
            DraggedPanel.RectDraggedContainer.DOLocalMoveX(target.x, faster ? 0.3f : 0.5f);
        }

        float GetStepUIPos(int stepUINumber)
        {
            float cardWidth = 800;

            // Step n sits at -(n + 1.5) * 800 plus the offset, so step 1 is at -2000 + offset and
            // each later step is 800 further left.
            return -(stepUINumber + 2f - 0.5f) * cardWidth + careerStepOffset;
        }
    }
}
