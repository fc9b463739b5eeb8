using UnityEngine;

/// <summary>
/// Flashes or tints the SpriteRenderer on its GameObject for a while, then gives it back its colour.
/// </summary>
public class SpriteTinter : MonoBehaviour
{
	public class FlashTintData
	{
		public Color m_colour;
		public float m_duration;
		public float m_rate;
	}

	SpriteRenderer m_renderer;
	Color m_normalColour;
	FlashTintData m_flash;
	float m_flashTime;
	Color m_tint;
	float m_tintTime;

	void Awake()
	{
		m_renderer = GetComponent<SpriteRenderer>();
		m_normalColour = m_renderer.color;
	}

	public void StartFlash(FlashTintData data)
	{
		m_flash = data;
		m_flashTime = 0f;
	}

	public void AddTint(Color colour, float duration)
	{
		m_tint = colour;
		m_tintTime = duration;
	}

	void Update()
	{
		Color colour = m_normalColour;
		// The flash shows its colour for the first m_rate seconds, then the normal colour, and so on.
		if (m_flash != null && m_flashTime < m_flash.m_duration && (int)(m_flashTime / m_flash.m_rate) % 2 == 0)
			colour = m_flash.m_colour;
		if (m_tintTime > 0f)
			colour = m_tint;
		m_renderer.color = colour;
		m_flashTime += Time.deltaTime;
		m_tintTime -= Time.deltaTime;
	}
}
