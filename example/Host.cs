// The Unity host's part, for a terminal: builds the scene in code, runs the frames in real time,
// delivers the typed taps, buttons and back key, and shows the screen as text.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a Stack wired to a camera, foundation cube, sounds and texts, then drives it from typed
/// lines. A background thread queues standard input, and the main loop sleeps one frame's share of
/// a second. Each pass takes at most one queued line and runs Update through Frame with the real
/// time since the last frame. After each frame that took a line, Show prints the screen as one text
/// line.
/// </summary>
public static class Host {
	public static Stack BuildScene() {
		Camera camera = Add<Camera>("Main Camera");
		camera.orthographicSize = 5.9f;
		camera.aspect = 0.5625f;

		GameObject foundation = GameObject.CreatePrimitive(PrimitiveType.Cube);
		foundation.name = "Foundation";
		foundation.transform.localPosition = new Vector3(0, -1, 0);
		// The tests expect the first tile to start at the origin with this 3.5 by 3.5 footprint.
		foundation.transform.localScale = new Vector3(3.5f, 1, 3.5f);

		Stack stack = Add<Stack>("Stack");
		stack.mainCamera = camera;
		stack.foundation = foundation;
		stack.backgroundPlane = new GameObject("Background");
		stack.gameColors = new Color32[] {
			new Color32(240, 98, 146, 255), new Color32(186, 104, 200, 255), new Color32(121, 134, 203, 255), new Color32(79, 195, 247, 255),
			new Color32(77, 182, 172, 255), new Color32(174, 213, 129, 255), new Color32(255, 213, 79, 255), new Color32(255, 138, 101, 255)
		};
		stack.stackMaterial = new Material();
		stack.backgroundMaterial = new Material();
		stack.particles = Enumerable.Range(0, 4).Select(i => Add<ParticleSystem>("Sparks " + i)).ToArray();
		stack.backgroundParticles = Add<ParticleSystem>("Background Particles");
		stack.audioSource = Add<AudioSource>("Audio");
		// AudioSource.PlayOneShot prints a clip's name, so these names are the lines the tests
		// count.
		stack.audios = Enumerable.Range(0, 15).Select(i => new AudioClip { name = "combo sound " + i }).ToArray();
		stack.cutSound = new AudioClip { name = "cut sound" };
		stack.growSound = new AudioClip { name = "grow sound" };
		stack.scoreText = Add<Text>("Score");
		stack.highScore = Add<Text>("Best Score");
		stack.mainMenuPanel = new GameObject("Main Menu");
		stack.endScreenPanel = new GameObject("End Screen");
		return stack;
	}

	// One frame: its time, whether the screen is tapped and whether the back key is released.
	public static void Frame(Stack stack, float deltaTime, bool tap = false, bool back = false) {
		// Time and input are static, so each call overwrites the last frame's values: a tap or
		// back key lasts exactly one frame.
		Time.deltaTime = deltaTime;
		Input.leftButtonDown = tap;
		Input.escapeReleased = back;
		stack.SendMessage("Update");
	}

	public static void Main() {
		Stack stack = BuildScene();
		stack.SendMessage("Start");
		Show(stack);

		BlockingCollection<string> commands = new BlockingCollection<string>();
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) {
				commands.Add(line.Trim());
			}
			// Once the queued lines are used up after end of input, IsCompleted turns true and the
			// loop below ends.
			commands.CompleteAdding();
		}) { IsBackground = true }.Start();

		Stopwatch clock = Stopwatch.StartNew();
		while (!Application.hasQuit && !commands.IsCompleted) {
			Thread.Sleep(1000 / Application.targetFrameRate);
			// TryTake does not wait; command stays null when no line is queued.
			commands.TryTake(out string command);
			if (command == "play") {
				stack.ToGame();
			} else if (command == "menu") {
				stack.ShowMainMenu();
			}
			float deltaTime = (float)clock.Elapsed.TotalSeconds;
			clock.Restart();
			// An empty line or "tap" is a tap and "esc" is the back key; "play" and "menu" switch
			// screens and still run a frame, without a tap.
			Frame(stack, deltaTime, command == "" || command == "tap", command == "esc");
			// Frames without a line print nothing, so the output is one line per command.
			if (command != null) {
				Show(stack);
			}
		}
	}

	private static T Add<T>(string name) where T : Component, new() {
		return new GameObject(name).AddComponent<T>();
	}

	private static void Show(Stack stack) {
		string screen = stack.mainMenuPanel.activeSelf ? "[main menu]" : stack.endScreenPanel.activeSelf ? "[end screen]" : "[game]";
		if (stack.scoreText.enabled) {
			screen += " score " + stack.scoreText.text;
		}
		if (stack.highScore.enabled) {
			screen += " " + stack.highScore.text;
		}
		if (!stack.mainMenuPanel.activeSelf) {
			// Scene objects are listed in creation order, so this is the newest game object; the
			// tests read the swinging tile the same way.
			Transform tile = GameObject.FindObjectsOfType<GameObject>().Last().transform;
			screen += " | tile at " + tile.localPosition + ", size " + tile.localScale;
		}
		Console.WriteLine(screen);
	}
}
