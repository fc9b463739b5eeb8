// Stand-in for the Unity engine: the built-in components and assets, the UI and scene loading.
// There is no renderer and no sound device: sprites and clips are blank, and audio prints a line.
using System;

namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text;
		public Color color = Color.white;
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public bool enabled = true;
		public Color color = Color.white;
	}

	public class Sprite : Object { }

	public class AnimationClip : Object
	{
		public float length;
		public bool isLooping;
		public AnimationEvent[] events = new AnimationEvent[0];
	}

	public class AnimationEvent
	{
		public float time, floatParameter;
		public string functionName;
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
		public bool loop;
		bool m_playing, m_paused;
		float m_end, m_left;

		// A clip that does not loop ends once its length has passed in game time.
		public bool isPlaying { get { return m_playing && !m_paused && (loop || Time.time < m_end); } }
		public void Play() { Print("play"); m_playing = true; m_paused = false; m_end = Time.time + clip.length; }
		public void Stop() { Print("stop"); m_playing = false; }
		public void Pause() { Print("pause"); m_left = m_paused ? m_left : m_end - Time.time; m_paused = true; }
		public void UnPause() { Print("unpause"); m_end = m_paused ? Time.time + m_left : m_end; m_paused = false; }
		void Print(string action) { Console.WriteLine("audio: " + action + " " + clip.name); }
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text;
	}

	public class Image : Component { }
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>The scene last asked for, which the host reads; the scene itself is not part of these sources.</summary>
		public static string loadedScene;

		public static void LoadScene(string sceneName)
		{
			PlayerLoop.Clear();
			loadedScene = sceneName;
		}
	}
}
