/*
 * Rebuilds a road mesh as an evenly spaced grid draped over the terrain, builds a short exit floor
 * at its start, and scatters random vegetation props beside the road. ReplaceMeshAddVegetation
 * reads the left/right vertex pairs of the MouseBuilderPath mesh and sets the shared column count.
 * It then feeds rows of points through AddColumns, which snaps each point to the terrain by
 * raycast. The grid is stitched into triangles and given normals and UVs by helpers that rely on
 * that column count, so it must be set before they run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EasyRoads3Dbf3707f;

public class AdaptiveMesh : MonoBehaviour
{
	/// <summary>
	/// Target spacing in world units between grid vertices, used both across the road and along it.
	/// </summary>
	private const float MIN_VERT2VERT_DISTANCE = 1;
	/// <summary>
	/// Square of the spacing above, so segment lengths can be compared without a square root.
	/// </summary>
	private const float MIN_SQ_VERT2VERT_DISTANCE = 1;

	private const int verticesToAnalize = 30;  // Pongo 30 pa que este dentro del rango del terracraft.
	/// <summary>
	/// Height above a point from which downward rays start.
	/// </summary>
	private const float aboveTerrain = 15f;
	private const float terrainOffset = 0.115f;
	/// <summary>
	/// Mask holding only layer 11; AddColumns raycasts against nothing else.
	/// </summary>
	private const int terrainMask = 1 << 11;

	/// <summary>
	/// Columns per row; each row holds noOfColumns + 1 vertices, which is the row stride in the
	/// triangle, normal and UV code.
	/// </summary>
	int noOfColumns;
	float roadWidth;

	private Mesh oldRoadMesh;
	private Mesh newRoadMesh;

	private string[] props = new string[] { "Props/ArbolGrande", "Props/ArbolMediano", "Props/Arbusto", "Props/Banana", "Props/Palmera" };

	/// <summary>
	/// Static, so it counts rows added by AddColumns across every instance.
	/// </summary>
	static int vertex = 0;

	/// <summary>
	/// Waits one frame per try until both meshes are found; the second loop ends only once an
	/// object named Path exists, such as the one ReplaceMeshAddVegetation creates.
	/// </summary>
	IEnumerator Start() 
	{
		while (oldRoadMesh == null)
		{
			oldRoadMesh = (FindObjectOfType(typeof (SplinePathMeshBuilder)) as SplinePathMeshBuilder).transform.GetComponent<MeshFilter>().sharedMesh;
			yield return null;
		}

		while (newRoadMesh == null)
		{
			GameObject path = GameObject.Find("Path");
			if (path != null)
			{
				newRoadMesh = path.GetComponent<MeshFilter>().sharedMesh;
			}
			yield return null;
		}
	}

	
	public void ReplaceMeshAddVegetation()
	{
		Debug.Log("Replacing mesh");
		Mesh baseMesh = GameObject.Find("MouseBuilderPath").GetComponent<MeshFilter>().mesh;
		int originalVertexCount = baseMesh.vertexCount;

		// Vertices come in pairs (0,1), (2,3)… spanning the road, so the first pair gives the
		// width; a width of 7.4 yields 7 columns and 8 vertices per row.
		roadWidth = (baseMesh.vertices[0] - baseMesh.vertices[1]).magnitude;
		noOfColumns = Mathf.FloorToInt(roadWidth / MIN_VERT2VERT_DISTANCE);

		Vector3 srcVertex;
		List<Vector3> newVertices = new List<Vector3>();
		srcVertex = baseMesh.vertices[0];

		// Walks the even vertices; i reaches vertexCount and the modulo wraps it to vertex 0, so
		// the last segment joins back to the start.
		for (int i = 2; i <= baseMesh.vertexCount; i += 2)
		{

			var sqVert2Vert = (baseMesh.vertices[i % baseMesh.vertices.Length] - srcVertex).sqrMagnitude;
			var widthVector = baseMesh.vertices[i - 1] - srcVertex;
			// A distance above 1 keeps Floor(distance) at least 1, so the step never divides by
			// zero. A 3.5-unit segment gives a step of 1/3 and rows at 0, 1/3 and 2/3, with its
			// end row coming from the next segment's start.
			if (sqVert2Vert > MIN_SQ_VERT2VERT_DISTANCE)
			{
				float lerpFrac = 0.0f,vertMagnitude = (baseMesh.vertices[i % baseMesh.vertices.Length] - srcVertex).magnitude;
				var lerpFracStep = 1.0f / Mathf.Floor(vertMagnitude / MIN_VERT2VERT_DISTANCE);
				while (lerpFrac < 1.0f)
				{
					var newVert = Vector3.Lerp(srcVertex, baseMesh.vertices[i % baseMesh.vertices.Length], lerpFrac);
					var newVertBasis = newVert + widthVector;
					AddColumns(newVert, newVertBasis, newVertices, offset: 0f);
					lerpFrac += lerpFracStep;
				}
			}
			else
			{
				// A short segment keeps just one row, at its start.
				AddColumns(srcVertex, srcVertex + widthVector, newVertices, offset: 0f);
			}

			srcVertex = baseMesh.vertices[i % baseMesh.vertices.Length];
		}

		List<Vector3> newVertices2 = new List<Vector3>();
		srcVertex = baseMesh.vertices[0];

		// La malla original no tiene extrusion.
		
		AddColumns(baseMesh.vertices[0], baseMesh.vertices[1], newVertices2, offset: 0.2f);

		// 6 metros es la distancia.
		CurvySpline spline = GameObject.Find("MouseBuilderSpline").GetComponent<CurvySpline>();
		// Dividing 6 by the spline length turns the distance into a fraction of the spline; the
		// exit floor's second row is shifted by the vector to that point.
		float lerpValue = 6f / spline.Length;
		Vector3 dirVector = spline.Interpolate(lerpValue) - spline.Interpolate(0f);

		AddColumns(baseMesh.vertices[0] + dirVector, baseMesh.vertices[1] + dirVector, newVertices2, offset: 0.2f);

		List<int> triangles = new List<int>();

		int count = 0;

		// First pass: every vertex outside column 0 and the last row forms a triangle with its
		// left neighbour and the vertex above it in the next row; with 2 columns (stride 3),
		// vertex 4 gives (4, 3, 7).
		for (int i = 0; i < newVertices.Count - noOfColumns - 1; i++)
		{
			if (i % (noOfColumns + 1) == 0) continue;
			int[] newTriangles = new int[] {
				i				,		i - 1	,	i + noOfColumns + 1,
			};
			triangles.AddRange(newTriangles);

			count += 3;
		}

		print("next set of triangles.");
		// Second pass skips the last column and adds the other half of each quad, e.g. (4, 7, 8),
		// so each grid cell becomes two triangles.
		for (int i = 0; i < newVertices.Count - noOfColumns - 1; i++)
		{
			if (i % (noOfColumns + 1) == noOfColumns) continue;
			int[] newTriangles = new int[] {
				i				,		i + noOfColumns + 1 , i + noOfColumns + 2,
			};
			triangles.AddRange(newTriangles);

			count += 3;
		}

		Debug.Log( originalVertexCount + ", " + newVertices.Count + ", " + count + "; " + ((newVertices.Count - 2) * 3).ToString()); 

		List<int> triangles2 = new List<int>();

		int count2 = 0;

		for (int i = 0; i < newVertices2.Count - noOfColumns - 1; i++)
		{
			if (i % (noOfColumns + 1) == 0) continue;
			int[] newTriangles = new int[] {
				i				,		i - 1	,	i + noOfColumns + 1,
			};
			triangles2.AddRange(newTriangles);

			count2 += 3;
		}

		print("next set of triangles.");
		for (int i = 0; i < newVertices2.Count - noOfColumns - 1; i++)
		{
			if (i % (noOfColumns + 1) == noOfColumns) continue;
			int[] newTriangles = new int[] {
				i				,		i + noOfColumns + 1 , i + noOfColumns + 2,
			};
			triangles2.AddRange(newTriangles);

			count2 += 3;
		}
		

		List<Vector3> normals = new List<Vector3>();
		RecalculateNormals(newVertices, normals);

		List<Vector2> uvs = new List<Vector2>();
		RecalculateUVs(newVertices, uvs);

		List<Vector3> normals2 = new List<Vector3>();
		RecalculateNormals(newVertices2, normals2);

		List<Vector2> uvs2 = new List<Vector2>();
		RecalculateUVs(newVertices2, uvs2);

		GameObject go = new GameObject("Path");
		// AddColumns treats vertex positions as relative to this object, so the mesh objects are
		// placed at its position to line up with the terrain hits.
		go.transform.position = this.transform.position;
		MeshRenderer meshRend = go.AddComponent<MeshRenderer>();
		meshRend.material = Resources.Load("Materials/RoadMat") as Material;
		meshRend.castShadows = false;
		meshRend.receiveShadows = true;
		MeshFilter meshFilter = go.AddComponent<MeshFilter>();
		Mesh mesh = new Mesh();
		meshFilter.mesh = mesh;
		mesh.vertices = newVertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.normals = normals.ToArray();
		mesh.uv = uvs.ToArray();

		GameObject go2 = GameObject.Find("Exit_Floor");
		go2.transform.position = this.transform.position;
		go2.renderer.material = Resources.Load("Materials/ExitMat") as Material;
		go2.renderer.castShadows = false;
		go2.renderer.receiveShadows = true;
		Mesh mesh2 = new Mesh();
		go2.GetComponent<MeshFilter>().mesh = mesh2;
		mesh2.vertices = newVertices2.ToArray();
		mesh2.triangles = triangles2.ToArray();
		mesh2.normals = normals2.ToArray();
		mesh2.uv = uvs2.ToArray();


		
		PrintNormals( baseMesh.normals);

		PrintTangents( baseMesh.tangents ); 
		PrintNormals(mesh.normals);


		GameObject.Find("MouseBuilderPath").renderer.enabled = false;


		/////////// Vegetación en la ruta.
		float pivotYOffset = aboveTerrain;
		for (int i = 0; i < originalVertexCount; i++)
		{
			// Random.Range(0, 100) yields 0–99, so the values 0–35 skip about 36% of vertices.
			if (UnityEngine.Random.Range(0, 100) <= 35) continue; 
			if (i % 2 == 0)
			{ 	// izquierda
				
				// For an even index the next vertex is its partner across the road, so 1.3 times
				// that vector puts the probe 0.3 road widths beyond the far edge.
				Vector3 direction = baseMesh.vertices[(i + 1) % originalVertexCount] - baseMesh.vertices[i];
				float magnitud = direction.magnitude;
				direction.Normalize();
				RaycastHit[] hits = Physics.RaycastAll(baseMesh.vertices[i] + transform.position + direction * magnitud * 1.3f + Vector3.up * pivotYOffset, Vector3.down, 1000); 
				
				bool spotTaken = false;
				RaycastHit floorHit = new RaycastHit();
				foreach (RaycastHit hit in hits) 
				{
					string hitLayer =  LayerMask.LayerToName(hit.collider.gameObject.layer);
					// Any Water, Vegetation or Car hit blocks the spot, whatever the order of
					// hits; a Terrain hit supplies the placement point.
					if (hitLayer == "Water" || hitLayer == "Vegetation" || hitLayer == "Car") 
					{  
						spotTaken = true;
					}
					else if (hitLayer == "Terrain")
						floorHit = hit;
				}
				if (!spotTaken && floorHit.collider != null)
				{
					// floorHit has a collider only when terrain was hit, so a spot off the terrain
					// gets no prop.
					UnityEngine.Object prop = Resources.Load(props[UnityEngine.Random.Range(0, props.Length)]);
					Instantiate(prop, floorHit.point, Quaternion.identity);
				}
			}
			else 
			{
				// For an odd index the next vertex starts the following pair, so this probe runs
				// 1.3 times along that diagonal.
				Vector3 direction = baseMesh.vertices[(i + 1) % originalVertexCount] - baseMesh.vertices[i];
				float magnitud = direction.magnitude;
				direction.Normalize();
				RaycastHit[] hits = Physics.RaycastAll(baseMesh.vertices[i] + transform.position + direction * magnitud * 1.3f + Vector3.up * pivotYOffset, Vector3.down, 1000); 
				
				bool spotTaken = false;
				RaycastHit floorHit = new RaycastHit();
				foreach (RaycastHit hit in hits) 
				{
					string hitLayer =  LayerMask.LayerToName(hit.collider.gameObject.layer);
					if (hitLayer == "Water" || hitLayer == "Vegetation" || hitLayer == "Car") 
					{  
						spotTaken = true;
					}
					else if (hitLayer == "Terrain")
						floorHit = hit;
				}
				if (!spotTaken && floorHit.collider != null)
				{
					
					UnityEngine.Object prop = Resources.Load(props[UnityEngine.Random.Range(0, props.Length)]);
					Instantiate(prop, floorHit.point, Quaternion.identity);
				}
			}
		}

		

		
	}

	void Update()
	{
	}

	void RecalculateNormals(List<Vector3> vertices, List<Vector3> normals)
	{
		for (int i = 0; i < vertices.Count; i++)
		{
			// The normal comes from the vectors to the vertex in the next row (p2) and to the
			// right neighbour (p3); the modulo wraps the last row onto the first.
			int p2 = (noOfColumns + i + 1) % vertices.Count;
			int p3 = (i + 1) % vertices.Count;
			if (i % (noOfColumns + 1) == noOfColumns)
			{
				// The last column has no right neighbour, so it uses its left one with the
				// operands swapped to keep the same facing.
				var normal = Vector3.Cross(vertices[i - 1] - vertices[i], vertices[p2] - vertices[i]).normalized;
				// A normal pointing downward is replaced by AverageNormals, which returns straight
				// up.
				if (normal.y < 0) normal = AverageNormals(i, vertices, normals);
				normals.Add(normal);
			}
			else
			{
				var normal = Vector3.Cross(vertices[p2] - vertices[i], vertices[p3] - vertices[i]).normalized;
				if (normal.y < 0) normal = AverageNormals(i, vertices, normals);
				normals.Add(normal);
			}
		}
	}

	Vector3 AverageNormals(int currentIndex, List<Vector3> vertices, List<Vector3> normals)
	{

		return Vector3.up;
	}

	void RecalculateUVs(List<Vector3> vertices, List<Vector2> uvs)
	{
		int count = 0;
		float row = 0;
		float rowIncrease = 0.1f;
		string all = string.Empty;
		for (int i = 0; i < vertices.Count; i++)
		{
			// v rises 0.1 per row, starting at 0.1, and wraps modulo 1, so the texture repeats
			// every ten rows; u runs from 0 to 1 across a row, e.g. column 3 of 7 gives 3/7.
			if (i % (noOfColumns + 1) == 0)
			{
				count++;
				row += rowIncrease;
			}
			
			uvs.Add(new Vector2((float)(i % (noOfColumns + 1)) / (float)noOfColumns, (row) % 1));
		}
	}

	void PrintUVs(Vector2 [] uvs)
	{
	}

	void PrintNormals( Vector3[] normals)
	{
		string normalsAsString = string.Empty;
		foreach (Vector3 normal in normals)
		{
			normalsAsString += normal.ToString() + System.Environment.NewLine;
		}
		Debug.Log( normalsAsString);
	}

	void PrintTangents( Vector4[] tangents )
	{
		string tangentsAsString = string.Empty;
		foreach (Vector4 tangent in tangents)
		{
			tangentsAsString += tangent.ToString() + System.Environment.NewLine;
		}
		Debug.Log(tangentsAsString);
	}

	void CreateDebugSpheres( List<Vector3> newVertices)
	{
	}

	/// <summary>
	/// Appends one row of noOfColumns + 1 points, evenly spaced from row_left to row_right, each
	/// dropped onto the terrain when the ray finds it.
	/// </summary>
	void AddColumns(Vector3 row_left, Vector3 row_right, List<Vector3> vertices, float offset = 0.0f)
	{
		for (int i = 0; i <= noOfColumns; i++)
		{
			// An offset of exactly 0 falls back to terrainOffset, so callers passing 0 get 0.115
			// above the terrain.
			if (offset == 0.0f) offset = terrainOffset;
			Vector3[] newVertsPosition = new Vector3[] { Vector3.Lerp(row_left, row_right, (float)i / (float)noOfColumns) };
			// Attracted to terrain
			RaycastHit hit;
			// Rays start aboveTerrain up and reach 30 down, so terrain more than 15 below the
			// point is missed and the interpolated height is kept.
			if (Physics.Raycast(newVertsPosition[0] + Vector3.up * aboveTerrain + transform.position, Vector3.down, out hit, 30, terrainMask))
			{
				// Subtracting this object's height keeps y relative to it, matching x and z.
				newVertsPosition[0].y = hit.point.y + offset - transform.position.y;
			}

			vertices.AddRange(newVertsPosition);
		}
		vertex++;
	}
}
