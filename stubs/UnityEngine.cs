// Stand-in for the Unity engine, not Unity itself: only what src/ calls, plus the few calls (Engine, Input.Release)
// that a host such as example/ needs to build the scenes, run the frames and give input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SkiaSharp;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) { return o is not null && !o.destroyed; }

		public static void Destroy(Object o) { Engine.doomed.Add(o); }

		public static void DontDestroyOnLoad(GameObject target)
		{
			foreach (Transform t in target.GetComponentsInChildren<Transform>())
				t.gameObject.kept = true;
		}

		/// <summary>
		/// Copies the whole hierarchy. A field that points into the original's hierarchy points to the copy.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Copy(original, map);
			foreach (Object o in map.Values)
			{
				for (Type type = o.GetType(); type != typeof(object); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (field.GetValue(o) is Object value && map.TryGetValue(value, out Object mapped))
							field.SetValue(o, mapped);
					}
				}
				if (o is Transform t)
					t.children = t.children.Select(child => (Transform)map[child]).ToList();
			}
			copy.name = original.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Engine.Add(copy);
			return copy;
		}

		static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
		{
			// Copies each field as MemberwiseClone does, private ones included, so arrays, lists
			// and other non-Object references are shared with the original; Unity copies only
			// serialized fields and gives those their own copies.
			GameObject copy = (GameObject)original.MemberwiseClone();
			map[original] = copy;
			copy.components = original.components.Select(c => (Component)(map[c] = (Object)c.MemberwiseClone())).ToList();
			foreach (Transform child in original.transform.children)
				Copy(child.gameObject, map);
			return copy;
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool kept;

		/// <summary>
		/// A new object is in the scene, unless its parent is a prefab.
		/// </summary>
		public GameObject(string name, GameObject parent = null)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			if (parent != null)
				transform.parent = parent.transform;
			if (parent == null || Engine.objects.Contains(parent))
				Engine.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			// While a scene is being built, Awake and OnEnable wait until the whole scene exists;
			// Unity calls Awake inside AddComponent.
			if (!Engine.building && Engine.objects.Contains(this))
				Engine.Wake(component);
			return component;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>()
		{
			return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
		}

		public void SendMessage(string methodName, object value)
		{
			// A message that no behaviour has a method for is silently ignored here; Unity's
			// default SendMessage logs an error for a missing receiver.
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
				Engine.Send(behaviour, methodName, value);
		}

		/// <summary>
		/// Takes a path such as "[CameraRig]/Controller (left)", or a plain name.
		/// </summary>
		public static GameObject Find(string name)
		{
			return Engine.objects.FirstOrDefault(g => ("/" + PathOf(g)).EndsWith("/" + name));
		}

		static string PathOf(GameObject g)
		{
			return g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;
		}

		public static GameObject FindGameObjectWithTag(string tag) { return Engine.objects.FirstOrDefault(g => g.tag == tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.objects.Where(g => g.tag == tag).ToArray(); }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Transform : Component, IEnumerable
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public IEnumerator GetEnumerator() { return children.GetEnumerator(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
	}

	public class Renderer : Component
	{
		Material instance;

		/// <summary>
		/// Each renderer, a copy too, gets its own material at its first use.
		/// </summary>
		public Material material
		{
			get
			{
				if (instance == null || instance.owner != this)
					instance = new Material { owner = this, mainTexture = instance?.mainTexture };
				return instance;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		internal Renderer owner;
		public Texture mainTexture;
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
	}

	public enum TextureFormat {ARGB32};

	public enum FilterMode {Point, Bilinear};

	public class Texture : Object
	{
		public int width;
		public int height;
		public FilterMode filterMode;
		public int anisoLevel = 1;
	}

	/// <summary>
	/// Keeps its pixels as RGBA bytes, row by row from the top.
	/// </summary>
	public class Texture2D : Texture
	{
		internal byte[] pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 4];
		}

		public bool LoadImage(byte[] data)
		{
			using (SKBitmap decoded = SKBitmap.Decode(data))
			{
				if (decoded == null)
					return false;
				using (SKBitmap rgba = decoded.Copy(SKColorType.Rgba8888))
				{
					width = rgba.Width;
					height = rgba.Height;
					pixels = rgba.Bytes;
				}
			}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			using (SKImage image = SKImage.FromPixelCopy(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul), pixels))
				return image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;
		public static readonly Vector2 zero = new Vector2(0f, 0f);

		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;
		public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		/// <summary>
		/// Prints full float precision, for example (0, 0, 10); Unity rounds each coordinate to a
		/// fixed number of decimals.
		/// </summary>
		public override string ToString() { return FormattableString.Invariant($"({x}, {y}, {z})"); }
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;
		public static readonly Quaternion identity = new Quaternion { w = 1f };

		/// <summary>
		/// Degrees about z, then x, then y.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z)
		{
			double half = Math.PI / 360.0;
			double cx = Math.Cos(x * half), sx = Math.Sin(x * half), cy = Math.Cos(y * half), sy = Math.Sin(y * half), cz = Math.Cos(z * half), sz = Math.Sin(z * half);
			return new Quaternion { x = (float)(sx * cy * cz + cx * sy * sz), y = (float)(cx * sy * cz - sx * cy * sz), z = (float)(cx * cy * sz - sx * sy * cz), w = (float)(cx * cy * cz + sx * sy * sz) };
		}
	}

	public enum KeyCode {A, B, D, Return, Escape};

	public static class Input
	{
		internal static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

		public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

		/// <summary>
		/// For the host: key reads as released for the next frame.
		/// </summary>
		public static void Release(KeyCode key) { released.Add(key); }
	}

	public static class Application
	{
		public static string dataPath = string.Empty;
		public static bool quitRequested;

		public static void Quit() { quitRequested = true; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// The engine's loop, for the host: the scenes it registers, the live objects, the frames.
	/// </summary>
	public static class Engine
	{
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static float time;
		internal static bool building;
		internal static string sceneToLoad;
		internal static readonly List<Object> doomed = new List<Object>();
		static readonly List<Routine> routines = new List<Routine>();
		static int frame;

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public int frame;
			public float wake;
		}

		/// <summary>
		/// True while a coroutine, a scene load or a Start is still to come.
		/// </summary>
		public static bool Busy
		{
			get { return routines.Count > 0 || sceneToLoad != null || Behaviours().Any(b => !b.started); }
		}

		/// <summary>
		/// Takes original and its children out of the scene: it becomes a prefab.
		/// </summary>
		public static GameObject Prefab(GameObject original)
		{
			foreach (Transform t in original.GetComponentsInChildren<Transform>())
				objects.Remove(t.gameObject);
			return original;
		}

		internal static void Add(GameObject root)
		{
			objects.AddRange(root.GetComponentsInChildren<Transform>().Select(t => t.gameObject));
			if (!building)
				Array.ForEach(root.GetComponentsInChildren<MonoBehaviour>(), Wake);
		}

		internal static void Wake(Component component)
		{
			if (component is MonoBehaviour)
			{
				Send(component, "Awake", null);
				Send(component, "OnEnable", null);
			}
		}

		/// <summary>
		/// Calls the message, public or not. An exception is printed and the frame goes on.
		/// </summary>
		internal static void Send(Component target, string message, object value)
		{
			MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine(e.InnerException);
			}
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
		{
			Routine routine = new Routine { owner = owner, steps = steps };
			routines.Add(routine);
			Step(routine);
		}

		static void Step(Routine routine)
		{
			bool more = false;
			try
			{
				more = routine.steps.MoveNext();
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			if (!more)
				routines.Remove(routine);
			routine.frame = frame;
			routine.wake = time + ((routine.steps.Current as WaitForSeconds)?.seconds ?? 0f);
		}

		static List<MonoBehaviour> Behaviours()
		{
			return objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
		}

		public static void Frame()
		{
			if (sceneToLoad != null)
				LoadScene();
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (!behaviour.started)
				{
					behaviour.started = true;
					Send(behaviour, "Start", null);
				}
			}
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (behaviour.started)
					Send(behaviour, "Update", null);
			}
			foreach (Routine routine in routines.ToList())
			{
				if (routine.frame < frame && routine.wake <= time)
					Step(routine);
			}
			foreach (Object o in doomed.ToList())
				Kill(o);
			doomed.Clear();
			Input.released.Clear();
			frame++;
			// Game time moves a fixed 1/60 s per frame whatever the real time, so
			// WaitForSeconds(1) waits 60 frames; Unity uses the measured frame time.
			time += 1f / 60f;
		}

		static void LoadScene()
		{
			string name = sceneToLoad;
			sceneToLoad = null;
			foreach (GameObject g in objects.Where(g => !g.kept).ToList())
				Kill(g);
			int first = objects.Count;
			building = true;
			scenes[name]();
			building = false;
			foreach (GameObject g in objects.Skip(first).ToList())
				g.components.ForEach(Wake);
		}

		static void Kill(Object o)
		{
			if (o.destroyed)
				return;
			o.destroyed = true;
			// Destroying a component or texture only marks it destroyed, and a component stays in
			// its object's list; Unity removes a destroyed component.
			if (o is GameObject g)
			{
				objects.Remove(g);
				foreach (Component component in g.components)
				{
					if (component is MonoBehaviour)
						Send(component, "OnDisable", null);
					component.destroyed = true;
				}
				routines.RemoveAll(r => r.owner.gameObject == g);
				foreach (Transform child in g.transform.children)
					Kill(child.gameObject);
			}
		}

		/// <summary>
		/// For a host that starts anew: every object is destroyed and nothing is left to run.
		/// </summary>
		public static void Reset()
		{
			objects.ToList().ForEach(Kill);
			routines.Clear();
			doomed.Clear();
			Input.released.Clear();
			sceneToLoad = null;
			Application.quitRequested = false;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.sceneToLoad = sceneName; }
	}
}
