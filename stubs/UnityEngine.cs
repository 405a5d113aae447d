// A stand-in for the Unity engine: only the members that the game, its start and its tests call.
// There is no physics and no drawing; the host sets each frame's time and input and runs the frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum PrimitiveType { Cube }

	public enum KeyCode { Escape }

	public class Object {
		// The scene's live game objects, in the order they were made.
		protected static readonly List<GameObject> scene = new List<GameObject>();

		public string name;

		public static void Destroy(Object obj) {
			scene.Remove(obj as GameObject);
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return scene.SelectMany(gameObject => gameObject.components.Prepend<Object>(gameObject)).OfType<T>().ToArray();
		}

		// Clones a game object with its components; the clone gets its own copy of the mesh.
		public static T Instantiate<T>(T original) where T : Object {
			GameObject source = original as GameObject;
			GameObject clone = new GameObject(source.name + "(Clone)");
			clone.components.Clear();
			foreach (Component component in source.components) {
				Component copy = (Component)component.MemberwiseClone();
				copy.gameObject = clone;
				if (copy is MeshFilter filter) {
					filter.mesh = (Mesh)filter.mesh.MemberwiseClone();
				}
				clone.components.Add(copy);
			}
			return clone as T;
		}
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();

		public bool activeSelf { get; private set; } = true;

		public Transform transform {
			get { return GetComponent<Transform>(); }
		}

		public GameObject(string name) {
			this.name = name;
			scene.Add(this);
			AddComponent<Transform>();
		}

		public static GameObject CreatePrimitive(PrimitiveType type) {
			GameObject primitive = new GameObject(type.ToString());
			// The eight corners of a unit cube around the origin.
			primitive.AddComponent<MeshFilter>().mesh = new Mesh {
				vertices = Enumerable.Range(0, 8).Select(i => new Vector3(i % 2 - 0.5f, i / 2 % 2 - 0.5f, i / 4 - 0.5f)).ToArray()
			};
			primitive.AddComponent<MeshRenderer>();
			return primitive;
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			// As in Unity, a script's Awake runs when it is added.
			component.SendMessage("Awake");
			return component;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}

		// Calls the named method, private ones too, as the engine calls Start and Update.
		public void SendMessage(string methodName) {
			GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
	}

	// There is no parenting, so position and local position are one value.
	public class Transform : Component {
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation;

		public Vector3 position {
			get { return localPosition; }
			set { localPosition = value; }
		}
	}

	public class Camera : Behaviour {
		public float orthographicSize;
		public float aspect;
	}

	public class Material : Object {
	}

	public class Mesh : Object {
		public Vector3[] vertices;
		public Color32[] colors32;
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class MeshRenderer : Component {
		public Material material;
	}

	public class Rigidbody : Component {
		public bool useGravity = true;
		public bool isKinematic;
		public Vector3 velocity;
	}

	public class ParticleSystem : Component {
		private Vector3 box = new Vector3(1, 1, 1);

		public int particleCount { get; private set; }

		public ShapeModule shape {
			get { return new ShapeModule(this); }
		}

		public void Emit(int count) {
			particleCount += count;
		}

		// As in Unity, a copy of the module still reads and writes its system.
		public struct ShapeModule {
			private readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system) {
				this.system = system;
			}

			public Vector3 box {
				get { return system.box; }
				set { system.box = value; }
			}
		}
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public void PlayOneShot(AudioClip clip) {
			Console.WriteLine(clip.name);
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Math.Clamp(t, 0f, 1f);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion {
	}

	public struct Color32 {
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color32 Lerp(Color32 a, Color32 b, float t) {
			t = Math.Clamp(t, 0f, 1f);
			return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t), (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
		}
	}

	public static class Mathf {
		public static float Abs(float f) {
			return Math.Abs(f);
		}

		public static float Cos(float f) {
			return (float)Math.Cos(f);
		}

		public static float Sin(float f) {
			return (float)Math.Sin(f);
		}
	}

	public static class QualitySettings {
		public static int vSyncCount;
	}

	public static class Application {
		public static int targetFrameRate;
		// Set by Quit, for the host to stop on.
		public static bool hasQuit;

		public static void Quit() {
			hasQuit = true;
		}
	}

	// The host sets this frame's tap (left mouse button down) and back key (Escape released).
	public static class Input {
		public static bool leftButtonDown;
		public static bool escapeReleased;

		public static bool GetMouseButtonDown(int button) {
			return button == 0 && leftButtonDown;
		}

		public static bool GetKeyUp(KeyCode key) {
			return key == KeyCode.Escape && escapeReleased;
		}
	}

	// The host sets the frame time.
	public static class Time {
		public static float deltaTime;
	}

	// Kept in memory only.
	public static class PlayerPrefs {
		private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key) {
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue) {
			return ints.TryGetValue(key, out int value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) {
			ints[key] = value;
		}

		public static void DeleteAll() {
			ints.Clear();
		}
	}
}
