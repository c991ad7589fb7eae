// Stand-in for the road plug-in: road markers, and a road object rebuilt along the closed loop through them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EasyRoads3D {
	public class RoadObjectScript : MonoBehaviour {
		public List<Vector3> markers = new List<Vector3>();
		public RoadNetwork roadScript;

		public RoadObjectScript() {
			roadScript = new RoadNetwork(this);
		}

		public void CreateNewRoadPoint(Vector3 position) {
			markers.Add(position);
		}
	}

	public class RoadNetwork {
		readonly RoadObjectScript road;
		public float width = 6.4f;

		public RoadNetwork(RoadObjectScript road) {
			this.road = road;
		}

		// Rebuilds the "RoadObject" mesh: (left, right) vertex pairs half a unit apart along the closed loop
		// through the markers. The arguments pick options that this stand-in does not model.
		public void RoadObject(int roadType, int surface, string roadName, bool refresh) {
			GameObject go = GameObject.Find("RoadObject");
			if (go == null) {
				go = new GameObject("RoadObject");
				go.AddComponent<MeshFilter>();
				go.AddComponent<MeshRenderer>();
			}
			Vector3[] centre = CatmullRom.Loop(road.markers, 0.5f).ToArray();
			int n = centre.Length;
			var vertices = new Vector3[2 * n];
			for (int i = 0; i < n; i++) {
				Vector3 side = Vector3.Cross(Vector3.up, centre[(i + 1) % n] - centre[(i + n - 1) % n]).normalized * width / 2;
				vertices[2 * i] = centre[i] - side;
				vertices[2 * i + 1] = centre[i] + side;
			}
			Mesh mesh = go.GetComponent<MeshFilter>().mesh;
			mesh.vertices = vertices;
			mesh.triangles = CatmullRom.Strip(n);
			mesh.normals = vertices.Select(v => Vector3.up).ToArray();
		}
	}
}

// AdaptiveMesh imports this namespace and uses nothing from it.
namespace EasyRoads3Dbf3707f {
	internal static class Unused { }
}
