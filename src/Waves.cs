/*
 * Spawns enemies as prefab copies on a timer and decides victory. Start runs one coroutine that,
 * for each wave, waits m_timeBetweenWaves, then copies the prefab for each listed type at the
 * spawn point, gives it a letter from Game, its end line and the wave's morse flag, and adds it to
 * the alive list, pausing m_spawnInterval after each. Killed enemies leave the list through
 * OnEnemyKilled, and victory comes once everything is spawned and the list is empty, whichever
 * happens last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the enemies wave by wave and keeps the list of those alive; clearing the last wave wins.
/// </summary>
public class Waves : Singleton<Waves>
{
	[System.Serializable]
	public class Wave
	{
		public List<Enemy.eEnemyType> m_enemies = new List<Enemy.eEnemyType>();
		public float m_spawnInterval = 2f;
		public bool m_showMorse;
	}

	/// <summary>
	/// One prefab per Enemy.eEnemyType, in its order.
	/// </summary>
	[SerializeField]
	List<Enemy> m_enemyPrefabs = new List<Enemy>();

	[SerializeField]
	List<Wave> m_waves = new List<Wave>();

	[SerializeField]
	Transform m_spawnPoint;

	[SerializeField]
	float m_endPosX = -3f;

	[SerializeField]
	float m_timeBetweenWaves = 3f;

	List<Enemy> m_enemies = new List<Enemy>();
	bool m_allSpawned = false;

	public List<Enemy> GetEnemies()
	{
		return m_enemies;
	}

	public void OnEnemyKilled(Enemy enemy)
	{
		m_enemies.Remove(enemy);
		CheckVictory();
	}

	void Awake()
	{
		SetSingleton(this);
	}

	void Start()
	{
		StartCoroutine(SpawnCoroutine());
	}

	IEnumerator SpawnCoroutine()
	{
		foreach (Wave wave in m_waves)
		{
			yield return new WaitForSeconds(m_timeBetweenWaves);
			foreach (Enemy.eEnemyType type in wave.m_enemies)
			{
				// A game over ends spawning for good, so m_allSpawned stays false and victory
				// cannot follow.
				if (Singleton<Game>.Get.GetGameOver())
					yield break;
				Enemy enemy = Instantiate(m_enemyPrefabs[(int)type]);
				enemy.transform.position = m_spawnPoint.position;
				enemy.SetTargetString(Singleton<Game>.Get.GetEnemyLetter().ToString());
				enemy.SetEndPosX(m_endPosX);
				enemy.SetShowMorse(wave.m_showMorse);
				m_enemies.Add(enemy);
				yield return new WaitForSeconds(wave.m_spawnInterval);
			}
		}
		m_allSpawned = true;
		CheckVictory();
	}

	void CheckVictory()
	{
		if (m_allSpawned && m_enemies.Count == 0 && !Singleton<Game>.Get.GetGameOver())
			Singleton<Game>.Get.OnVictory();
	}
}
