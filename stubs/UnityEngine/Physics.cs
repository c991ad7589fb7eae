// Stand-in for the engine's physics queries and layers: rays and spheres against the mesh colliders' triangles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Physics {
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = ~0;

		static IEnumerable<Collider> Colliders(int layerMask) {
			return Scene.objects.Where(g => (layerMask & (1 << g.layer)) != 0)
				.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask)) {
				// Unlike Unity, which by default skips back faces of mesh colliders and misses
				// colliders containing the ray's origin, this counts every triangle ahead of the
				// origin, so a ray starting inside a closed mesh hits its far wall.
				if (!HitsBox(ray, c.bounds, maxDistance)) continue;
				Vector3[] t = c.WorldTriangles;
				RaycastHit best = new RaycastHit { distance = float.PositiveInfinity };
				for (int i = 0; i + 2 < t.Length; i += 3) {
					float d;
					if (HitsTriangle(ray, t[i], t[i + 1], t[i + 2], out d) && d <= maxDistance && d < best.distance) {
						Vector3 n = Vector3.Cross(t[i + 1] - t[i], t[i + 2] - t[i]).normalized;
						best = new RaycastHit { point = ray.GetPoint(d), distance = d, normal = Vector3.Dot(n, ray.direction) > 0 ? -n : n, collider = c };
					}
				}
				if (best.collider != null) hits.Add(best);
			}
			// Hits are sorted nearest first here; Unity does not promise any order for RaycastAll.
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
			return Colliders(layerMask).Where(c => {
				Bounds b = c.bounds;
				if ((Vector3.Max(b.min, Vector3.Min(position, b.max)) - position).sqrMagnitude > radius * radius) return false;
				Vector3[] t = c.WorldTriangles;
				for (int i = 0; i + 2 < t.Length; i += 3)
					if ((Closest(position, t[i], t[i + 1], t[i + 2]) - position).sqrMagnitude <= radius * radius) return true;
				return false;
			}).ToArray();
		}

		static bool HitsBox(Ray ray, Bounds b, float maxDistance) {
			float near = 0, far = maxDistance;
			Vector3 o = ray.origin, d = ray.direction, lo = b.min - Vector3.one * 1E-3f, hi = b.max + Vector3.one * 1E-3f;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, los = { lo.x, lo.y, lo.z }, his = { hi.x, hi.y, hi.z };
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1E-9f) {
					if (os[i] < los[i] || os[i] > his[i]) return false;
					continue;
				}
				float t1 = (los[i] - os[i]) / ds[i], t2 = (his[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near <= far;
		}

		// Both faces count.
		static bool HitsTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance) {
			distance = 0;
			Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
			float det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1E-9f) return false;
			Vector3 s = ray.origin - a;
			float u = Vector3.Dot(s, p) / det;
			if (u < -1E-5f || u > 1 + 1E-5f) return false;
			Vector3 q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(ray.direction, q) / det;
			if (v < -1E-5f || u + v > 1 + 1E-5f) return false;
			distance = Vector3.Dot(e2, q) / det;
			return distance >= 0;
		}

		static Vector3 Closest(Vector3 p, Vector3 a, Vector3 b, Vector3 c) {
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0 && d2 <= 0) return a;
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0 && d4 <= d3) return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0 && d5 <= d6) return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
			float den = 1 / (va + vb + vc);
			return a + ab * (vb * den) + ac * (vc * den);
		}

		// A trigger and a collider whose bounds overlap, one of them on a rigidbody, both get OnTriggerStay.
		internal static void Triggers() {
			// Only OnTriggerStay is sent, every frame, judged by overlapping bounds rather than
			// shapes; Unity also sends OnTriggerEnter and OnTriggerExit.
			Collider[] all = Colliders(AllLayers).ToArray();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++) {
					Collider a = all[i], b = all[j];
					if (a == null || b == null || (!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject) continue;
					if (a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null) continue;
					if (!a.bounds.Intersects(b.bounds)) continue;
					a.SendMessage("OnTriggerStay", b, SendMessageOptions.DontRequireReceiver);
					b.SendMessage("OnTriggerStay", a, SendMessageOptions.DontRequireReceiver);
				}
		}
	}

	// Layers come from ProjectSettings/TagManager.asset beside the built game.
	public static class LayerMask {
		static string[] layers;
		static string[] Layers {
			get {
				if (layers != null) return layers;
				string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
				var names = new List<string>();
				bool inLayers = false;
				foreach (string line in File.ReadAllLines(file)) {
					string l = line.Trim();
					if (!line.StartsWith("  ")) continue;
					if (line.StartsWith("  ") && !line.StartsWith("   ") && !l.StartsWith("-")) inLayers = l == "layers:";
					else if (inLayers && l.StartsWith("-")) names.Add(l.Substring(1).Trim());
				}
				return layers = names.ToArray();
			}
		}
		public static int NameToLayer(string layerName) { return Array.IndexOf(Layers, layerName); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < Layers.Length ? Layers[layer] : ""; }
	}
}
