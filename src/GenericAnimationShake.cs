/*
 * Swings the object left and right along a sine wave while enabled, and puts it back when
 * disabled.
 */
using UnityEngine;

/// <summary>
/// Shakes its transform around its start position while enabled.
/// </summary>
public class GenericAnimationShake : MonoBehaviour
{
    [SerializeField] private float amplitude = 5f;
    [SerializeField] private float frequency = 20f;

    private Vector3 startPosition;
    private float timer;

    private void OnEnable()
    {
        // Taken again on each enable and restored in OnDisable, so repeated enabling does not
        // drift.
        startPosition = transform.localPosition;
        timer = 0f;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        // Example: with frequency 20, one swing back and forth takes about 0.31 seconds and
        // reaches 5 units to each side.
        transform.localPosition = startPosition + new Vector3(Mathf.Sin(timer * frequency) * amplitude, 0f, 0f);
    }

    private void OnDisable()
    {
        transform.localPosition = startPosition;
    }
}
