// A stand-in for the Unity engine, which does not run here: the members that src/ calls, plus what
// the host (example/) and the tests need to drive the scripts. No physics and no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public class Object {
		// A copy of the component's object, with its components and children, placed in the scene.
		public static Object Instantiate(Object original) => ((Component)original).gameObject.Copy().GetComponent(original.GetType());

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var copy = (Component)Instantiate(original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		/// <summary>
		/// This stub takes the object and its children out of the scene list at once and leaves
		/// them usable; Unity delays destruction until after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj) {
			GameObject.scene.Remove((GameObject)obj);
			foreach (var child in ((GameObject)obj).transform.children) Destroy(child.gameObject);
		}
	}

	public class GameObject : Object {
		// The objects of the loaded scene.
		public static readonly List<GameObject> scene = new();
		public string name;
		public string tag = "Untagged";
		List<Component> components = new();

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			scene.Add(this);
		}

		public Transform transform => GetComponent<Transform>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Collider collider => GetComponent<Collider>();
		public T AddComponent<T>() where T : Component, new() { var c = new T { gameObject = this }; components.Add(c); return c; }
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g.tag == tag).ToArray();

		// Calls the method of that name, private or not, on each script of the object.
		public void SendMessage(string methodName, object value = null) {
			// A script without the method is passed over silently here; Unity's SendMessage by
			// default logs an error when no component receives the message.
			foreach (var script in components.OfType<MonoBehaviour>().ToArray()) {
				var method = script.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				var args = method?.GetParameters().Length > 0 ? new[] { value } : null;
				method?.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
		}

		internal GameObject Copy() {
			var copy = (GameObject)MemberwiseClone();
			copy.components = components.Select(c => c.Copy(copy)).ToList();
			scene.Add(copy);
			foreach (var child in transform.children) child.gameObject.Copy().transform.SetParent(copy.transform, false);
			return copy;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Rigidbody rigidbody => gameObject.rigidbody;
		public Collider collider => gameObject.collider;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

		internal virtual Component Copy(GameObject owner) {
			var copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	public class Behaviour : Component { public bool enabled = true; }
	public class MonoBehaviour : Behaviour { }
	public class Camera : Behaviour { }
	public class Collider : Behaviour { }

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
		public float drag, angularDrag;
		public bool isKinematic, useGravity = true;
	}

	public class Collision {
		public GameObject gameObject;
		public ContactPoint[] contacts;
	}

	public struct ContactPoint { public Vector3 point; }

	public class Transform : Component {
		public Transform parent { get; private set; }
		public List<Transform> children = new();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion rotation = Quaternion.identity;

		/// <summary>
		/// World position here is only the sum of the parents' local positions; Unity also applies
		/// each parent's rotation and scale.
		/// </summary>
		public Vector3 position {
			get => parent == null ? localPosition : parent.position + localPosition;
			set => localPosition = parent == null ? value : value - parent.position;
		}

		public Vector3 lossyScale {
			get {
				var p = parent == null ? new Vector3(1, 1, 1) : parent.lossyScale;
				return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			}
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			var world = position;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) position = world;
		}

		// A descendant by its path of child names, such as "A/B".
		public Transform Find(string path) =>
			path.Split('/').Aggregate(this, (t, name) => t?.children.FirstOrDefault(c => c.gameObject.name == name));

		public void Rotate(float x, float y, float z) => rotation = rotation * Quaternion.Euler(x, y, z);

		internal override Component Copy(GameObject owner) {
			var copy = (Transform)base.Copy(owner);
			copy.parent = null;
			copy.children = new();
			return copy;
		}
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		// Degrees about z, then x, then y, as the engine turns them.
		public static Quaternion Euler(float x, float y, float z) =>
			AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));

		static Quaternion AngleAxis(float degrees, Vector3 axis) {
			float half = degrees * Mathf.PI / 360, s = Mathf.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
	}

	public static class Random {
		static readonly System.Random random = new();
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

		public static Vector3 insideUnitSphere {
			get {
				while (true) {
					var v = new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1));
					if (v.x * v.x + v.y * v.y + v.z * v.z <= 1) return v;
				}
			}
		}
	}

	// Time and Input hold plain values that the host sets.
	public static class Time { public static float time, deltaTime; }

	public struct Touch { public Vector2 position; }

	public static class Input {
		public static Touch[] touches = new Touch[0];
		public static Dictionary<string, float> axes = new();
		public static HashSet<string> buttons = new();
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
		public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
	}

	public static class Application {
		// The scenes in the build, each with the host's code that builds its objects.
		public static Dictionary<string, Action> levels = new();
		public static string loadedLevelName;
		public static bool CanStreamedLevelBeLoaded(string levelName) => levels.ContainsKey(levelName);

		public static void LoadLevel(string name) {
			GameObject.scene.Clear();
			loadedLevelName = name;
			levels[name]();
		}
	}

	// Save writes a file in the working folder, which the next run reads.
	public static class PlayerPrefs {
		const string File = "PlayerPrefs.txt";
		static readonly Dictionary<string, int> values = System.IO.File.Exists(File)
			? System.IO.File.ReadAllLines(File).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
			: new();

		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		public static void Save() => System.IO.File.WriteAllLines(File, values.Select(p => p.Key + "=" + p.Value));
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		UnityAction calls;
		public void AddListener(UnityAction call) => calls += call;
		public void Invoke() => calls?.Invoke();
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem : Behaviour { public static EventSystem current; }

	public class PointerEventData {
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult { public GameObject gameObject; }
}

namespace UnityEngine.UI {
	public class Text : Behaviour { public string text; }

	public class Button : Behaviour {
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent();

		// The click: fires onClick only while the button is interactable.
		public void OnPointerClick(PointerEventData eventData) { if (interactable) onClick.Invoke(); }

		internal override Component Copy(GameObject owner) {
			var copy = (Button)base.Copy(owner);
			copy.onClick = new UnityEvent();
			return copy;
		}
	}

	// Hits the canvas's children whose rectangle (position, with localScale as size) holds the pointer.
	public class GraphicRaycaster : Behaviour {
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			foreach (var child in transform.children) {
				Vector3 p = child.position, size = child.localScale;
				if (Math.Abs(eventData.position.x - p.x) <= size.x / 2 && Math.Abs(eventData.position.y - p.y) <= size.y / 2)
					resultAppendList.Add(new RaycastResult { gameObject = child.gameObject });
			}
		}
	}
}
