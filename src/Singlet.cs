using UnityEngine;

/// <summary>
/// Base of the components that live once in the game. Singlet&lt;T&gt;.Instance returns the live T,
/// found in the loaded objects, or made on a new GameObject named after T when there is none.
/// IsReady tells whether a live T exists without making one. T can be any MonoBehaviour, so
/// Singlet&lt;X&gt;.Instance works too for an X that does not derive from Singlet.
/// </summary>
public class Singlet<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			// A destroyed instance compares equal to null, so a new one is looked up after a
			// scene change.
			if (instance == null)
			{
				instance = FindObjectOfType<T>();

				if (instance == null)
				{
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}

			return instance;
		}
	}

	public static bool IsReady()
	{
		if (instance == null)
		{
			instance = FindObjectOfType<T>();
		}

		return instance != null;
	}
}
