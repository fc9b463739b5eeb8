/*
 * Drives one enemy that walks left until it reaches its own stopping point near the turrets, then
 * keeps lowering morale through Game.AttackMorale. Its target string's first character is the
 * letter the player keys in Morse to aim at it, and turrets call OnTargeted and ReceiveAttack on
 * it. Health drives a two-part health bar, sized in Start and resized on each hit. When health
 * reaches zero, DeathCoroutine hides the visuals, waits one second, reports to Waves and destroys
 * the object. During that second the dead flag blocks movement, attacks and further damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MonoBehaviour
{
    [SerializeField]
    AnimationClip m_idle;

    [SerializeField]
    AnimationClip m_walk;

    [SerializeField]
    AnimationClip m_attack;

    [SerializeField]
    float m_health = 100f;

    [SerializeField]
    float m_speed = 0.05f;

    [SerializeField]
    float m_attackRate = 2f;

    [SerializeField]
    float m_attackDamage = 20f;

    [SerializeField]
    TextMesh m_textLetter;

    [SerializeField]
    TextMesh m_textMorse;

    Vector2 m_direction;
    /// <summary>
    /// Holds '0' until SetTargetString runs. '0' is also what Game.CalcLetter returns for no match,
    /// and EndLetter never searches for it, so an enemy without a target string can't be picked by
    /// keying.
    /// </summary>
    char m_nextLetter = '0';
    float m_speedMultiplier = 1f;
    float m_maxHealth = 100f;
    string m_targetString;
    bool dead = false;
    /// <summary>
    /// Starts at zero, so the first attack lands on the first fixed step after the enemy reaches
    /// its stopping point.
    /// </summary>
    float m_timeTillNextAttack;
    float m_randomDistanceToTurrets; //randomly varies where each enemy stops in front of the turrets

    [SerializeField]
    AudioCue m_deathSquelch;

    [SerializeField]
    AudioCue m_spawnSplash;

    [SerializeField]
    ParticleSystem m_gibs;

    Transform m_healthBarFront;

    /// <summary>
    /// Set through SetEndPosX. The enemy stops once its x is at or below this value plus
    /// m_randomDistanceToTurrets.
    /// </summary>
    float m_endPosX;

    public enum eEnemyType
    {
        type1,
        type2
    }

    public void OnTargeted(int turretId)
    {
        StartCoroutine(CoroutineOnTargeted(turretId));
    }

    public void OnUntargeted(int turretId)
    {

    }

    public void SetShowMorse(bool show)
    {
        m_textMorse.gameObject.SetActive(show);
    }

    public void SetEndPosX(float endPos)
    {
        m_endPosX = endPos;
    }

    /// <summary>
    /// Gives three pulses, each 0.07 s enlarged in the turret's colour and then 0.07 s normal and
    /// white, 0.42 s in total. That matches the tint flash, whose duration is 0.14*3 at rate 0.14.
    /// turretId indexes Game's turret list.
    /// </summary>
    IEnumerator CoroutineOnTargeted(int turretId)
    {
        //pulse colour flash
        GetComponentInChildren<SpriteTinter>().StartFlash(new SpriteTinter.FlashTintData() { m_colour = Singleton<Game>.Get.GetTurrets()[turretId].GetColor(), m_duration = 0.14f*3f, m_rate = 0.14f });
        for (int i = 0; i < 3; i++)
        {
            m_textLetter.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            m_textLetter.color = Singleton<Game>.Get.GetTurrets()[turretId].GetColor();
            yield return new WaitForSeconds(0.07f);
            m_textLetter.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            m_textLetter.color = Color.white;
            yield return new WaitForSeconds(0.07f);
        }
    }


    void Start()
    {
        m_maxHealth = m_health;
        m_direction = new Vector2(-1, 0f);
        m_randomDistanceToTurrets = Random.Range(0f, 0.4f);
        GetComponentInChildren<PowerTools.SpriteAnim>().Play(m_walk);
        if (m_spawnSplash != null)
            m_spawnSplash.Play();

        // The width per health point shrinks as max health grows. InverseLerp clamps to 0..1, so a
        // max of 5 or less gives 4, 12.5 gives 3, and 20 or more gives 2. A max of 100 therefore
        // gives a back bar of 200 scale units.
        float xscale = Mathf.Lerp(4f, 2f, Mathf.InverseLerp(5f, 20f, m_maxHealth));
        Transform healthBar = transform.Find("HealthBar");
        if (healthBar != null)
        {
            Transform healthBack = healthBar.Find("HealthBack");
            if (healthBack != null)
                healthBack.localScale = healthBack.localScale.WithX(m_maxHealth * xscale);

            m_healthBarFront = healthBar.Find("HealthFront");
            if (m_healthBarFront != null)
            {
                m_healthBarFront.localScale = m_healthBarFront.localScale.WithX(m_health * xscale);
                // The offset is zero at full health and moves left by 0.01*xscale per lost point.
                // With max 20, health 10 and xscale 2 it is -0.2.
                m_healthBarFront.localPosition = new Vector3((-m_maxHealth + m_health) * xscale * 0.01f, 0, 0);
            }
        }
    }

    void FixedUpdate()
    {
        // Enemies freeze in place once Game reports victory or defeat.
        if (Singleton<Game>.Get.GetGameOver())
            return;

        if (transform.position.x > m_endPosX + m_randomDistanceToTurrets )
        {
            if (!dead)
            {
                //walk to left of screen
                Vector2 position = transform.position + ((Vector3)m_direction * m_speed * m_speedMultiplier);
                // Movement is a fixed distance per physics step, not per second: with m_speed 0.05
                // and multiplier 1 the enemy moves 0.05 units left each FixedUpdate.
                transform.position = position;
            }
        }
        else if (!dead)
        {
            //attack
            if (m_timeTillNextAttack > 0)
                m_timeTillNextAttack -= Time.fixedDeltaTime;
            else
            {
                // Reached when the countdown is at or below zero. Resetting it to m_attackRate
                // gives one hit of m_attackDamage about every m_attackRate seconds, which is 20
                // morale every 2 s with the defaults.
                GetComponentInChildren<PowerTools.SpriteAnim>().Play(m_attack);
                Singleton<Game>.Get.AttackMorale(m_attackDamage);
                m_timeTillNextAttack = m_attackRate;
            }
        }
    }

    public void SetTargetString(string targetString)
    {
        if (string.IsNullOrEmpty(targetString))
            return; //this should never happen normally.

        m_targetString = targetString;
        // Only the first character is the keyed target. The letter label shows the whole string,
        // and the Morse label shows the code for that first letter.
        m_nextLetter = m_targetString[0];
        m_textLetter.text = m_targetString;
        m_textMorse.text = Game.LetterToMorseString(GetNextTargetLetter());
    }

    public string GetTargetString()
    {
        return m_targetString;
    }

    public char GetNextTargetLetter()
    {
        return m_nextLetter;
    }

    public void ReceiveAttack(float damageAmount)
    {
        if (!dead)
        {
            //flash
            GetComponentInChildren<SpriteTinter>().AddTint(Singleton<Game>.Get.m_colorHitFlash, 0.1f);
            // The bar math from Start is repeated with the current health, so the front bar
            // shrinks with each hit.
            m_health -= damageAmount;
            if (m_healthBarFront != null)
            {
                float xscale = Mathf.Lerp(4f, 2f, Mathf.InverseLerp(5f, 20f, m_maxHealth));
                m_healthBarFront.localScale = m_healthBarFront.localScale.WithX(m_health * xscale);
                m_healthBarFront.localPosition = new Vector3((-m_maxHealth + m_health) * xscale * 0.01f, 0, 0);
            }
            if (m_health <= 0)
            {
                // The coroutine is started by name. StartCoroutine runs it up to its first yield,
                // so dead is already set on return and later hits can't start it again.
                StartCoroutine("DeathCoroutine");
            }
        }
    }

    IEnumerator DeathCoroutine()
    {
        m_deathSquelch.Play();
		dead = true;
        GetComponentInChildren<SpriteRenderer>().enabled = false;
        m_textLetter.gameObject.SetActive(false);
        m_textMorse.gameObject.SetActive(false);
        if (m_healthBarFront != null)
            m_healthBarFront.parent.gameObject.SetActive(false);
        if (m_gibs != null)
            m_gibs.Play();
        else
            Debug.Log("no gibs");
        // The one-second wait lets the squelch sound and gibs play before Destroy removes the
        // object.
        yield return new WaitForSeconds(1);
        // Waves is told while this object still exists, before Destroy.
        Singleton<Waves>.Get.OnEnemyKilled(this);
        Destroy(gameObject);
        yield return null;
    }

	public bool IsDead()
	{
		return dead;
	}

    // Animation Events
    void AnimSetSpeed(float multiplier)
    {
        // Scales the per-step movement in FixedUpdate. Nothing else here changes the multiplier
        // from 1.
        m_speedMultiplier = multiplier;
    }

    void AnimReturnToIdle()
    {
        // Replaces whatever clip is playing with m_idle when an animation event calls it by name.
        GetComponentInChildren<PowerTools.SpriteAnim>().Play(m_idle);
    }
}
