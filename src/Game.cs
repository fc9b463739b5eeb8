/*
 * Reads the three arrow keys as three Morse telegraph keys, each tied by index to one turret in
 * m_turrets. Update polls the keys through UpdateKeys, which times each press: a hold of at least
 * m_dashTime is a dash, anything shorter is a dot. A gap of m_endLetterTime ends the letter, and
 * EndLetter matches the sequence against MORSE and aims the current key's turret at the first
 * enemy whose next letter matches. A sequence that can no longer form a code starts m_failTimer,
 * which blocks input until it runs out. The class also tracks morale lost to enemy attacks, shows
 * the victory or defeat screens, and returns to the title scene once the closing dialog ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Game : Singleton<Game>
{

    /// <summary>
    /// LETTER, eLetter, MORSE and LETTER_WEIGHTS are parallel by position: index 0 is A and index
    /// 25 is Z.
    /// </summary>
    public readonly static char[] LETTER = {
            'A',
            'B',
            'C',
            'D',
            'E',
            'F',
            'G',
            'H',
            'I',
            'J',
            'K',
            'L',
            'M',
            'N',
            'O',
            'P',
            'Q',
            'R',
            'S',
            'T',
            'U',
            'V',
            'W',
            'X',
            'Y',
            'Z'
        };

    enum eLetter
    {
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z
    };

    /// <summary>
    /// Relative chances for GetEnemyLetter, lined up with LETTER by position. As a public field on
    /// a MonoBehaviour it is serialized by Unity, so values set in the inspector replace these.
    /// </summary>
    public List<float> LETTER_WEIGHTS = new List<float> { 8,
            1,
            3,
            4,
            13,
            2,
            2,
            6,
            7,
            0.15f,
            1,
            4,
            2,
            7,
            8,
            2,
            0.1f,
            6,
            6,
            10,
            3,
            1,
            2,
            0.15f,
            2,
            0.1f
        };

    readonly static char CHARDOT = '•';
    readonly static char CHARDASH = '−';

    /// <summary>
    /// A keyed sequence stores false for a dot and true for a dash, the same encoding MORSE uses.
    /// </summary>
    readonly static bool DOT = false;
    readonly static bool DASH = true;
    readonly static bool[][] MORSE = new bool[][]{
        new bool[]{ DOT, DASH },                    //A
        new bool[]{ DASH, DOT, DOT, DOT },          //B
        new bool[]{ DASH, DOT, DASH, DOT },         //C
        new bool[]{ DASH, DOT, DOT },               //D
        new bool[]{ DOT },                          //E
        new bool[]{ DOT, DOT, DASH, DOT },          //F
        new bool[]{ DASH, DASH, DOT },              //G
        new bool[]{ DOT, DOT, DOT, DOT},            //H
        new bool[]{ DOT, DOT },                     //I
        new bool[]{ DOT, DASH, DASH, DASH },        //J
        new bool[]{ DASH, DOT, DASH },              //K
        new bool[]{ DOT, DASH, DOT, DOT },          //L
        new bool[]{ DASH, DASH },                   //M
        new bool[]{ DASH, DOT },                    //N
        new bool[]{ DASH, DASH, DASH },             //O
        new bool[]{ DOT, DASH, DASH, DOT },         //P
        new bool[]{ DASH, DASH, DOT, DASH },        //Q
        new bool[]{ DOT, DASH, DOT },               //R
        new bool[]{ DOT, DOT, DOT },                //S
        new bool[]{ DASH },                         //T
        new bool[]{ DOT, DOT, DASH },               //U
        new bool[]{ DOT, DOT, DOT, DASH },          //V
        new bool[]{ DOT, DASH, DASH },              //W
        new bool[]{ DASH, DOT, DOT, DASH },         //X
        new bool[]{ DASH, DOT, DASH, DASH },        //Y
        new bool[]{ DASH, DASH, DOT, DOT }          //Z
    };

    [SerializeField]
    float m_dashTime = 0.3f;

    [SerializeField]
    float m_endLetterTime = 0.3f;

    [SerializeField]
    float m_failTime = 0.3f;


    //telegraph
    [SerializeField]
    TextMesh m_textMorseDisplay;

    [SerializeField]
    TextMesh m_textLetterDisplay;

    /// <summary>
    /// Index 0, 1 or 2 of the key being keyed. It picks both the arrow key, through KeyToKeycode,
    /// and the turret that receives the target.
    /// </summary>
    int m_currentKey = 0;

    float m_keyDownTimer = 0;
    /// <summary>
    /// Starts high so the end-of-letter crossing test in UpdateKeys can't fire before the first
    /// press. It is set back to 10 whenever the player switches keys.
    /// </summary>
    float m_keyUpTimer = 10;
    /// <summary>
    /// While this is positive, a bad sequence is shown in red and Update skips all key input. It
    /// counts down only while the current key is released.
    /// </summary>
    float m_failTimer = 0f;

    [SerializeField]
    List<Turret> m_turrets = new List<Turret>();

    /// <summary>
    /// Dots and dashes keyed so far for the letter in progress. It is cleared on a recognised
    /// letter, on a key switch, or when the fail timer runs out.
    /// </summary>
    List<bool> m_currentLetter = new List<bool>();

    [SerializeField]
    SpriteRenderer m_hand;

    [SerializeField]
    SpriteRenderer m_telegraphKey1;
    [SerializeField]
    SpriteRenderer m_telegraphKey2;
    [SerializeField]
    SpriteRenderer m_telegraphKey3;

    [SerializeField]
    Vector2 m_position1 = Vector2.zero;
    [SerializeField]
    Vector2 m_position2 = Vector2.zero;
    [SerializeField]
    Vector2 m_position3 = Vector2.zero;

    [SerializeField]
    Sprite m_handUp;
    [SerializeField]
    Sprite m_handDown;

    [SerializeField]
    Sprite m_spriteKeyUp1;
    [SerializeField]
    Sprite m_spriteKeyDown1;
    [SerializeField]
    Sprite m_spriteKeyUp2;
    [SerializeField]
    Sprite m_spriteKeyDown2;
    [SerializeField]
    Sprite m_spriteKeyUp3;
    [SerializeField]
    Sprite m_spriteKeyDown3;

    WeightedShuffledIndex m_weightedLetters = new WeightedShuffledIndex();
    /// <summary>
    /// Starts at 100, the scale that AttackMorale's bar width and label bands are based on.
    /// </summary>
    float m_morale = 100f;
    List<char> m_targetableLetters = new List<char>();

    [SerializeField]
    Text m_moraleLabel;
    [SerializeField]
    string[] m_moraleStrings;
    [SerializeField]
    Image m_moraleBar;
    Vector2 m_moraleBarInitialSize;

    bool m_gameOver = false;

    [SerializeField]
    GameObject m_guiTop;

    [SerializeField]
    GameObject m_guiDefeat;

    [SerializeField]
    GameObject m_guiVictory;

    [SerializeField]
    AudioCue m_music;

    [SerializeField]
    AudioCue m_soundAmbient;

    [SerializeField]
    AudioCue m_soundMorseTone;

	[SerializeField]
	AudioCue m_soundMorseDown;

	[SerializeField]
	AudioCue m_soundMorseUp;

    [SerializeField]
    AudioCue m_dialogLose;

    [SerializeField]
    AudioCue m_dialogWin;

    [SerializeField]
    AudioCue m_attackedScreams;

    [SerializeField]
    AudioCue m_attackedHits;

    /// <summary>
    /// On each hit while the scream plays, AttackMorale sets m_screamsCooldown to 5 s. Update stops
    /// the scream and clears the handle once the cooldown runs out, so the next hit starts a fresh
    /// one.
    /// </summary>
    AudioSource m_screamsHandle;
    float m_screamsCooldown;

    AudioSource m_dialogHandle;
    AudioSource m_audioSourceTone;

	/// <summary>
	/// Key-down state from the previous frame, so Update plays the press and release sounds only on
	/// transitions.
	/// </summary>
	bool m_wasKeyDown;

    public Color m_colorHitFlash = Color.red;

    public bool GetGameOver()
    {
        return m_gameOver;
    }

    public void OnVictory()
    {
        // Setting m_gameOver stops Update here and stops enemy movement in Enemy.FixedUpdate. The
        // restart coroutine then waits for the win dialog.
        m_gameOver = true;
        m_guiVictory.SetActive(true);
        m_guiDefeat.SetActive(false);
        m_guiTop.SetActive(false);
        m_dialogHandle = SystemAudio.Play(m_dialogWin);

        StartCoroutine("GameRestartCoroutine");
    }

    public void OnDefeat()
    {
        m_gameOver = true;
        m_guiTop.SetActive(false);
        m_guiDefeat.SetActive(true);
        m_dialogHandle = SystemAudio.Play(m_dialogLose);

        StartCoroutine("GameRestartCoroutine");
    }

    public char GetEnemyLetter()
    {
        // Needs Awake to have run first, because Awake loads the weights.
        int idx = m_weightedLetters.Next();
        return LETTER[idx];
    }

    void Awake()
    {
        // Registers this instance for Singleton<Game>.Get, which Enemy uses throughout.
        SetSingleton(this);
        m_weightedLetters.SetWeights(LETTER_WEIGHTS, (float item) => item);
    }

    void Start()
    {
        // The full-morale size of the bar, which AttackMorale scales the width from.
        m_moraleBarInitialSize = new Vector2(m_moraleBar.GetComponent<RectTransform>().rect.width, m_moraleBar.GetComponent<RectTransform>().rect.height);

        // Music is started only when none is already playing.
        if ((m_music != null) && !SystemAudio.IsMusicPlaying() )
        {
            SystemAudio.PlayMusic(m_music);
        }

        SystemAudio.Play(m_soundAmbient);
        // The tone is started once and paused at once. From then on Update only pauses and
        // unpauses it as keys go down and up.
        m_audioSourceTone = SystemAudio.Play(m_soundMorseTone);
        SystemAudio.Pause(m_audioSourceTone);
    }

    KeyCode KeyToKeycode(int key)
    {
        // Key 0, and any value other than 1 or 2, maps to the left arrow.
        KeyCode keycode = KeyCode.LeftArrow;
        switch (key)
        {
            case 1:
                keycode = KeyCode.DownArrow;
                break;
            case 2:
                keycode = KeyCode.RightArrow;
                break;
            default:
                break;
        }
        return keycode;
    }

    void UpdateKeys(int key)
    {
        KeyCode keyCode = KeyToKeycode(key);

        // While a different key is current and still held, this key is ignored, so a press can't
        // switch turrets in the middle of a symbol.
        if (m_currentKey != key && Input.GetKey(KeyToKeycode(m_currentKey)))
            return;

        // Pressing a new key first finishes any pending letter, so EndLetter still aims with the
        // old key's turret. It then resets the timers and moves the hand to the new key's
        // position.
        if (m_currentKey != key && Input.GetKey(keyCode))
        {
            if (m_currentLetter.Count > 0)
                EndLetter();
            m_failTimer = 0;
            m_currentKey = key;
            m_keyDownTimer = 0;
            m_keyUpTimer = 10;
            m_currentLetter.Clear();
			m_hand.transform.localPosition = m_currentKey == 0 ? m_position1 : 
											 m_currentKey == 1 ? m_position2 : m_position3;
        }

        if (m_currentKey != key)
            return;

        if (Input.GetKeyUp(keyCode))
        {
            // This runs before the release branch below resets m_keyDownTimer, so the full hold
            // time is still there. With m_dashTime 0.3, a 0.35 s hold records a dash and a 0.2 s
            // hold records a dot.
            bool dash = m_keyDownTimer >= m_dashTime;
            m_currentLetter.Add(dash);
            // A sequence that is no longer the start of any code fails at once instead of waiting
            // for the letter gap.
            if( ! HasLetter() )
            {
                m_failTimer = m_failTime;
                m_textLetterDisplay.text = "?";
            }
        }

        if (Input.GetKey(keyCode))
        {
            m_keyUpTimer = 0;
            m_keyDownTimer += Time.deltaTime;
            if ( ! HasLetter() )
            {
                m_failTimer = m_failTime;
                m_textLetterDisplay.text = "?";
            }
        }
        else
        {
            m_keyDownTimer = 0;
            float prevupTimer = m_keyUpTimer;
            m_keyUpTimer += Time.deltaTime;
            // This fires once, on the frame the gap first reaches m_endLetterTime, because on
            // later frames prevupTimer is already past it. With 0.3, a 0.3 s pause after the last
            // release ends the letter.
            if (prevupTimer < m_endLetterTime && m_keyUpTimer >= m_endLetterTime)
            {
                EndLetter();
            }
        }
    }

    void EndLetter()
    {
        char letter = CalcLetter();
        if (letter != '0')
        {
            Debug.Log("Got Letter: " + letter);
            // The letter shows white if some enemy's next letter matches it and red otherwise. The
            // targeting call still happens either way, with a null enemy when FindEnemy finds
            // none.
            if (m_targetableLetters.Contains(letter))
            {
                m_textLetterDisplay.color = Color.white;
            }
            else
            {
                m_textLetterDisplay.color = Color.red;
            }
            m_textLetterDisplay.text = letter.ToString();
            TargetEnemy(FindEnemy(letter), m_currentKey);
            m_currentLetter.Clear();
        }
        else
        {
            Debug.Log("Fail!");
            // The failed sequence is kept here and cleared by Update when the fail timer expires.
            m_textLetterDisplay.text = "?";
            m_failTimer = m_failTime;
        }
    }

    void Update()
    {
        if (m_gameOver)
            return;

        // The targetable letters are rebuilt every frame from the current enemies, before
        // EndLetter can read them.
        UpdateTargetableLetters();
        UpdateMorseText();
        // The hand shows down while any key is held. Each telegraph key sprite shows down only
        // when that key is the current one.
        m_hand.sprite = m_keyDownTimer > 0f ? m_handDown : m_handUp;
        m_telegraphKey1.sprite = m_keyDownTimer > 0f && m_currentKey == 0 ? m_spriteKeyDown1 : m_spriteKeyUp1;
        m_telegraphKey2.sprite = m_keyDownTimer > 0f && m_currentKey == 1 ? m_spriteKeyDown2 : m_spriteKeyUp2;
        m_telegraphKey3.sprite = m_keyDownTimer > 0f && m_currentKey == 2 ? m_spriteKeyDown3 : m_spriteKeyUp3;

		// Sound
		if (!m_wasKeyDown && m_keyDownTimer > 0f)
		{
            // On the rising edge, the paused tone is unpaused and the press click plays.
            SystemAudio.UnPause(m_audioSourceTone);
            SystemAudio.Play(m_soundMorseDown);
		}
		else if (m_wasKeyDown && m_keyDownTimer <= 0f)
		{
            // On the falling edge, the tone is paused again and the release click plays.
            SystemAudio.Pause(m_audioSourceTone);
            SystemAudio.Play(m_soundMorseUp);
        }
		m_wasKeyDown = m_keyDownTimer > 0f;

        // A failed sequence blocks key handling and editor targeting until the key is released and
        // the timer runs out.
        if (m_failTimer > 0)
        {
            if ( ! Input.GetKey(KeyToKeycode(m_currentKey)) )
            {
                m_failTimer -= Time.deltaTime;
                if (m_failTimer < 0)
                {
                    m_currentLetter.Clear();
                    m_keyDownTimer = 0;
                    // Setting the gap to exactly m_endLetterTime keeps the crossing test in
                    // UpdateKeys from ending an empty letter on the next frame.
                    m_keyUpTimer = m_endLetterTime;
                }
            }
            return;
        }

        //key checks
        for (int i = 0; i < 3; i++)
            UpdateKeys(i);
        UpdateTargeting();

        if (m_screamsCooldown > 0 && m_screamsHandle != null)
        {
            m_screamsCooldown -= Time.deltaTime;
            if (m_screamsCooldown <= 0f)
            {
                if (m_screamsHandle.isPlaying)
                    m_screamsHandle.Stop();
                m_screamsHandle = null;
            }
        }
    }

    /// <summary>
    /// Builds the display form of a letter's code, with each symbol followed by a space, so 'A'
    /// gives "• − ". A character not in LETTER, such as a lowercase letter or '0', gives an empty
    /// string.
    /// </summary>
    public static string LetterToMorseString(char letter)
    {
        string cachedText = string.Empty;

        int idx = System.Array.FindIndex<char>(LETTER, item => item == letter);

        if(idx < 0)
        {
            return cachedText;
        }

        foreach (bool m in MORSE[idx])
        {
            if (m)
                cachedText += CHARDASH;
            else
                cachedText += CHARDOT;
            cachedText += ' ';
        }

        return cachedText;
    }

    void UpdateMorseText()
    {
        string cachedText = string.Empty;
        foreach (bool m in m_currentLetter)
        {
            if (m)
                cachedText += CHARDASH;
            else
                cachedText += CHARDOT;
            cachedText += ' ';
        }
        // The symbol still being held is previewed in grey rich text while not failing. It shows
        // as a dot until the hold reaches m_dashTime and as a dash after that.
        if ( m_keyDownTimer > 0 )
        {
            if (m_failTimer <= 0)
                cachedText += "<color=#333333>";
            
            if (m_keyDownTimer < m_dashTime)
                cachedText += CHARDOT;
            else
                cachedText += CHARDASH;

            if (m_failTimer <= 0)
                cachedText += "</color>";
        }
        
        m_textMorseDisplay.color = m_failTimer > 0f ? Color.red : Color.white;
        m_textMorseDisplay.text = cachedText;
    }

    /// <summary>
    /// Requires an exact match, where the length and every symbol agree. An empty sequence matches
    /// no entry and gives '0'.
    /// </summary>
    char CalcLetter()
    {
        for( int i = 0; i < (int)eLetter.Z+1; i++)
        {
            if(m_currentLetter.Count == MORSE[i].Length)
            {
                bool match = true;
                for(int s = 0; s < m_currentLetter.Count; s++)
                {
                    if( m_currentLetter[s] != MORSE[i][s] )
                    {
                        match = false;
                        break;
                    }
                }
                if(match)
                {
                    return LETTER[i];
                }
            }
        }
        return '0';
    }

    /// <summary>
    /// Prefix test: returns true if the keyed sequence is the start of at least one code. An empty
    /// sequence returns true, and anything longer than four symbols, the longest code, returns
    /// false.
    /// </summary>
    bool HasLetter()
    {
        for (int i = 0; i < (int)eLetter.Z+1; i++)
        {
            if (MORSE[i].Length < m_currentLetter.Count)
                continue;

            bool match = true;
            for (int s = 0; s < m_currentLetter.Count; s++)
            {
                if( MORSE[i][s] != m_currentLetter[s])
                {
                    match = false;
                    break;
                }
            }
            if (match)
            {
                return true;
            }
        }
        return false;
    }

    public List<Turret> GetTurrets()
    {
        return m_turrets;
    }

    public void UpdateTargeting()
    {
        // In the editor only, typing a letter key targets directly with the current turret and
        // skips Morse. This relies on KeyCode.A through KeyCode.Z having the values of 'a' through
        // 'z'.
        if ( Application.isEditor )
        {
            for( int i = 0; i < LETTER.Length; i++ )
            {
                if (Input.GetKeyDown((KeyCode)('a'+i)))
                {
                    Enemy enemy = FindEnemy(LETTER[i]);
                    if ( enemy != null )
                    {
                        TargetEnemy(enemy, m_currentKey);
                    }
                }
            }
        }
    }

    Enemy FindEnemy(char letter)
    {
        // Returns the first enemy in Waves' list whose next letter matches, or null when none
        // does.
        return Singleton<Waves>.Get.GetEnemies().Find( item => item.GetNextTargetLetter() == letter );
    }

    void TargetEnemy(Enemy enemy, int gun)
    {
        // The gun index is m_currentKey, so m_turrets needs an entry for each of the three keys.
        m_turrets[gun].TargetEnemy(enemy);
    }

    void UpdateTargetableLetters()
    {
        m_targetableLetters.Clear();
        // Duplicates are skipped, so each letter appears once however many enemies share it.
        foreach( Enemy enemy in Singleton<Waves>.Get.GetEnemies() )
        {
            if( ! m_targetableLetters.Contains(enemy.GetNextTargetLetter()) )
            {
                m_targetableLetters.Add(enemy.GetNextTargetLetter());
            }
        }
    }

    public void AttackMorale(float damageAmount)
    {
        // Defeat comes from a call made while morale is already at or below zero, not from the hit
        // that brings it there. That call also empties the bar.
        if (m_morale > 0)
        {

            m_morale -= damageAmount;
            // The bar width is proportional to morale out of 100, so morale 60 gives 60% of the
            // initial width.
            m_moraleBar.GetComponent<RectTransform>().sizeDelta = new Vector2(m_morale/100f * m_moraleBarInitialSize.x, m_moraleBarInitialSize.y);

            m_attackedHits.Play();
            if (m_screamsHandle != null)
            {
                if ( m_screamsHandle.isPlaying )
                {
                    m_screamsCooldown = 5.0f;
                }
            }
            else
            {
                m_screamsHandle = SystemAudio.Play(m_attackedScreams);
                m_screamsCooldown = 5.0f;
            }

            // Morale is split into equal bands, one per string, and the first band whose upper
            // edge is at or above morale wins. With 4 strings the bands are 25 wide, so morale 40
            // picks index 1 and morale 10 picks index 0.
            float moraleSplits = 100f / m_moraleStrings.Length;
            for (int i = 0; i < m_moraleStrings.Length; i++)
                if (m_morale <= (i + 1) * moraleSplits)
                {
                    m_moraleLabel.text = m_moraleStrings[i];
                    break;
                }
        }
        else
        {
            if( ! m_gameOver )
            {
                m_moraleBar.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, m_moraleBarInitialSize.y);
                OnDefeat();
            }
        }
    }

    IEnumerator GameRestartCoroutine()
    {
        // Waits for the win or lose dialog set in OnVictory or OnDefeat to finish, then 2 s more,
        // before loading the title scene.
        while( m_dialogHandle.isPlaying )
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(2);
        SceneManager.LoadScene("TitleScreen");
    }
}
