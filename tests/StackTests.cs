using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps static state (time, input, player prefs), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StackTests {
	private readonly StringWriter output = new StringWriter();
	private readonly Stack stack;

	public StackTests() {
		// FindObjectsOfType returns an array, so destroying inside the loop is fine; with prefs
		// and hasQuit reset too, no test sees another's state.
		foreach (GameObject gameObject in GameObject.FindObjectsOfType<GameObject>()) {
			GameObject.Destroy(gameObject);
		}
		PlayerPrefs.DeleteAll();
		Application.hasQuit = false;
		// Redirected before the scene is built and started, so everything printed from then on
		// lands in this test's output.
		Console.SetOut(output);
		stack = Host.BuildScene();
		stack.SendMessage("Start");
	}

	// Swings the tile by offset from the tile below, along x or, with onZ, along z, then taps.
	private void Drop(float offset, bool onZ = false, float speed = 2f) {
		// Assumes the tile swings as 4.2·cos(speed·t) from where it appears, at -4.2 on x or +4.2
		// on z, as the asserted positions show. For offset 1 on x at speed 2, acos(-1/4.2)/2 is
		// about 0.91 s. The tap frame takes zero time, so the tile does not move on.
		Host.Frame(stack, (float)Math.Acos((onZ ? offset : -offset) / 4.2f) / speed);
		Host.Frame(stack, 0f, tap: true);
	}

	// The newest game object, or the one made that many before it.
	private static Transform Tile(int fromNewest = 0) {
		GameObject[] live = GameObject.FindObjectsOfType<GameObject>();
		return live[live.Length - 1 - fromNewest].transform;
	}

	private int Count(string line) {
		return output.ToString().Split(Environment.NewLine).Count(printed => printed == line);
	}

	[Fact]
	public void StartOpensTheMainMenuWithTheBestScore() {
		Assert.True(stack.mainMenuPanel.activeSelf);
		Assert.False(stack.endScreenPanel.activeSelf);
		Assert.False(stack.scoreText.enabled);
		Assert.True(stack.highScore.enabled);
		Assert.Equal("Best 0", stack.highScore.text);
		Assert.Equal(stack.gameColors[0], stack.foundation.GetComponent<MeshFilter>().mesh.colors32[0]);
	}

	[Fact]
	public void PlayStartsWithAFullTileAndClearsTheLastGame() {
		stack.ToGame();
		Assert.Equal(1, Count("[ad] banner hidden"));
		Assert.False(stack.mainMenuPanel.activeSelf);
		Assert.True(stack.scoreText.enabled);
		Assert.Equal("0", stack.scoreText.text);
		Assert.Equal("(0.00, 0.00, 0.00)", Tile().localPosition.ToString());
		Assert.Equal("(3.50, 1.00, 3.50)", Tile().localScale.ToString());

		Drop(0f);
		GameObject oldTile = Tile(1).gameObject;
		// An offset of 4 is more than the 3.5-wide tile, so this tap misses and ends the game.
		Drop(4f, onZ: true, speed: 2.05f);
		stack.ToGame();
		Assert.DoesNotContain(oldTile, GameObject.FindObjectsOfType<GameObject>());
	}

	[Fact]
	public void AnOffCentreTapCutsTheOverhangOnEitherAxis() {
		stack.ToGame();
		// The tile at x 1 spans -0.75 to 2.75 over one spanning -1.75 to 1.75. That leaves 2.5
		// wide centred at 0.5 and a 1-wide overhang centred at 2.25.
		Drop(1f);
		Assert.Equal("(0.50, 0.00, 0.00)", Tile(1).localPosition.ToString());
		Assert.Equal("(2.50, 1.00, 3.50)", Tile(1).localScale.ToString());
		// Falling pieces are the rigid bodies that are not kinematic.
		Rigidbody[] rubble = GameObject.FindObjectsOfType<Rigidbody>().Where(rigid => !rigid.isKinematic).ToArray();
		Assert.Equal("(2.25, 0.00, 0.00)", rubble[0].transform.localPosition.ToString());
		Assert.Equal("(1.00, 1.00, 3.50)", rubble[0].transform.localScale.ToString());
		Assert.Equal("1", stack.scoreText.text);
		Assert.Equal("(0.50, 1.00, 4.20)", Tile().localPosition.ToString());

		// On z, a tile at -0.5 spans -2.25 to 1.25, leaving 3 wide at -0.25 and a 0.5-wide piece
		// at -2.
		Drop(-0.5f, onZ: true);
		Assert.Equal("(0.50, 1.00, -0.25)", Tile(1).localPosition.ToString());
		Assert.Equal("(2.50, 1.00, 3.00)", Tile(1).localScale.ToString());
		Assert.Equal("(0.50, 1.00, -2.00)", rubble[1].transform.localPosition.ToString());
		Assert.Equal("(2.50, 1.00, 0.50)", rubble[1].transform.localScale.ToString());
		Assert.Equal(2, Count("cut sound"));
		Assert.Equal("2", stack.scoreText.text);
		Assert.Equal("(-3.70, 2.00, -0.25)", Tile().localPosition.ToString());
	}

	[Fact]
	public void ExactTapsSnapSparkAndFromTheSeventhRegrowTheTile() {
		stack.ToGame();
		Drop(0.1f);
		Assert.Equal("(0.00, 0.00, 0.00)", Tile(1).localPosition.ToString());
		Assert.All(stack.particles, particles => Assert.Equal(28, particles.particleCount));
		Assert.Equal(1, Count("combo sound 1"));

		// Cuts on z and x end the run; nine exact taps follow, each at the speed the run has reached.
		Drop(0.4f, onZ: true, speed: 2.05f);
		Drop(0.3f);
		foreach (float speed in new float[] { 2f, 2.05f, 2.1f, 2.1f, 2.2f, 2.2f, 2.4f, 2.5f, 2.7f }) {
			Drop(0f, speed: speed);
		}
		// Counting back from the swinging tile, Tile(3) is the seventh exact tap's tile and
		// Tile(1) the ninth. From the cut sizes 3.2 by 3.1, the seventh is 0.25 longer on z, and
		// the ninth is 0.25 longer on x and 3.5 on z.
		Assert.Equal("(3.20, 1.00, 3.35)", Tile(3).localScale.ToString());
		Assert.Equal("(3.45, 1.00, 3.50)", Tile(1).localScale.ToString());
		Assert.Equal(2, Count("grow sound"));
		Assert.Equal(1, Count("combo sound 9"));
	}

	[Fact]
	public void AMissEndsTheGameAndKeepsTheBestScore() {
		stack.ToGame();
		for (int tap = 0; tap < 6; tap++) {
			// Offset 0.2 is cut rather than snapped, as 0.1 was, so six taps score 6 before the
			// miss.
			Drop(0.2f, onZ: tap % 2 == 1);
		}
		Drop(4f);
		Assert.True(stack.endScreenPanel.activeSelf);
		Rigidbody rigid = Tile().GetComponent<Rigidbody>();
		Assert.True(rigid.useGravity);
		Assert.False(rigid.isKinematic);
		Assert.Equal("New highscore", stack.highScore.text);
		Assert.Equal(6, PlayerPrefs.GetInt("highscore"));
		Assert.Equal(1, Count("[ad] banner shown"));
		Assert.Equal(6f, stack.mainCamera.orthographicSize);

		stack.ToGame();
		Drop(4f);
		Assert.Equal("Best 6", stack.highScore.text);
		Assert.Equal(6, PlayerPrefs.GetInt("highscore"));
		Assert.Equal(5.9f, stack.mainCamera.orthographicSize);
	}

	[Fact]
	public void MenuFromTheEndScreenShowsTheBestScore() {
		stack.ToGame();
		Drop(0f);
		Drop(4f, onZ: true, speed: 2.05f);
		stack.ShowMainMenu();
		Assert.True(stack.mainMenuPanel.activeSelf);
		Assert.False(stack.endScreenPanel.activeSelf);
		Assert.False(stack.scoreText.enabled);
		Assert.Equal("Best 1", stack.highScore.text);
	}

	[Fact]
	public void TheBackKeyShowsAFullAdThenQuitsUnlessATapCameBetween() {
		Host.Frame(stack, 0f, back: true);
		Assert.Equal(1, Count("[ad] full-screen ad shown"));
		stack.ToGame();
		Drop(0.2f);
		// After a tap, the first back key press shows the ad again without quitting; only a second
		// one in a row quits.
		Host.Frame(stack, 0f, back: true);
		Assert.Equal(2, Count("[ad] full-screen ad shown"));
		Assert.False(Application.hasQuit);
		Host.Frame(stack, 0f, back: true);
		Assert.True(Application.hasQuit);
	}

	[Fact]
	public void ATapOnTheMainMenuDoesNothing() {
		int live = GameObject.FindObjectsOfType<GameObject>().Length;
		Host.Frame(stack, 0.5f, tap: true);
		Assert.True(stack.mainMenuPanel.activeSelf);
		Assert.Equal(live, GameObject.FindObjectsOfType<GameObject>().Length);
		Assert.Equal("", output.ToString());
	}

	[Fact]
	public void TenTilesSpeedUpTheSwingAndBlendThroughTheColours() {
		stack.ToGame();
		for (int tap = 0; tap < 10; tap++) {
			Drop(0.2f, onZ: tap % 2 == 1);
		}
		Drop(0f, speed: 2.1f);
		Assert.Equal(1, Count("combo sound 1"));

		Color32 Colour(int fromNewest) => Tile(fromNewest).GetComponent<MeshFilter>().mesh.colors32[0];
		// Tile(11) is the first placed tile and Tile(1) the eleventh. Each tile steps a tenth from
		// one game colour to the next, so the tenth is gameColors[1] exactly.
		Assert.Equal(Color32.Lerp(stack.gameColors[0], stack.gameColors[1], 0.1f), Colour(11));
		Assert.Equal(Color32.Lerp(stack.gameColors[0], stack.gameColors[1], 0.9f), Colour(3));
		Assert.Equal(stack.gameColors[1], Colour(2));
		Assert.Equal(Color32.Lerp(stack.gameColors[1], stack.gameColors[2], 0.1f), Colour(1));
	}

	[Fact]
	public void ANewGameSwingsAtTheStartingSpeedAgain() {
		stack.ToGame();
		// Half a second into a fresh game gives the reference x; after three tiles have sped the
		// swing up, a new game must reach the same x in the same time.
		Host.Frame(stack, 0.5f);
		float fresh = Tile().localPosition.x;

		stack.ToGame();
		Drop(0f);
		Drop(0f, speed: 2.05f);
		Drop(4f, speed: 2.1f);
		stack.ToGame();
		Host.Frame(stack, 0.5f);
		Assert.Equal(fresh, Tile().localPosition.x);
	}
}
