using UnityEngine;

/// <summary>
/// A scene's one instance of T, which registers itself with SetSingleton.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T s_instance;

	public static T Get
	{
		get
		{
			return s_instance;
		}
	}

	protected void SetSingleton(T instance)
	{
		s_instance = instance;
	}
}

/// <summary>
/// Like Singleton, but the first Get makes a GameObject holding a T when none exists.
/// </summary>
public class SingletonAuto<T> : MonoBehaviour where T : MonoBehaviour
{
	static T s_instance;

	public static T Get
	{
		get
		{
			if (s_instance == null)
				s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
			return s_instance;
		}
	}
}
