/*
 * xUnit tests that drive the game through Host: each builds a fresh scene, runs frames with keys
 * held, and checks the one-line Status text, the audio lines printed to the console, or the enemy
 * list. Type sends a letter's morse on one arrow key, a dot as a 0.1 s hold and a dash as 0.4 s,
 * each followed by one released frame. Capture swaps Console.Out to collect printed lines, and
 * RunWhile steps one frame at a time while a check on the status holds. The last two tests need no
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in is one global scene, so the tests of this one class run one after another, each on
// a scene freshly built by the example.
public class GameTests
{
	static List<Enemy> Enemies
	{
		get { return Singleton<Waves>.Get.GetEnemies(); }
	}

	static void Type(char letter, KeyCode key)
	{
		// Spaces only separate symbols, so 'Y', "− • − − ", becomes holds of 0.4, 0.1, 0.4 and 0.4
		// s.
		foreach (char symbol in Game.LetterToMorseString(letter).Replace(" ", ""))
			Host.Hold(key, symbol == '•' ? 0.1f : 0.4f);
	}

	static void RunWhile(Func<string, bool> shown)
	{
		while (shown(Host.Status()))
			Host.Run(Host.FRAME);
	}

	static string[] Capture(Action action)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		// Lines are compared whole, so "audio: play shot1" must be a full printed line; the split
		// also leaves an empty last entry.
		return output.ToString().Split(Environment.NewLine);
	}

	[Fact]
	public void MorseOnAnArrowKeyFiresThatKeysTurretUntilTheEnemyDies()
	{
		Host.BuildScene();
		// The first wave waits 2 s before its first enemy, so at 2.1 s there is exactly one.
		Host.Run(2.1f);
		Enemy enemy = Enemies[0];
		string[] audio = Capture(() => { Type(enemy.GetNextTargetLetter(), KeyCode.DownArrow); Host.Run(0.4f); });
		Assert.Contains($"letter=\"{enemy.GetNextTargetLetter()}\" ", Host.Status());
		Assert.Contains("audio: play shot1", audio);
		Assert.DoesNotContain("audio: play shot0", audio);
		// The first press, on a key other than the left, has nothing typed before it to end.
		Assert.DoesNotContain("Fail!", audio);
		// Turrets keep their default 5 damage every 0.5 s, and this first enemy comes from the
		// prefab with 10 health.
		Host.Run(2f);
		Assert.DoesNotContain(enemy, Enemies);
		// A destroyed object compares equal to null through Object's == operator.
		Assert.True(enemy == null);

		// Switching keys ends the letter typed on the old key, and that key's turret fires.
		enemy = Enemies[0];
		audio = Capture(() => { Type(enemy.GetNextTargetLetter(), KeyCode.LeftArrow); Host.Hold(KeyCode.RightArrow, 0.1f); });
		Assert.Contains($"letter=\"{enemy.GetNextTargetLetter()}\" ", Host.Status());
		Assert.Contains("audio: play shot0", audio);
	}

	[Fact]
	public void AnImpossibleSequenceShowsARedQuestionMarkAndHoldsInputUntilTheFailTimePasses()
	{
		Host.BuildScene();
		Host.Run(0.1f);
		// Two dots then two dashes, matching the expected morse text below.
		foreach (float seconds in new[] { 0.1f, 0.1f, 0.4f, 0.4f })
			Host.Hold(KeyCode.LeftArrow, seconds);
		Host.Run(Host.FRAME);
		Assert.Contains("letter=\"?\" morse=\"• • − − \"(red)", Host.Status());
		// Held, the fail time does not run and the press is not typed.
		Host.Hold(KeyCode.LeftArrow, 1f);
		Host.Run(0.2f);
		Assert.Contains("morse=\"• • − − \"(red)", Host.Status());
		Host.Run(0.2f);
		Assert.Contains("morse=\"\" ", Host.Status());
		Host.Hold(KeyCode.LeftArrow, 0.1f);
		Host.Run(0.4f);
		// One short press afterwards is a single dot, which the test expects to read as E.
		Assert.Contains("letter=\"E\"", Host.Status());
	}

	[Fact]
	public void EnemiesLeftAloneWearMoraleDownToDefeatThenTheTitleScreen()
	{
		Host.BuildScene();
		Host.Run(Host.FRAME);
		RunWhile(status => status.Contains("bar=200 "));
		Assert.Contains("morale=\"Steady\" bar=160 ", Host.Status());
		RunWhile(status => status.Contains("Steady"));
		Assert.Contains("morale=\"Wavering\" bar=120 gui=top", Host.Status());
		RunWhile(status => !status.Contains("gui=defeat"));
		Assert.Contains("morale=\"Broken\" bar=0 gui=defeat", Host.Status());
		// The lose line lasts 1.5 seconds, then two more pass.
		Host.Run(3.4f);
		Assert.Null(SceneManager.loadedScene);
		Host.Run(0.3f);
		Assert.Equal("TitleScreen", SceneManager.loadedScene);
	}

	[Fact]
	public void AKilledEnemyAtTheLineNoLongerAttacks()
	{
		Host.BuildScene();
		Host.Run(Host.FRAME);
		((AudioCue)typeof(Game).GetField("m_attackedScreams", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Singleton<Game>.Get)).m_loop = false;
		RunWhile(status => status.Contains("bar=200 "));
		Host.Run(1.5f);
		string bar = Regex.Match(Host.Status(), "bar=\\S+").Value;
		// 1000 damage is far beyond either prefab's health of 10 or 5.
		foreach (Enemy enemy in Enemies)
			enemy.ReceiveAttack(1000f);
		Host.Run(0.9f);
		Assert.Contains(bar, Host.Status());

		// The scream, a clip that ends by itself here, starts again at the next wave's first hit.
		Assert.Contains("audio: play screams", Capture(() => RunWhile(status => status.Contains(bar))));
	}

	[Fact]
	public void ClearingEveryWaveShowsVictoryThenTheTitleScreen()
	{
		Host.BuildScene();
		Host.Run(Host.FRAME);
		// The cap of 200 rounds makes a stuck game fail the assert instead of hanging.
		for (int i = 0; i < 200 && !Host.Status().Contains("gui=victory"); i++)
		{
			// Waits while no enemy is listed or a listed one reports IsDead, so letters are typed
			// only for live targets.
			if (Enemies.Count == 0 || Enemies.Exists(enemy => enemy.IsDead()))
			{
				Host.Run(0.2f);
				continue;
			}
			Type(Enemies[0].GetNextTargetLetter(), KeyCode.DownArrow);
			Host.Run(0.4f);
		}
		Assert.Contains("gui=victory", Host.Status());
		Host.Run(4f);
		Assert.Equal("TitleScreen", SceneManager.loadedScene);
	}

	[Fact]
	public void ShakeMovesTheCameraWithinItsMaximumOffsetAndLeavesItWhereItWas()
	{
		Host.BuildScene();
		Host.Run(0.1f);
		// Two shakes in one frame are capped at full strength.
		ScreenShake2D.Shake(1f);
		ScreenShake2D.Shake(1f);
		float moved = 0f;
		for (int i = 0; i < 30; i++)
		{
			Host.Run(Host.FRAME);
			Match camera = Regex.Match(Host.Status(), "camera=(.*),(.*) enemies");
			for (int axis = 1; axis <= 2; axis++)
				moved = Math.Max(moved, Math.Abs(float.Parse(camera.Groups[axis].Value, CultureInfo.InvariantCulture)));
		}
		// Over 30 frames the camera must move at least 0.05 on some axis but never beyond 1.
		Assert.InRange(moved, 0.05f, 1f);
		Host.Run(1f);
		Assert.Contains("camera=0,0 ", Host.Status());
	}

	[Fact]
	public void TheLetterKeyShortcutTargetsOnlyInTheEditor()
	{
		Host.BuildScene();
		Host.Run(2.1f);
		Enemy enemy = Enemies[0];
		// Lowercase letter codes are the KeyCode values Host.Key also makes.
		KeyCode key = (KeyCode)char.ToLower(enemy.GetNextTargetLetter());
		Host.Hold(key, 0.1f);
		Host.Run(1f);
		Assert.False(enemy.IsDead());
		Application.isEditor = true;
		try
		{
			Host.Hold(key, 0.1f);
			Host.Run(1f);
		}
		finally
		{
			// Restored in finally so later tests start outside the editor even if the run throws.
			Application.isEditor = false;
		}
		Assert.True(enemy.IsDead());
	}

	[Fact]
	public void TheMorseTonePlaysWhileAKeyIsDownAndPausesWhenReleased()
	{
		Host.BuildScene();
		Host.Run(0.1f);
		string[] held = Capture(() => Host.Run(0.2f, KeyCode.LeftArrow));
		Assert.Contains("audio: unpause tone", held);
		Assert.DoesNotContain("audio: pause tone", held);
		// Three released frames are enough for the pause line.
		Assert.Contains("audio: pause tone", Capture(() => Host.Run(0.05f)));
	}

	[Fact]
	public void LetterToMorseStringSpellsALetterAndNothingForAnotherCharacter()
	{
		Assert.Equal("− • − − ", Game.LetterToMorseString('Y'));
		Assert.Equal("", Game.LetterToMorseString('y'));
	}

	[Fact]
	public void WeightedShuffledIndexNeverDrawsAZeroWeightOrTheSameIndexTwiceInARow()
	{
		var index = new WeightedShuffledIndex();
		// Only indices 1 and 3 carry weight, and neither may repeat, so draws must alternate 1, 3,
		// 1, 3 or 3, 1, 3, 1.
		index.SetWeights(new List<float> { 0f, 1f, 0f, 3f }, weight => weight);
		for (int i = 0, last = -1; i < 1000; i++)
		{
			int next = index.Next();
			Assert.True(next == 1 && last != 1 || next == 3 && last != 3, $"{last} then {next}");
			last = next;
		}
		// With no other index weighted, the one that is repeats.
		index.SetWeights(new List<float> { 0f, 2f }, weight => weight);
		// With index 1 skipped the remaining weight is 0, so nothing is skipped and 1 comes again.
		Assert.Equal(1, index.Next());
		Assert.Equal(1, index.Next());
	}
}
