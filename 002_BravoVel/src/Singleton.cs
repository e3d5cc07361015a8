/*
 * MonoBehaviour base whose Instance lazily finds and caches the first loaded T, logging an error
 * and returning null if none exists.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T instance;

	public static T Instance
	{
		get
		{
			if (Singleton<T>.instance == null)
			{
				Singleton<T>.instance = (T)UnityEngine.Object.FindObjectOfType(typeof(T));
				if (Singleton<T>.instance == null)
				{
					Debug.LogError("An instance of " + typeof(T)?.ToString() + " is needed in the scene, but there is none.");
				}
			}
			return Singleton<T>.instance;
		}
	}
}
