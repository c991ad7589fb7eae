// Stand-in for the engine's object model: objects, game objects, components, transforms and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objectName = "";
		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b) {
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate(Object original) { return Scene.Clone(original, null, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Scene.Clone(original, position, rotation); }
		public static void Destroy(Object obj, float t = 0) { if (obj != null) Scene.pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { Scene.DestroyNow(obj); }
		/// <summary>
		/// Does nothing here; Unity keeps the object through scene loads, while Scene.Clear here
		/// destroys every live object, this one included.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }
		internal Object MemberwiseCloneObject() { return (Object)MemberwiseClone(); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) {
			IEnumerable<Object> found = typeof(Component).IsAssignableFrom(type)
				? Scene.objects.SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c)).Cast<Object>()
				: Scene.objects.Where(g => type.IsInstanceOfType(g)).Cast<Object>();
			Object[] list = found.ToArray();
			Array result = Array.CreateInstance(type, list.Length);
			Array.Copy(list, result, list.Length);
			return (Object[])result;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool asset;
		readonly Transform ownTransform;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			asset = Host.buildingAssets;
			ownTransform = new Transform();
			Attach(ownTransform);
			if (!asset) Scene.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return ownTransform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		internal void Attach(Component c) {
			c.owner = this;
			components.Add(c);
			c.OnAttach();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (!asset) Scene.Send(c, "Awake", null, false);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public T[] GetComponentsInChildren<T>() {
			return transform.Hierarchy().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
		}

		/// <summary>
		/// Compares the whole name only; Unity's Find also takes a path such as a/b.
		/// </summary>
		public static GameObject Find(string name) { return Scene.objects.FirstOrDefault(g => g.name == name); }
		/// <summary>
		/// An undefined tag just gives an empty array here; Unity throws for a tag that is not
		/// defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Scene.objects.Where(g => g.tag == tag).ToArray(); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			Scene.Deliver(new[] { this }, methodName, value, options);
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			Scene.Deliver(transform.Hierarchy().Select(t => t.gameObject), methodName, parameter, options);
		}
	}

	public class Component : Object {
		internal GameObject owner;
		internal virtual void OnAttach() { }

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public Renderer renderer { get { return owner.renderer; } }
		public Collider collider { get { return owner.collider; } }
		public Camera camera { get { return owner.camera; } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { owner.BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.BroadcastMessage(methodName, parameter, options); }
	}

	public class Behaviour : Component {
		/// <summary>
		/// A plain field here: changing it calls no OnEnable or OnDisable, as Unity would.
		/// </summary>
		public bool enabled = true;
	}

	public class Coroutine { }
	public class WaitForEndOfFrame { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public class MonoBehaviour : Behaviour {
		internal bool started;
		public static void print(object message) { Debug.Log(message); }
		/// <summary>
		/// The returned Coroutine is an empty marker: a routine that yields it resumes on the next
		/// frame instead of waiting for the started routine to finish, as Unity would.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			Scene.StartRoutine(this, routine);
			return new Coroutine();
		}
	}

	public class Transform : Component {
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;
		Transform p;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 lossyScale { get { return p == null ? ls : Vector3.Scale(p.lossyScale, ls); } }
		public Vector3 position {
			get { return p == null ? lp : p.TransformPoint(lp); }
			set { lp = p == null ? value : p.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return p == null ? lr : p.rotation * lr; }
			set { lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Transform parent {
			get { return p; }
			set {
				// World position and rotation are kept, but localScale is left unchanged, so the
				// lossy scale can change; Unity also adjusts the local scale to keep it.
				Vector3 pos = position;
				Quaternion rot = rotation;
				if (p != null) p.children.Remove(this);
				p = value;
				if (p != null) p.children.Add(this);
				position = pos;
				rotation = rot;
			}
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
		internal IEnumerable<Transform> Hierarchy() { return new[] { this }.Concat(children.ToArray().SelectMany(c => c.Hierarchy())); }

		/// <summary>
		/// Built from lossy scale, rotation and position, so under a rotated parent with
		/// non-uniform scale the points differ from Unity, which applies the full matrix with its
		/// shear.
		/// </summary>
		public Vector3 TransformPoint(Vector3 v) { return position + rotation * Vector3.Scale(lossyScale, v); }
		public Vector3 InverseTransformPoint(Vector3 v) {
			Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (v - position);
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 v) { return rotation * v; }
		public void Rotate(Vector3 eulerAngles) { lr = lr * Quaternion.Euler(eulerAngles); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
	}

	// The scene: live objects, message delivery, coroutines, cloning and destruction.
	internal static class Scene {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		class Routine { public MonoBehaviour owner; public IEnumerator body; public bool endOfFrame; public int stamp; }
		static readonly List<Routine> routines = new List<Routine>();
		static int nextFrameStamp, endOfFrameStamp;

		internal static IEnumerable<MonoBehaviour> Behaviours() {
			return objects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>();
		}

		static MethodInfo Method(Type type, string name) {
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
			return methods[key] = m;
		}

		// Calls the named method on the component, starting it as a coroutine when it returns one.
		internal static bool Send(Component c, string name, object arg, bool hasArg) {
			if (!(c is MonoBehaviour) || c.destroyed) return false;
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { hasArg ? arg : null };
			try {
				IEnumerator routine = m.Invoke(c, args) as IEnumerator;
				if (routine != null) StartRoutine((MonoBehaviour)c, routine);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
			}
			return true;
		}

		internal static void Deliver(IEnumerable<GameObject> targets, string name, object arg, SendMessageOptions options) {
			bool received = false;
			foreach (GameObject g in targets.ToArray())
				foreach (Component c in g.components.ToArray())
					received |= Send(c, name, arg, arg != null);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void StartRoutine(MonoBehaviour owner, IEnumerator body) {
			Step(new Routine { owner = owner, body = body });
		}

		static void Step(Routine r) {
			routines.Remove(r);
			if (r.owner == null) return;
			try {
				if (!r.body.MoveNext()) return;
			} catch (Exception e) {
				Debug.LogError(e);
				return;
			}
			r.endOfFrame = r.body.Current is WaitForEndOfFrame;
			r.stamp = r.endOfFrame ? endOfFrameStamp : nextFrameStamp;
			routines.Add(r);
		}

		internal static void Resume(bool endOfFrame) {
			int stamp = endOfFrame ? ++endOfFrameStamp : ++nextFrameStamp;
			foreach (Routine r in routines.ToArray())
				if (r.endOfFrame == endOfFrame && r.stamp < stamp) Step(r);
		}

		internal static void DestroyNow(Object obj) {
			if (obj == null) return;
			GameObject g = obj as GameObject;
			if (g == null) {
				Component c = obj as Component;
				// Destroying a Transform destroys its whole game object here; Unity refuses and
				// logs an error instead.
				if (c is Transform) g = c.gameObject;
				else if (c != null) {
					Send(c, "OnDestroy", null, false);
					c.gameObject.components.Remove(c);
				}
			}
			if (g == null) { obj.destroyed = true; return; }
			foreach (Transform t in g.transform.Hierarchy().Reverse().ToArray()) {
				foreach (Component c in t.gameObject.components.ToArray()) Send(c, "OnDestroy", null, false);
				foreach (Component c in t.gameObject.components) c.destroyed = true;
				t.gameObject.destroyed = true;
				objects.Remove(t.gameObject);
			}
			if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
		}

		internal static void DestroyDue() {
			foreach (var d in pendingDestroy.ToArray())
				if (d.Value <= Time.time) {
					pendingDestroy.Remove(d);
					DestroyNow(d.Key);
				}
		}

		internal static void Clear() {
			foreach (GameObject g in objects.ToArray()) DestroyNow(g);
			routines.Clear();
			pendingDestroy.Clear();
		}

		// Instantiate: copies the whole hierarchy with its components; references inside it point at the copies.
		internal static Object Clone(Object original, Vector3? position, Quaternion rotation) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneObject(source.transform, null, map);
			copy.name = source.name + "(Clone)";
			if (position.HasValue) {
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation;
			}
			foreach (var pair in map.ToArray()) {
				Component c = pair.Value as Component;
				if (c == null || c is Transform) continue;
				if (c.GetType().Assembly == typeof(Object).Assembly) continue;
				// Only public fields are copied; Unity copies serialized fields, which also take
				// private fields marked SerializeField and leave out public ones whose type cannot
				// be serialized.
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
					f.SetValue(c, CopyValue(f.GetValue(pair.Key), map));
			}
			if (!copy.asset)
				foreach (Transform t in copy.transform.Hierarchy().ToArray())
					foreach (Component c in t.gameObject.components.ToArray()) Send(c, "Awake", null, false);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CloneObject(Transform source, Transform parent, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(source.name) { layer = source.gameObject.layer, tag = source.gameObject.tag };
			map[source.gameObject] = g;
			map[source] = g.transform;
			g.transform.localPosition = source.localPosition;
			g.transform.localRotation = source.localRotation;
			g.transform.localScale = source.localScale;
			if (parent != null) {
				g.transform.parent = parent;
				g.transform.localPosition = source.localPosition;
				g.transform.localRotation = source.localRotation;
			}
			foreach (Component c in source.gameObject.components) {
				if (c is Transform) continue;
				Component copy = c.GetType().Assembly == typeof(Object).Assembly
					? (Component)c.MemberwiseCloneObject()
					: (Component)Activator.CreateInstance(c.GetType(), true);
				copy.destroyed = false;
				g.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.children) CloneObject(child, g.transform, map);
			return g;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map) {
			Object o = value as Object;
			if (o != null) return map.ContainsKey(o) ? map[o] : o;
			Array array = value as Array;
			if (array != null) {
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
				return copy;
			}
			// A Serializable object is copied one level deep, its own fields still shared with the
			// original and its object references not mapped to the copies; Unity copies such
			// nested data all the way down.
			if (value != null && value.GetType().IsClass && Attribute.IsDefined(value.GetType(), typeof(SerializableAttribute)) && !(value is string))
				return value.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
			return value;
		}
	}

}
