// Stand-in for the engine's built-in components: cameras, meshes, renderers, materials, colliders, audio.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60;
		/// <summary>
		/// Fixed, settable fields here; in Unity these are read-only and follow the size of the
		/// screen or render target.
		/// </summary>
		public int pixelWidth = 1024, pixelHeight = 768;
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }
		float TanHalf { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }

		public Ray ViewportPointToRay(Vector3 position) {
			Vector3 local = new Vector3((2 * position.x - 1) * TanHalf * aspect, (2 * position.y - 1) * TanHalf, 1);
			// The ray starts at the camera's position here, while Unity starts it on the near clip
			// plane.
			return new Ray(transform.position, transform.rotation * local);
		}
		public Ray ScreenPointToRay(Vector3 position) {
			return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0));
		}
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((l.x / (l.z * TanHalf * aspect) + 1) / 2, (l.y / (l.z * TanHalf) + 1) / 2, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
	}

	public sealed class Mesh : Object {
		Vector3[] v = new Vector3[0], n = new Vector3[0];
		internal int version;
		public Vector3[] vertices { get { return v; } set { v = value; version++; } }
		public Vector3[] normals { get { return n; } set { n = value; } }
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public int vertexCount { get { return v.Length; } }
		public Bounds bounds { get { return Bounds.FromPoints(v); } }
		/// <summary>
		/// Tangents stay as they were here, whereas Unity's Clear drops all vertex data, tangents
		/// included.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh { get; set; }
		public Mesh mesh {
			// Returns the shared mesh itself here; Unity's getter first replaces a shared mesh
			// with a copy owned by this filter, so edits made through it here reach every user of
			// the shared mesh.
			get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class Material : Object {
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>(), offsets = new Dictionary<string, Vector2>();
		public Material() { }
		public Material(Material source) {
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			scales = new Dictionary<string, Vector2>(source.scales);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string property, Color value) { colors[property] = value; }
		public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : new Color(); }
		public void SetTextureScale(string property, Vector2 value) { scales[property] = value; }
		public Vector2 GetTextureScale(string property) { Vector2 s; return scales.TryGetValue(property, out s) ? s : new Vector2(1, 1); }
		public void SetTextureOffset(string property, Vector2 value) { offsets[property] = value; }
		public Vector2 GetTextureOffset(string property) { Vector2 o; return offsets.TryGetValue(property, out o) ? o : new Vector2(); }
	}

	public class Renderer : Component {
		Material shared;
		bool ownsMaterial;
		public bool enabled = true, castShadows = true, receiveShadows = true;
		public Material sharedMaterial { get { return shared; } set { shared = value; ownsMaterial = false; } }
		// The first read gives this renderer its own copy of the material.
		public Material material {
			get {
				if (shared != null && !ownsMaterial) { shared = new Material(shared) { name = shared.name + " (Instance)" }; ownsMaterial = true; }
				return shared;
			}
			set { sharedMaterial = value; }
		}
		public Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				return Bounds.FromPoints(f.sharedMesh.vertices.Select(transform.TransformPoint).ToArray());
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Component {
		public bool enabled = true, isTrigger;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal virtual Vector3[] WorldTriangles { get { return new Vector3[0]; } }
	}

	public class MeshCollider : Collider {
		public bool convex;
		public Mesh sharedMesh { get; set; }
		Vector3[] world;
		Bounds worldBounds;
		object key;

		internal override void OnAttach() {
			MeshFilter f = GetComponent<MeshFilter>();
			if (sharedMesh == null && f != null) sharedMesh = f.sharedMesh;
		}

		// The mesh's triangles in world space, three corners each, kept until the mesh or transform changes.
		internal override Vector3[] WorldTriangles { get { Refresh(); return world; } }
		public override Bounds bounds { get { Refresh(); return worldBounds; } }

		void Refresh() {
			if (sharedMesh == null) { world = new Vector3[0]; worldBounds = new Bounds(transform.position, Vector3.zero); return; }
			var k = Tuple.Create(sharedMesh, sharedMesh.version, transform.position, transform.rotation, transform.lossyScale);
			if (k.Equals(key)) return;
			Vector3[] v = sharedMesh.vertices.Select(transform.TransformPoint).ToArray();
			world = sharedMesh.triangles.Select(i => v[i]).ToArray();
			worldBounds = Bounds.FromPoints(v);
			key = k;
		}
	}

	public class Rigidbody : Component {
		/// <summary>
		/// Starts true here; a new Unity Rigidbody starts with isKinematic false.
		/// </summary>
		public bool isKinematic = true;
	}

	public class AudioClip : Object { }

	// No sound device: playing only records the clip.
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public bool isPlaying;
		public void Play() { isPlaying = true; Host.played.Add(clip); }
		public void Stop() { isPlaying = false; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { Host.played.Add(clip); }
	}

	public class Animation : Behaviour { }

	public class TextMesh : Component {
		public string text = "";
	}
}
