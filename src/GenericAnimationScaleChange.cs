using UnityEngine;

/// <summary>
/// Scales its transform from one scale to another after a delay, optionally back and forth;
/// Restart plays it again.
/// </summary>
public class GenericAnimationScaleChange : MonoBehaviour
{
    [SerializeField] private Vector3 fromScale = Vector3.zero;
    [SerializeField] private Vector3 toScale = Vector3.one;
    [SerializeField] private float duration = 0.3f;
    [SerializeField] private float delay;
    [SerializeField] private bool pingPong;

    private float timer;

    private void OnEnable()
    {
        Restart();
    }

    public void Restart()
    {
        timer = -delay;
        transform.localScale = fromScale;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer < 0f)
            return;
        float t = duration > 0f ? timer / duration : 1f;
        t = pingPong ? Mathf.PingPong(t, 1f) : Mathf.Clamp01(t);
        transform.localScale = Vector3.Lerp(fromScale, toScale, t);
    }
}
