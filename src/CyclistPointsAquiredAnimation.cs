/*
 * Pops up a "+N PTS" label, its shadow and a jersey icon when a cyclist gains points, then fades
 * all three on a shared timer. Show picks the jersey from the gate type and the current
 * competition rules, writes the text, restarts the move animation and arms a 1.9 second timer.
 * Update then drives one alpha for all three elements from that timer and hides them when it runs
 * out. Start hides them, so nothing shows before the first Show.
 */
using System;
using UnityEngine;

public class CyclistPointsAquiredAnimation : MonoBehaviour
{
    public TextMesh PointsLabel;
    public TextMesh PointsLabelShadow;
    public SpriteRenderer JerseySprite;
    public Sprite SprintJersey;
    public Sprite SprintItalyJersey;
    public Sprite MountainTdFJersey;
    public Sprite MountainLVJersey;
    public Sprite MountainItalyJersey;

    /// <summary>
    /// Seconds left in the current popup. Zero or less means idle, and Update does nothing until
    /// Show sets it to 1.9.
    /// </summary>
    private float animationTimer;

    public Animation MoveAnimation;

    void Start()
    {
        PointsLabel.gameObject.SetActive(false);
        PointsLabelShadow.gameObject.SetActive(false);
        JerseySprite.gameObject.SetActive(false);
    }

    void Update()
    {
        if (animationTimer > 0)
        {
            animationTimer -= Time.deltaTime;

            // The value rises while more than 1 s remains and falls after that. From 1.9 it climbs
            // 2.5 per second and reaches 1 at 1.5 s left (0.4 × 2.5). The second piece starts at 3
            // and comes back down to 1 only at about 0.33 s left, so the value is above 1 in
            // between and drops to 0 over the last third of a second.
            float alpha = animationTimer > 1f ? (1.9f - animationTimer) * 2.5f : animationTimer * 3f;
            PointsLabel.color = new Color(PointsLabel.color.r, PointsLabel.color.g, PointsLabel.color.b, alpha);
            PointsLabelShadow.color = new Color(PointsLabelShadow.color.r, PointsLabelShadow.color.g, PointsLabelShadow.color.b, alpha);
            JerseySprite.color = new Color(JerseySprite.color.r, JerseySprite.color.g, JerseySprite.color.b, alpha);

            if (animationTimer <= 0)
            {
                PointsLabel.gameObject.SetActive(false);
                PointsLabelShadow.gameObject.SetActive(false);
                JerseySprite.gameObject.SetActive(false);
            }
        }
    }

    public void Show(EtapeGateType gateType, Int32 pointsAquired)
    {
        // Zero or negative points show nothing and leave any running popup as it is.
        if (pointsAquired > 0)
        {
            PointsLabel.gameObject.SetActive(true);
            PointsLabelShadow.gameObject.SetActive(true);
            JerseySprite.gameObject.SetActive(true);

            // Gate types not listed here keep whichever jersey sprite was set last.
            switch (gateType)
            {
                case EtapeGateType.GATE_TYPE_FINISH_LINE:
                case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
                    JerseySprite.sprite = GameplayController.Instance.CompetitionType == CompetitionType.ITALY_RULES_COMPETITION ? SprintItalyJersey : SprintJersey;
                    break;
                case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
                    JerseySprite.sprite = GameplayController.Instance.CompetitionType == CompetitionType.ITALY_RULES_COMPETITION ? MountainItalyJersey : GameplayController.Instance.CompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? MountainLVJersey : MountainTdFJersey;
                    break;
            }

            PointsLabel.text = PointsLabelShadow.text = "+" + pointsAquired.ToString() + " PTS";

            // Rewinding before Play restarts the move from its first frame, even if an earlier
            // popup is still moving.
            MoveAnimation.Rewind();
            MoveAnimation.Play();
            // Alpha starts at 0, which matches the ramp's value at 1.9, so the first frame does
            // not show the elements at full opacity.
            PointsLabel.color = new Color(PointsLabel.color.r, PointsLabel.color.g, PointsLabel.color.b, 0);
            PointsLabelShadow.color = new Color(PointsLabelShadow.color.r, PointsLabelShadow.color.g, PointsLabelShadow.color.b, 0);
            JerseySprite.color = new Color(JerseySprite.color.r, JerseySprite.color.g, JerseySprite.color.b, 0);

            animationTimer = 1.9f;
        }
    }
}
