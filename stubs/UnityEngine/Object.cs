// Stand-in for the Unity engine: objects, components, coroutines and the player loop that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object
	{
		public string name;
		internal bool m_destroyed;

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) { return a is null || a.m_destroyed ? b is null || b.m_destroyed : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		/// <summary>
		/// Objects are only ended at the end of RunFrame, and only GameObjects are handled: a
		/// Component passed here becomes null there and throws, unlike Unity, which removes just
		/// that component.
		/// </summary>
		public static void Destroy(Object obj) { PlayerLoop.s_destroy.Add(obj); }

		/// <summary>
		/// Every instance field of the copied scripts is copied here, serialized or not, whereas
		/// Unity copies only serialized ones; and the copy's Awake waits for the next RunFrame,
		/// while Unity calls it during Instantiate.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			var map = new Dictionary<Object, Object>();
			Copy(original as GameObject ?? ((Component)(Object)original).gameObject, map);
			// Fields are copied as they are, but references into the copied hierarchy lead to their copies.
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					for (Type t = pair.Key.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
						foreach (FieldInfo field in t.GetFields(PlayerLoop.FLAGS | BindingFlags.DeclaredOnly))
						{
							object value = field.GetValue(pair.Key);
							field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object copy) ? copy : value);
						}
			return (T)map[original];
		}

		static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { m_active = source.m_active };
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			copy.transform.eulerAngles = source.transform.eulerAngles;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.m_components)
				if (!(c is Transform))
					map[c] = copy.Add((Component)Activator.CreateInstance(c.GetType()));
			foreach (Transform child in source.transform.m_children)
				Copy(child.gameObject, map).transform.parent = copy.transform;
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal bool m_active = true;
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			PlayerLoop.s_objects.Add(this);
		}

		public bool activeSelf { get { return m_active; } }
		internal bool activeInHierarchy { get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Only the flag changes here; Unity would also call OnEnable or OnDisable.
		/// </summary>
		public void SetActive(bool value) { m_active = value; }
		public T AddComponent<T>() where T : Component { return (T)Add((Component)Activator.CreateInstance(typeof(T))); }
		internal Component Add(Component c) { c.gameObject = this; m_components.Add(c); return c; }
		public T GetComponent<T>() where T : Component { return (T)m_components.Find(c => c is T); }

		/// <summary>
		/// A method that no component has is skipped silently here, where Unity by default logs an
		/// error for a missing receiver.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in m_components.ToArray())
			{
				MethodInfo method = c.GetType().GetMethod(methodName, PlayerLoop.FLAGS);
				method?.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value });
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

		public T GetComponentInChildren<T>() where T : Component
		{
			T found = GetComponent<T>();
			foreach (Transform child in transform.m_children)
				found = found ?? child.GetComponentInChildren<T>();
			return found;
		}
	}

	public class Transform : Component
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition, localScale = new Vector3(1, 1, 1), eulerAngles;

		public Transform parent
		{
			get { return m_parent; }
			set { m_parent?.m_children.Remove(this); m_parent = value; value?.m_children.Add(this); }
		}

		public Vector3 position
		{
			// World position is only the sum of the parents' local positions; parent rotation and
			// scale are ignored, unlike in Unity.
			get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent == null ? value : value - m_parent.position; }
		}

		public Transform Find(string childName) { return m_children.Find(c => c.gameObject.name == childName); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Rect rect { get { return new Rect { width = sizeDelta.x, height = sizeDelta.y }; } }
	}

	public class MonoBehaviour : Component
	{
		internal bool m_awake, m_started;
		internal List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)GetType().GetMethod(methodName, PlayerLoop.FLAGS).Invoke(this, null)); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { m_routine = routine };
			coroutine.Step();
			if (!coroutine.m_done)
				m_coroutines.Add(coroutine);
			return coroutine;
		}
	}

	public class Coroutine
	{
		internal IEnumerator m_routine;
		internal int m_frame;
		internal float m_time;
		internal bool m_endOfFrame, m_done;

		internal void Step()
		{
			m_done = !m_routine.MoveNext();
			m_endOfFrame = m_routine.Current is WaitForEndOfFrame;
			m_frame = PlayerLoop.s_frame + (m_endOfFrame && !PlayerLoop.s_endOfFrame ? 0 : 1);
			m_time = Time.time + ((m_routine.Current as WaitForSeconds)?.m_seconds ?? 0f);
		}
	}

	public class WaitForSeconds
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public class WaitForEndOfFrame { }

	/// <summary>The host's side of the engine: it runs one frame at a time with the keys it holds.</summary>
	public static class PlayerLoop
	{
		internal const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal static List<GameObject> s_objects = new List<GameObject>();
		internal static List<Object> s_destroy = new List<Object>();
		internal static int s_frame;
		internal static bool s_endOfFrame;
		static float s_fixedOwed;

		public static void RunFrame(float deltaTime, params KeyCode[] held)
		{
			Input.s_last = Input.s_held;
			Input.s_held = new HashSet<KeyCode>(held);
			Time.deltaTime = deltaTime;
			s_frame++;
			foreach (MonoBehaviour b in Live())
				if (!b.m_awake)
				{
					b.m_awake = true;
					Call(b, "Awake");
				}
			foreach (MonoBehaviour b in Live())
				if (!b.m_started)
				{
					b.m_started = true;
					Call(b, "Start");
				}
			for (s_fixedOwed += deltaTime; s_fixedOwed >= Time.fixedDeltaTime; s_fixedOwed -= Time.fixedDeltaTime)
				foreach (MonoBehaviour b in Live())
					Call(b, "FixedUpdate");
			foreach (MonoBehaviour b in Live())
				Call(b, "Update");
			Resume(false);
			foreach (MonoBehaviour b in Live())
				Call(b, "LateUpdate");
			Resume(true);
			foreach (Object o in s_destroy)
				End(o as GameObject);
			s_destroy.Clear();
			Time.time += deltaTime;
		}

		/// <summary>Ends every object of the scene.</summary>
		public static void Clear()
		{
			foreach (GameObject o in s_objects.ToArray())
				End(o);
			SceneManagement.SceneManager.loadedScene = null;
		}

		static List<MonoBehaviour> Live()
		{
			var live = new List<MonoBehaviour>();
			foreach (GameObject o in s_objects)
				if (o.activeInHierarchy)
					foreach (Component c in o.m_components)
						if (c is MonoBehaviour b)
							live.Add(b);
			return live;
		}

		static void Call(MonoBehaviour b, string method)
		{
			if (b != null)
				b.GetType().GetMethod(method, FLAGS)?.Invoke(b, null);
		}

		static void Resume(bool endOfFrame)
		{
			s_endOfFrame = endOfFrame;
			foreach (MonoBehaviour b in Live())
				foreach (Coroutine c in b.m_coroutines.ToArray())
					if (b != null && c.m_endOfFrame == endOfFrame && s_frame >= c.m_frame && Time.time >= c.m_time)
					{
						c.Step();
						if (c.m_done)
							b.m_coroutines.Remove(c);
					}
			s_endOfFrame = false;
		}

		static void End(GameObject o)
		{
			o.m_destroyed = true;
			s_objects.Remove(o);
			foreach (Component c in o.m_components)
				c.m_destroyed = true;
			foreach (Transform child in o.transform.m_children.ToArray())
				End(child.gameObject);
			o.transform.parent = null;
		}
	}
}
