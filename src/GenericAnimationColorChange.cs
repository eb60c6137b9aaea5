using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blends the colour of a graphic from one colour to another after a delay; Restart plays it again.
/// </summary>
public class GenericAnimationColorChange : MonoBehaviour
{
    [SerializeField] private Graphic target;
    [SerializeField] private Color fromColor = new Color(1f, 1f, 1f, 0f);
    [SerializeField] private Color toColor = Color.white;
    [SerializeField] private float duration = 0.3f;
    public float delay;

    private float timer;

    private void OnEnable()
    {
        Restart();
    }

    public void Restart()
    {
        timer = -delay;
        Apply(0f);
    }

    private void Update()
    {
        timer += Time.deltaTime;
        Apply(duration > 0f ? Mathf.Clamp01(timer / duration) : 1f);
    }

    private void Apply(float t)
    {
        if (target != null)
            target.color = Color.Lerp(fromColor, toColor, t);
    }
}
