/// <summary>
/// Singleton for behaviours that run coroutines for plain classes; found or created on first use
/// like every Singleton.
/// </summary>
public class MonobehaviourSingleton<T> : Singleton<T> where T : UnityEngine.MonoBehaviour
{
}
