/*
 * A clip and loop flag that SystemAudio plays on request.
 */
using UnityEngine;

public class AudioCue : MonoBehaviour
{
	public AudioClip m_clip;
	public bool m_loop;

	public AudioSource Play()
	{
		return SystemAudio.Play(this);
	}
}
