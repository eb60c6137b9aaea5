/*
 * Waits for the delay, then launches up to maxParticles copies of the prefab toward the target,
 * spaced over one flight time. Each copy moves to the target and is destroyed when it arrives.
 */
using UnityEngine;

/// <summary>
/// Sends particles from this object to a target, one per unit of the amount up to a cap, after a
/// delay.
/// </summary>
public class GenericParticleFillEffect : MonoBehaviour
{
    [SerializeField] private GameObject particlePrefab;
    [SerializeField] private float delay;
    [SerializeField] private float flightTime = 0.6f;
    [SerializeField] private int maxParticles = 10;

    /// <summary>
    /// Negative means no override, so calling OverrideDelay with a negative value returns to the
    /// serialized delay.
    /// </summary>
    private float delayOverride = -1f;

    public float GetDelay()
    {
        return delayOverride >= 0f ? delayOverride : delay;
    }

    public void OverrideDelay(float newDelay)
    {
        delayOverride = newDelay;
    }

    public void StartAnimation(Transform target, int amount)
    {
        if (target == null || amount <= 0)
            return;
        // Example: an amount of 25 with maxParticles 10 sends 10 particles.
        StartCoroutine(Emit(target, Mathf.Min(amount, maxParticles)));
    }

    private System.Collections.IEnumerator Emit(Transform target, int count)
    {
        yield return new WaitForSeconds(GetDelay());
        for (int i = 0; i < count; i++)
        {
            if (particlePrefab == null || target == null)
                yield break;
            GameObject particle = Instantiate(particlePrefab, transform.position, Quaternion.identity, transform);
            StartCoroutine(Fly(particle.transform, target));
            // Spreads the launches over one flight time: 10 particles over 0.6 seconds leave one
            // every 0.06 seconds.
            yield return new WaitForSeconds(flightTime / count);
        }
    }

    private System.Collections.IEnumerator Fly(Transform particle, Transform target)
    {
        Vector3 start = particle.position;
        for (float t = 0f; t < flightTime; t += Time.deltaTime)
        {
            if (particle == null || target == null)
                yield break;
            // Moves toward the target's current position each frame, so a moving target is
            // followed.
            particle.position = Vector3.Lerp(start, target.position, t / flightTime);
            yield return null;
        }
        // Removed on arrival.
        if (particle != null)
            Destroy(particle.gameObject);
    }
}
