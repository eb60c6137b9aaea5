using UnityEngine;

/// <summary>
/// A manager that lives once for the whole game. Instance finds the one a scene created or, on
/// first use, creates a GameObject holding it; either way it is kept across scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			// A destroyed instance compares equal to null, so a new one is looked up or made.
			if (_instance == null)
			{
				T[] found = FindObjectsOfType<T>();
				if (found != null && found.Length > 0)
				{
					_instance = found[0];
				}
				else
				{
					GameObject singleton = new GameObject(typeof(T).Name);
					_instance = singleton.AddComponent<T>();
				}
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
}
