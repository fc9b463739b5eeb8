// The example host, doing the Unity engine's part: it builds in code the objects that the game's
// scene and prefabs would hold (art and sounds are blank placeholders), runs the frame loop of the
// stand-in in stubs/UnityEngine and feeds it the keys read from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
	/// <summary>
	/// Every step of Run is one frame this long, so seconds become whole frames: 0.1 s is 6 frames
	/// and 0.05 s is 3.
	/// </summary>
	public const float FRAME = 1f / 60f;

	/// <summary>
	/// References kept by BuildScene so Status can read back what the player would see; each
	/// BuildScene replaces them.
	/// </summary>
	static TextMesh s_letter, s_morse;
	static Text s_moraleLabel;
	static RectTransform s_moraleBar;
	static GameObject s_defeat, s_victory;
	static Transform s_camera;

	static void Main(string[] args)
	{
		Application.isEditor = args.Contains("--editor");
		BuildScene();
		// One frame first, so every object has had Awake and Start before the first status line
		// prints.
		Run(FRAME);
		Console.WriteLine(Status());
		// Reads commands until standard input ends or the game loads another scene; after a load
		// no more frames run.
		for (string line; SceneManager.loadedScene == null && (line = Console.ReadLine()) != null;)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// The invariant culture always takes a dot as the decimal point; a word that is not a
			// number throws FormatException, which nothing here catches.
			if (words.Length == 3 && words[0] == "hold")
				Hold(Key(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture));
			else if (words.Length == 2 && words[0] == "wait")
				Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			else
			{
				Console.WriteLine("usage: hold left|down|right|a..z SECONDS, or wait SECONDS");
				continue;
			}
			Console.WriteLine(SceneManager.loadedScene == null ? Status() : "scene: " + SceneManager.loadedScene);
		}
	}

	static KeyCode Key(string name)
	{
		// Any other word is cast from its first character's code, so "e" gives KeyCode 101, the
		// value the tests get from char.ToLower on a letter.
		return name == "left" ? KeyCode.LeftArrow : name == "down" ? KeyCode.DownArrow : name == "right" ? KeyCode.RightArrow : (KeyCode)name[0];
	}

	/// <summary>Runs that many seconds of frames with the keys held, or until a scene is loaded.</summary>
	public static void Run(float seconds, params KeyCode[] held)
	{
		// Rounds to whole frames, so 2.1 s is 126 frames; zero or negative seconds run none, and
		// the loop stops after the frame that loads a scene.
		for (int i = (int)Math.Round(seconds / FRAME); i > 0 && SceneManager.loadedScene == null; i--)
			PlayerLoop.RunFrame(FRAME, held);
	}

	/// <summary>Holds the key that long, then runs one frame with it released.</summary>
	public static void Hold(KeyCode key, float seconds)
	{
		// The extra released frame is the one where the key's up edge shows, since Input compares
		// this frame's keys with the last frame's.
		Run(seconds, key);
		Run(FRAME);
	}

	/// <summary>One line of what the screen shows.</summary>
	public static string Status()
	{
		// Finds each enemy's parts by the child names EnemyPrefab gives them; the morse text is
		// added, without spaces, only while its object is active.
		IEnumerable<string> enemies = Singleton<Waves>.Get.GetEnemies().Select(enemy =>
		{
			Transform morse = enemy.transform.Find("Morse");
			return enemy.GetNextTargetLetter() + ":" + F(enemy.transform.Find("HealthBar").Find("HealthFront").localScale.x) + "@" + F(enemy.transform.position.x)
				+ (morse.gameObject.activeSelf ? ":" + morse.GetComponent<TextMesh>().text.Replace(" ", "") : "");
		});
		string gui = s_victory.activeSelf ? "victory" : s_defeat.activeSelf ? "defeat" : "top";
		return $"t={F(Time.time)} letter=\"{s_letter.text}\"{Red(s_letter)} morse=\"{s_morse.text}\"{Red(s_morse)} morale=\"{s_moraleLabel.text}\" "
			+ $"bar={F(s_moraleBar.sizeDelta.x)} gui={gui} camera={F(s_camera.position.x)},{F(s_camera.position.y)} enemies={string.Join(",", enemies)}";
	}

	/// <summary>
	/// Rounds to two places and drops trailing zeros, so 160.004 prints 160 and 0.254 prints 0.25.
	/// </summary>
	static string F(float value)
	{
		// Adding 0 turns a rounded -0 into 0.
		return (Math.Round(value, 2) + 0).ToString("0.##", CultureInfo.InvariantCulture);
	}

	static string Red(TextMesh text)
	{
		return text.color.Equals(Color.red) ? "(red)" : "";
	}

	/// <summary>Builds a fresh scene and fills the serialized fields, as Unity's scene loader would.</summary>
	public static void BuildScene()
	{
		// Clear ends every object of an earlier scene and resets loadedScene, so each build starts
		// from an empty loop.
		PlayerLoop.Clear();
		s_camera = Add<ScreenShake2D>("Camera").transform;
		Add<SystemMain>("SystemMain");
		Game game = Add<Game>("Game");
		var turrets = new List<Turret>();
		Color[] colours = { new Color(1, 0.5f, 0), new Color(0, 1, 0), new Color(0, 0.5f, 1) };
		// Game's per-key fields are numbered from 1, and its positions come out as (-2,-4), (0,-4)
		// and (2,-4).
		for (int i = 0; i < 3; i++)
		{
			// The list order is each turret's id, since Turret finds itself with IndexOf in Game's
			// list.
			turrets.Add(Add<Turret>("Turret" + i));
			Set(turrets[i], "m_color", colours[i], "m_soundFire", Cue("shot" + i, 0.2f));
			Set(game, "m_telegraphKey" + (i + 1), Add<SpriteRenderer>("Key" + i), "m_position" + (i + 1), new Vector2(2 * i - 2, -4),
				"m_spriteKeyUp" + (i + 1), new Sprite { name = "keyup" }, "m_spriteKeyDown" + (i + 1), new Sprite { name = "keydown" });
		}
		GameObject top = new GameObject("GuiTop");
		s_defeat = new GameObject("GuiDefeat");
		s_victory = new GameObject("GuiVictory");
		s_defeat.SetActive(false);
		s_victory.SetActive(false);
		s_moraleLabel = Add<Text>("MoraleLabel", top.transform);
		s_moraleLabel.text = "Steady";
		Image bar = Add<Image>("MoraleBar", top.transform);
		// Status reads the bar's width from this added RectTransform, which starts at 200; the
		// tests see it drop to 160 and 120 as morale falls.
		s_moraleBar = bar.gameObject.AddComponent<RectTransform>();
		s_moraleBar.sizeDelta = new Vector2(200, 20);
		// Each name must match a field declared on Game itself, since Set looks names up by
		// reflection.
		Set(game, "m_textMorseDisplay", s_morse = Add<TextMesh>("MorseDisplay"), "m_textLetterDisplay", s_letter = Add<TextMesh>("LetterDisplay"),
			"m_turrets", turrets, "m_hand", Add<SpriteRenderer>("Hand"), "m_handUp", new Sprite { name = "handup" }, "m_handDown", new Sprite { name = "handdown" },
			"m_moraleLabel", s_moraleLabel, "m_moraleStrings", new[] { "Broken", "Shaken", "Wavering", "Steady" }, "m_moraleBar", bar,
			"m_guiTop", top, "m_guiDefeat", s_defeat, "m_guiVictory", s_victory,
			"m_music", Cue("music", 60, true), "m_soundAmbient", Cue("ambient", 30, true), "m_soundMorseTone", Cue("tone", 1, true),
			"m_soundMorseDown", Cue("keydown", 0.05f), "m_soundMorseUp", Cue("keyup", 0.05f), "m_dialogLose", Cue("lose", 1.5f),
			"m_dialogWin", Cue("win", 1.5f), "m_attackedScreams", Cue("screams", 3, true), "m_attackedHits", Cue("hits", 0.3f));

		// Prefabs are kept under an inactive holder, so only the copies that Waves makes run.
		Transform prefabs = new GameObject("Prefabs").transform;
		prefabs.gameObject.SetActive(false);
		Transform spawn = new GameObject("SpawnPoint").transform;
		// Copies start here at x = 8 and get -3 as their end line below.
		spawn.position = new Vector3(8, 0, 0);
		// Waves picks a prefab by casting the enemy type to an int, so this list follows
		// Enemy.eEnemyType's order; with 2 s before each wave, the first enemy appears at about 2
		// s.
		Set(Add<Waves>("Waves"), "m_enemyPrefabs", new List<Enemy> { EnemyPrefab(10, 0.04f, prefabs), EnemyPrefab(5, 0.06f, prefabs) },
			"m_waves", new List<Waves.Wave> {
				new Waves.Wave { m_enemies = { Enemy.eEnemyType.type1, Enemy.eEnemyType.type2 }, m_spawnInterval = 2, m_showMorse = true },
				new Waves.Wave { m_enemies = { Enemy.eEnemyType.type2, Enemy.eEnemyType.type1, Enemy.eEnemyType.type2 }, m_spawnInterval = 1.5f } },
			"m_spawnPoint", spawn, "m_endPosX", -3f, "m_timeBetweenWaves", 2f);
	}

	static Enemy EnemyPrefab(float health, float speed, Transform holder)
	{
		// Children get the names Status looks up, HealthBar/HealthFront and Morse, and being under
		// the inactive holder they run only once copied.
		Enemy enemy = Add<Enemy>("Enemy", holder);
		Transform root = enemy.transform;
		enemy.gameObject.AddComponent<SpriteRenderer>();
		enemy.gameObject.AddComponent<PowerTools.SpriteAnim>();
		enemy.gameObject.AddComponent<SpriteTinter>();
		Transform healthBar = new GameObject("HealthBar").transform;
		healthBar.parent = root;
		Add<SpriteRenderer>("HealthBack", healthBar);
		Add<SpriteRenderer>("HealthFront", healthBar);
		// Cues and effects are children of the enemy, so Instantiate copies them and points the
		// copy's fields at its own copies; walk sends AnimSetSpeed 1 at 0 s and 0.5 at 0.25 s, and
		// attack sends AnimReturnToIdle at its 0.6 s end.
		Set(enemy, "m_health", health, "m_speed", speed, "m_textLetter", Add<TextMesh>("Letter", root), "m_textMorse", Add<TextMesh>("Morse", root),
			"m_gibs", Add<ParticleSystem>("Gibs", root), "m_deathSquelch", Cue("squelch", 0.5f, false, root), "m_spawnSplash", Cue("splash", 0.5f, false, root),
			"m_idle", Clip("idle", 1, true), "m_walk", Clip("walk", 0.5f, true, Event(0, "AnimSetSpeed", 1), Event(0.25f, "AnimSetSpeed", 0.5f)),
			"m_attack", Clip("attack", 0.6f, false, Event(0.6f, "AnimReturnToIdle", 0)));
		return enemy;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		GameObject gameObject = new GameObject(name);
		gameObject.transform.parent = parent;
		return gameObject.AddComponent<T>();
	}

	static AudioCue Cue(string clip, float length, bool loop = false, Transform parent = null)
	{
		// The clip name is what the printed audio lines show, as in "audio: play shot1", and its
		// length decides when an unlooped clip stops playing.
		AudioCue cue = Add<AudioCue>("Cue " + clip, parent);
		cue.m_clip = new AudioClip { name = clip, length = length };
		cue.m_loop = loop;
		return cue;
	}

	static AnimationClip Clip(string name, float length, bool loop, params AnimationEvent[] events)
	{
		return new AnimationClip { name = name, length = length, isLooping = loop, events = events };
	}

	static AnimationEvent Event(float time, string function, float value)
	{
		return new AnimationEvent { time = time, functionName = function, floatParameter = value };
	}

	static void Set(object target, params object[] fieldsAndValues)
	{
		// Takes arguments two at a time, name then value; only non-public instance fields are
		// searched, so a name GetField cannot find gives null and SetValue then throws
		// NullReferenceException.
		for (int i = 0; i < fieldsAndValues.Length; i += 2)
			target.GetType().GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, fieldsAndValues[i + 1]);
	}
}
