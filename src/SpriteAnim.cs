using UnityEngine;

namespace PowerTools
{
	/// <summary>
	/// Plays an AnimationClip and sends its animation events to the GameObject as they are passed.
	/// </summary>
	public class SpriteAnim : MonoBehaviour
	{
		AnimationClip m_clip;
		float m_time;

		public void Play(AnimationClip clip)
		{
			m_clip = clip;
			m_time = 0f;
		}

		void Update()
		{
			AnimationClip clip = m_clip;
			if (clip == null)
				return;
			float from = m_time;
			m_time += Time.deltaTime;
			bool end = m_time >= clip.length;
			foreach (AnimationEvent animEvent in clip.events)
			{
				// An event may play another clip, which ends this one.
				if (m_clip == clip && animEvent.time >= from && (end || animEvent.time < m_time))
					gameObject.SendMessage(animEvent.functionName, animEvent.floatParameter);
			}
			if (m_clip == clip && end)
			{
				m_time = 0f;
				if (!clip.isLooping)
					m_clip = null;
			}
		}
	}
}
