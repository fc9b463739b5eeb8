/*
 * Shakes the transform it is attached to, through a single instance that the static Shake method
 * reaches. Shake adds intensity, kept in 0..1. Each LateUpdate undoes the previous frame's offset,
 * applies a new Perlin-noise offset and tilt scaled by intensity squared, and lowers intensity by
 * m_falloffSpeed per second.
 */
using UnityEngine;

public class ScreenShake2D : MonoBehaviour
{
	[SerializeField]
	float m_maxOffset = 1.0f;

	[SerializeField]
	float m_maxAngle = 0.0f;

	[SerializeField]
	float m_falloffSpeed = 1.0f;

	private static float SHAKE_SPEED = 30.0f;
	private static ScreenShake2D m_instance;

	private float m_intensityRatio;
	private Vector2 m_offset = Vector2.zero;
	private float m_angleOffset;

	public static void Shake( float intensity )
	{
		if ( m_instance == null )
		{
			return;
		}

		// Calls add up: two Shake(0.3) calls give 0.6, and the total is capped at 1.
		m_instance.m_intensityRatio = Mathf.Clamp01( m_instance.m_intensityRatio + intensity );
	}

	void Awake()
	{
		if (m_instance != null)
		{
			Debug.LogWarning("More than one screenshake component in scene");
		}

		m_instance = this;	
	}

	void LateUpdate()
	{
		// Only the shake's own offset from last frame is subtracted, so other changes to the
		// position are kept.
		transform.position -= ((Vector3)m_offset).WithZ(0.0f);

		if( m_maxAngle > 0.0f )
		{
			transform.eulerAngles = transform.eulerAngles.WithZ(transform.eulerAngles.z - m_angleOffset);
		}

		m_offset = Vector2.zero;
		m_angleOffset = 0.0f;

		// Squaring makes the shake weaker than the ratio alone: a ratio of 0.5 gives 0.25 of the
		// maximum offset.
		float magnitude = m_intensityRatio * m_intensityRatio;
		if (magnitude > 0.0f)
		{
			if( m_maxOffset > 0.0f )
			{
				m_offset.x = m_maxOffset * magnitude * GetShakePosition(0.0f);
				m_offset.y = m_maxOffset * magnitude * GetShakePosition(1.0f);
			}

			if( m_maxAngle > 0.0f )
			{
				m_angleOffset = m_maxAngle * magnitude * GetShakePosition(2.0f);
			}
		}

		transform.position += ((Vector3)m_offset).WithZ(0.0f);

		if( m_maxAngle > 0.0f )
		{
			transform.eulerAngles = transform.eulerAngles.WithZ(transform.eulerAngles.z + m_angleOffset);
		}

		m_intensityRatio -= m_falloffSpeed * Time.deltaTime;
		// The falloff stops at zero; Shake caps stacked calls at full strength.
		m_intensityRatio = Mathf.Clamp01( m_intensityRatio );
	}

	private static float GetShakePosition( float offset )
	{
		// Perlin output of about 0 to 1 is mapped to about -1 to 1. The y inputs 0, 1 and 2 give
		// separate x, y and angle channels, sampled at 30 times the clock.
		return 2.0f * (Mathf.PerlinNoise(Time.time * SHAKE_SPEED, offset) - 0.5f);
	}
}
