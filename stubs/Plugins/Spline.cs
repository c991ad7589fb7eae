// Stand-in for the spline plug-in: a closed smooth spline through control points, a road strip built
// along it, and a walker that steps along it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CurvySpline : MonoBehaviour {
	readonly List<Vector3> controlPoints = new List<Vector3>();
	Vector3[] samples = new Vector3[0];
	float[] distances = new float[0];

	public float Length { get; private set; }

	// Appends control points, in order, and rebuilds the curve.
	public void Add(params Vector3[] points) {
		controlPoints.AddRange(points);
		samples = CatmullRom.Loop(controlPoints, 0.5f).ToArray();
		distances = new float[samples.Length + 1];
		for (int i = 0; i < samples.Length; i++)
			distances[i + 1] = distances[i] + (samples[(i + 1) % samples.Length] - samples[i]).magnitude;
		Length = distances[samples.Length];
	}

	// tf runs from 0 to 1 along the length; outside that it wraps round the closed curve.
	public Vector3 Interpolate(float tf) {
		if (samples.Length == 0) return Vector3.zero;
		float d = (tf - Mathf.Floor(tf)) * Length;
		int i = System.Array.BinarySearch(distances, d);
		i = i < 0 ? ~i - 1 : i;
		i = Mathf.FloorToInt(Mathf.Clamp(i, 0, samples.Length - 1));
		float span = distances[i + 1] - distances[i];
		return Vector3.Lerp(samples[i], samples[(i + 1) % samples.Length], span > 0 ? (d - distances[i]) / span : 0);
	}

	public Vector3 GetTangent(float tf) {
		float e = Length > 0 ? 0.1f / Length : 0;
		return (Interpolate(tf + e) - Interpolate(tf - e)).normalized;
	}

	public float GetNearestPointTF(Vector3 position) {
		float best = float.PositiveInfinity, tf = 0;
		for (int i = 0; i < samples.Length; i++) {
			Vector3 a = samples[i], ab = samples[(i + 1) % samples.Length] - a;
			float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude) : 0;
			float d = (a + ab * t - position).sqrMagnitude;
			if (d < best) {
				best = d;
				tf = (distances[i] + t * (distances[i + 1] - distances[i])) / Length;
			}
		}
		return tf;
	}
}

// Builds its MeshFilter's mesh as a flat strip along Spline: (left, right) vertex pairs StepSize apart.
public class SplinePathMeshBuilder : MonoBehaviour {
	public CurvySpline Spline;
	public float Width = 6.4f;
	public float StepSize = 2f;

	public void Refresh() {
		int n = Mathf.RoundToInt(Mathf.Max(3, Spline.Length / StepSize));
		var vertices = new Vector3[2 * n];
		var uv = new Vector2[2 * n];
		for (int i = 0; i < n; i++) {
			Vector3 center = Spline.Interpolate((float)i / n);
			Vector3 side = Vector3.Cross(Vector3.up, Spline.GetTangent((float)i / n)).normalized * Width / 2;
			vertices[2 * i] = transform.InverseTransformPoint(center - side);
			vertices[2 * i + 1] = transform.InverseTransformPoint(center + side);
			uv[2 * i] = new Vector2(0, i);
			uv[2 * i + 1] = new Vector2(1, i);
		}
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.vertices = vertices;
		mesh.triangles = CatmullRom.Strip(n);
		mesh.normals = vertices.Select(v => Vector3.up).ToArray();
		mesh.uv = uv;
	}
}

public class SplineWalker : MonoBehaviour {
	public CurvySpline Spline;
	public float TF;

	// Moves TF on by step, wrapping past the end of the closed spline, and returns the position there.
	public Vector3 GetSplinePositionByInterpolation(out float tf, float step) {
		TF += step;
		TF -= Mathf.Floor(TF);
		tf = TF;
		return Spline.Interpolate(TF);
	}
}

internal static class CatmullRom {
	// Points about step apart along the closed Catmull-Rom curve through the control points.
	public static IEnumerable<Vector3> Loop(IList<Vector3> p, float step) {
		int n = p.Count;
		for (int i = 0; i < n; i++) {
			Vector3 p0 = p[(i + n - 1) % n], p1 = p[i], p2 = p[(i + 1) % n], p3 = p[(i + 2) % n];
			int parts = Mathf.RoundToInt(Mathf.Max(1, (p2 - p1).magnitude / step));
			for (int k = 0; k < parts; k++) {
				float t = (float)k / parts;
				yield return 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (t * t) + (3 * p1 - p0 - 3 * p2 + p3) * (t * t * t));
			}
		}
	}

	// Two triangles between each (left, right) pair and the next, closing the loop.
	public static int[] Strip(int pairs) {
		var triangles = new List<int>();
		for (int i = 0; i < pairs; i++) {
			int a = 2 * i, b = a + 1, c = 2 * ((i + 1) % pairs), d = c + 1;
			triangles.AddRange(new[] { a, c, b, b, c, d });
		}
		return triangles.ToArray();
	}
}
