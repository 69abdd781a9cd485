using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's message hub. An observer registers a notification name; PostNotification then
/// calls the observer's method of that name (public or not), passing the Notification when the
/// method takes one parameter and nothing when it takes none. An observer without such a method
/// is skipped, and observers destroyed since they registered are dropped. The default center
/// lives on its own GameObject that survives scene loads; GameState clears it when it leaves a
/// level or the menu.
/// </summary>
public class NotificationCenter : MonoBehaviour
{
	private static NotificationCenter defaultCenter;

	private static Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

	private Dictionary<string, List<Component>> observers = new Dictionary<string, List<Component>>();

	public static NotificationCenter DefaultCenter
	{
		get
		{
			if (!IsReady())
			{
				GameObject go = new GameObject("Default Notification Center");
				defaultCenter = go.AddComponent<NotificationCenter>();
				DontDestroyOnLoad(go);
			}

			return defaultCenter;
		}
	}

	/// <summary>
	/// True while a default center exists; it does not make one, so it is safe while the game
	/// shuts down.
	/// </summary>
	public static bool IsReady()
	{
		return defaultCenter != null;
	}

	public void AddObserver(Component observer, string name)
	{
		if (observer == null || string.IsNullOrEmpty(name))
		{
			return;
		}

		List<Component> list;

		if (!observers.TryGetValue(name, out list))
		{
			list = new List<Component>();
			observers.Add(name, list);
		}

		if (!list.Contains(observer))
		{
			list.Add(observer);
		}
	}

	public void RemoveObserver(Component observer, string name)
	{
		List<Component> list;

		if (name != null && observers.TryGetValue(name, out list))
		{
			list.Remove(observer);
		}
	}

	public bool IsObserving(Component observer, string name)
	{
		List<Component> list;

		return name != null && observers.TryGetValue(name, out list) && list.Contains(observer);
	}

	public void Clear()
	{
		observers.Clear();
	}

	public void PostNotification(Component sender, string name)
	{
		PostNotification(new Notification(sender, name));
	}

	public void PostNotification(Component sender, string name, Hashtable data)
	{
		PostNotification(new Notification(sender, name, data));
	}

	private void PostNotification(Notification notification)
	{
		List<Component> list;

		if (notification.name == null || !observers.TryGetValue(notification.name, out list))
		{
			return;
		}

		// Observers may add or remove observers while they are called, so a copy is walked; one
		// removed by an earlier observer of this post is not called.
		Component[] current = list.ToArray();

		for (int i = 0; i < current.Length; i++)
		{
			Component observer = current[i];

			if (observer == null)
			{
				list.RemoveAll(o => ReferenceEquals(o, observer));
				continue;
			}

			if (!list.Contains(observer))
			{
				continue;
			}

			MethodInfo method = FindMethod(observer.GetType(), notification.name);

			if (method == null)
			{
				continue;
			}

			object[] args = method.GetParameters().Length == 1 ? new object[] { notification } : null;

			try
			{
				method.Invoke(observer, args);
			}
			catch (TargetInvocationException e)
			{
				// As for any script error, the exception is logged and the other observers still
				// get the notification.
				Debug.LogException(e.InnerException != null ? e.InnerException : e);
			}
		}
	}

	/// <summary>
	/// The instance method of that name declared on the type or a base type, taking a Notification
	/// or nothing; the one-parameter form wins when both exist.
	/// </summary>
	private static MethodInfo FindMethod(Type type, string name)
	{
		KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
		MethodInfo found;

		if (methodCache.TryGetValue(key, out found))
		{
			return found;
		}

		for (Type t = type; t != null && found == null; t = t.BaseType)
		{
			MethodInfo withoutArgument = null;

			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != name)
				{
					continue;
				}

				ParameterInfo[] parameters = m.GetParameters();

				if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(typeof(Notification)))
				{
					found = m;
					break;
				}

				if (parameters.Length == 0)
				{
					withoutArgument = m;
				}
			}

			if (found == null)
			{
				found = withoutArgument;
			}
		}

		methodCache[key] = found;
		return found;
	}
}
