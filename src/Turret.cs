using UnityEngine;

/// <summary>
/// One per arrow key: fires at the enemy that the letter typed on its key targets.
/// </summary>
public class Turret : MonoBehaviour
{
	[SerializeField]
	Color m_color = Color.white;

	[SerializeField]
	float m_fireInterval = 0.5f;

	[SerializeField]
	float m_damage = 5f;

	[SerializeField]
	float m_shakeIntensity = 0.3f;

	[SerializeField]
	AudioCue m_soundFire;

	Enemy m_target;
	float m_fireTimer;

	public Color GetColor()
	{
		return m_color;
	}

	public void TargetEnemy(Enemy enemy)
	{
		int id = Singleton<Game>.Get.GetTurrets().IndexOf(this);
		if (m_target != null && m_target != enemy)
			m_target.OnUntargeted(id);
		if (enemy != m_target)
			m_fireTimer = 0f;
		if (enemy != null)
			enemy.OnTargeted(id);
		m_target = enemy;
	}

	void Update()
	{
		if (m_target == null || Singleton<Game>.Get.GetGameOver())
			return;
		if (m_target.IsDead())
		{
			m_target = null;
			return;
		}

		// The first shot comes at once, then one every m_fireInterval seconds.
		m_fireTimer -= Time.deltaTime;
		if (m_fireTimer > 0f)
			return;
		m_fireTimer = m_fireInterval;
		m_target.ReceiveAttack(m_damage);
		m_soundFire.Play();
		ScreenShake2D.Shake(m_shakeIntensity);
	}
}
