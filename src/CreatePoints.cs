/*
 * Builds a track from mouse clicks and then adds its walls, props and pickups. Update casts each
 * left click through the "Camera Second" camera onto scene geometry and hands every hit point to
 * the RoadObjectScript found in Start. The first two hits are also stored on SceneManagerRoad, and
 * from the third on RoadObject is called on the road script. The static helpers work on the
 * finished spline and road meshes: boundary collider slices, clearing of stray objects, coins,
 * checkpoints, turn arrows, and turn walls that CreateTurnWalls gathers into the nested Wall class
 * for BuildWalls to build. Two coroutines slide the vault doors.
 */
using UnityEngine;
using System.Collections;
using EasyRoads3D;
using System.Collections.Generic;
using System.Linq;

public class CreatePoints : MonoBehaviour {
		/// <summary>
		/// Road object located in Start; each clicked point is passed to it, so Update relies on
		/// Start having run.
		/// </summary>
		private RoadObjectScript script;
		private Camera cameraSecond;
		/// <summary>
		/// While true, Update returns before reading any input.
		/// </summary>
		private bool terminoCamino;
		/// <summary>
		/// Counts only clicks whose ray hit something; the values 1 and 2 store the endpoints, and
		/// anything above 2 also calls RoadObject.
		/// </summary>
		private int noDePuntos;
		public AudioClip constructionClip;
		/// <summary>
		/// Static counters that give each slice a distinct name; they are shared by all instances
		/// and never reset, so a second build keeps numbering upward.
		/// </summary>
		private static int outterCount;
		private static int innerCount;
		/// <summary>
		/// Slice boxes reach wallHeight above and below the road edge and sit between 3 and 4
		/// thicknesses out (9 to 12 units with these values).
		/// </summary>
		private static float wallHeight = 10.0f;
		private static float wallThickness = 3.0f;
	
	
	// Use this for initialization
	void Start () {
		// GameObject.Find returns null when no object has this name, and reading .camera then
		// throws, so the scene must contain it.
		cameraSecond = GameObject.Find ("Camera Second").camera;
		script = FindObjectOfType (typeof(RoadObjectScript)) as RoadObjectScript;
		}
	
		// Update is called once per frame
	void Update () {
	
		if(this.terminoCamino){
				return;
			}
		if(Input.GetMouseButtonDown(0)){
				// Covers an object named "Camera Second" that has no Camera component.
				if(this.cameraSecond == null){
						return;
					}
				RaycastHit hitCarretera;
				//Generate a ray going out from the preview camera to where the mouse was clicked
				var rayCarretera = cameraSecond.ScreenPointToRay(Input.mousePosition);
			
				// A click that hits nothing within 10000 units adds no point and does not advance
				// noDePuntos.
				if(Physics.Raycast(rayCarretera, out hitCarretera, 10000)) {
						// Incremented before the checks below, so the first successful hit reads
						// as 1.
						noDePuntos++;
					
						Debug.Log("Corriendo fuera de WebPlayer");
						//Creamos el punto, este le pasa los datos al editor y crea el roadsegment
						this.script.CreateNewRoadPoint(hitCarretera.point);
						if(noDePuntos == 1){
								SceneManagerRoad.instance.primerPunto = hitCarretera.point;
							}
						if(noDePuntos == 2){
								SceneManagerRoad.instance.segundoPunto = hitCarretera.point;
							}
						if(noDePuntos > 2){
								// The first two points only set the manager's endpoints; each
								// later point also calls RoadObject on the road script.
								script.roadScript.RoadObject (1, 0, "", true);
							}
						Debug.Log("IMPORTANTE: Cambiar de plataforma ( PC o iOS ) para correrlo creando la pista");
				}
		}
	}

	/// <summary>
	/// Slides both vault doors from where they are now back to their originalPosition. t grows by
	/// frame time until it reaches 1.1, so this takes about 1.1 seconds; Lerp clamps t at 1, so the
	/// last tenth holds the doors in place.
	/// </summary>
	IEnumerator MoveDoors()
	{
		float t = 0;
		VaultDoors doorLeft = GameObject.Find("VaultLeft").GetComponent<VaultDoors>();
		VaultDoors doorRight = GameObject.Find("VaultRight").GetComponent<VaultDoors>();
		Vector3 doorLeftInitialPosition = doorLeft.transform.position;
		Vector3 doorRightInitialPosition = doorRight.transform.position;
		bool constructionCreated = false;

		while(t < 1.1f)
		{

			doorLeft.transform.position = Vector3.Lerp (doorLeftInitialPosition, doorLeft.originalPosition, t);
			doorRight.transform.position = Vector3.Lerp (doorRightInitialPosition, doorRight.originalPosition, t);

			if(constructionClip != null)
			{
				// The flag makes the clip play once, on the first frame after t passes 0.9, at the
				// world origin.
				if(t > .9f && !constructionCreated)
				{
					constructionCreated = true;
					AudioSource.PlayClipAtPoint(constructionClip, Vector3.zero);
				}
			}

			t += Time.deltaTime;
			// Resumes after each rendered frame, so each pass moves the doors once per frame.
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Opens the doors by 0.63 units along x, left to −x and right to +x, with the same timing as
	/// MoveDoors.
	/// </summary>
	IEnumerator RemoveDoors()
	{
		float t = 0;
		VaultDoors doorLeft = GameObject.Find("VaultLeft").GetComponent<VaultDoors>();
		VaultDoors doorRight = GameObject.Find("VaultRight").GetComponent<VaultDoors>();
		Vector3 doorLeftInitialPosition = doorLeft.transform.position;
		Vector3 doorRightInitialPosition = doorRight.transform.position;
		// Targets come from the current positions, so a second call moves the doors a further 0.63
		// apart.
		Vector3 doorLeftFinalPosition = doorLeft.transform.position + Vector3.right*-.63f;
		Vector3 doorRightFinalPosition = doorRight.transform.position + Vector3.right*.63f;
		while(t < 1.1f)
		{
			doorLeft.transform.position = Vector3.Lerp (doorLeftInitialPosition, doorLeftFinalPosition, t);
			doorRight.transform.position = Vector3.Lerp (doorRightInitialPosition, doorRightFinalPosition, t);

			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Cuts the spline path mesh into boundary slices about 5 units long. It walks the even
	/// vertices, adds the distance between each one and the previous even vertex, and cuts whenever
	/// the sum passes 5 or the walk ends. Example: with steps of 2 units, the sum reaches 6 after
	/// three steps, so that slice spans six vertex indices.
	/// </summary>
	public void CreateSlicedBoundaries()
	{
		Mesh baseMesh = (FindObjectOfType(typeof(SplinePathMeshBuilder)) as SplinePathMeshBuilder).gameObject.GetComponent<MeshFilter>().sharedMesh;
		int lastVertex = baseMesh.vertexCount; 
		float distance = 5;
		float collected = 0;
		int lastSliceIndex = 0;
		
		// i runs up to vertexCount itself; at that point currIndex wraps to 0, which closes the
		// loop back to the first vertex.
		for (int i = 2; i <= lastVertex; i+=2)
		{
			int currIndex = i % lastVertex;
			int prevIndex = ((i - 2) < 0 ? (i-2) % lastVertex + lastVertex : (i-2) % lastVertex);
			collected += (baseMesh.vertices[currIndex] - baseMesh.vertices[prevIndex]).magnitude;
			// The i == lastVertex test forces a final slice even when less than 5 units were
			// collected.
			if (collected > distance || i == lastVertex) 
			{
				// The end index may equal the vertex count; CreateSlices wraps it with modulo.
				CreateSlices (lastSliceIndex, i, baseMesh.vertices);
				lastSliceIndex = i;
				collected = 0.0f;
			}
		}
	}

	// Creates the slices for a given start and end for the range of vertices
	private void CreateSlices (int start, int end, Vector3[] baseVertices)
	{
		// Create outter collider
		CreateOutterColliders (baseVertices[end % baseVertices.Length], baseVertices[start % baseVertices.Length]);
		
		// The building vertices are offset +1, making slices complicated.
		int prevIndexEnd = (((end - 1) < 0) ? (end-1) % baseVertices.Length + baseVertices.Length : (end-1) % baseVertices.Length);
		// Example: start 0 gives (−1 % n) + n = n − 1, the last vertex, because C# % keeps the
		// sign of a negative left operand.
		int prevIndexStart = (((start - 1) < 0) ? (start-1) % baseVertices.Length + baseVertices.Length : (start-1) % baseVertices.Length);
		// Create inner collider
		CreateInnerColliders (baseVertices[prevIndexEnd], baseVertices[prevIndexStart]);
	}
	
	// Creates outter wall collider for meshes
	private static void CreateOutterColliders (Vector3 end, Vector3 start)
	{
		// Builds one convex box on the −90° yaw side of the segment and adds it as a collider on
		// the Boundaries layer.
		outterCount++;
		GameObject newWall = new GameObject("outter_slice_" + outterCount);
		newWall.layer = LayerMask.NameToLayer ("Boundaries");
		newWall.transform.position = Vector3.zero;
		Mesh newMesh = newWall.AddComponent<MeshFilter>().mesh;
		
		// normal is the segment direction rotated −90° about Y, a unit vector across the road; the
		// inner slices use +90° to reach the other side.
		Vector3 normal = Quaternion.Euler (0, -90, 0) * (end-start).normalized;
		Vector3 diff = (end - start);
		Vector3 backdiff = (start - end);
		float var = .2f;
		
		// Corners 0–3 form the bottom and 4–7 the top. Each end also extends by 20% of the segment
		// (var), so neighbouring slices overlap and leave no gap at the joints.
		Vector3[] Verts = new Vector3[8]
		{
			// down
			start + normal * wallThickness * 3 -  Vector3.up * wallHeight + backdiff * var,
			end + normal * wallThickness * 3 - Vector3.up * wallHeight + diff * var,
			end + normal * wallThickness * 4 - Vector3.up * wallHeight + diff * var,
			start + normal * wallThickness * 4 - Vector3.up * wallHeight + backdiff * var,
			
			// up
			start + Vector3.up * wallHeight + normal * wallThickness * 3 + backdiff * var,
			end + Vector3.up * wallHeight + normal * wallThickness * 3 + diff * var,
			end + Vector3.up * wallHeight + normal * wallThickness * 4 + diff * var,
			start + Vector3.up * wallHeight + normal * wallThickness * 4 + backdiff * var,
		};
		
		// Twelve triangles, two for each of the six faces of the box.
		int[] Tris = new int[36]
		{
			0, 4, 5, 0, 5, 1,
			1, 5, 6, 1 , 6, 2,
			4, 7, 6, 4, 6, 5,
			2, 6, 7, 2, 7, 3,
			3, 7, 4, 3, 4, 0,
			3, 0, 1, 3, 1, 2
		};
		
		newMesh.vertices = Verts;
		newMesh.triangles = Tris;
		GameObject center = GameObject.Find("MouseBuilderPath");
		// The corners were computed in the path mesh's own coordinates, so only the position of
		// MouseBuilderPath is added; its rotation and scale are not applied.
		newWall.transform.position += center.transform.position;
		newWall.AddComponent<MeshCollider>();
		// The MeshCollider is added after the vertices and triangles are set, and convex makes it
		// collide as a solid hull.
		newWall.GetComponent<MeshCollider>().convex = true;
	}
	
	/// <summary>
	/// Mirror of CreateOutterColliders on the +90° side. Every triangle's winding is reversed to
	/// match the flipped normal.
	/// </summary>
	private static void CreateInnerColliders (Vector3 end, Vector3 start)
	{
		innerCount++;
		GameObject newWall = new GameObject("inner_slice_" + innerCount);
		newWall.layer = LayerMask.NameToLayer ("Boundaries");
		newWall.transform.position = Vector3.zero;
		Mesh newMesh = newWall.AddComponent<MeshFilter>().mesh;

		Vector3 normal = Quaternion.Euler (0, 90, 0) * (end-start).normalized;
		Vector3 diff = (end - start);
		Vector3 backdiff = (start - end);
		float var = .2f;

		Vector3[] Verts = new Vector3[8]
		{
			// down
			start + normal * wallThickness * 3 -  Vector3.up * wallHeight + backdiff * var,
			end + normal * wallThickness * 3 - Vector3.up * wallHeight + diff * var,
			end + normal * wallThickness * 4 - Vector3.up * wallHeight + diff * var,
			start + normal * wallThickness * 4 - Vector3.up * wallHeight + backdiff * var,
			
			// up
			start + Vector3.up * wallHeight + normal * wallThickness * 3 + backdiff * var,
			end + Vector3.up * wallHeight + normal * wallThickness * 3 + diff * var,
			end + Vector3.up * wallHeight + normal * wallThickness * 4 + diff * var,
			start + Vector3.up * wallHeight + normal * wallThickness * 4 + backdiff * var,
		};
		
		int[] Tris = new int[36]
		{
			0, 5, 4, 0, 1, 5,
			1, 6, 5, 1 , 2, 6,
			4, 6, 7, 4, 5, 6,
			2, 7, 6, 2, 3, 7,
			3, 4, 7, 3, 0, 4,
			3, 1, 0, 3, 2, 1,
		};
		
		newMesh.vertices = Verts;
		newMesh.triangles = Tris;
		GameObject center = GameObject.Find("MouseBuilderPath");
		newWall.transform.position += center.transform.position;
		newWall.AddComponent<MeshCollider>();
		newWall.GetComponent<MeshCollider>().convex = true;
	}
	
	// Create static colliders for road
	public static void CreateTrackBoundaries()
	{
		// Static entry point; it throws if no CreatePoints exists in the scene.
		Debug.Log("Create sliced boundaries.");
		(FindObjectOfType(typeof(CreatePoints)) as CreatePoints).CreateSlicedBoundaries();
	
	}

	///<summary>
	/// Removes the objects that spawn in the middle of the road using range checking
	///</summary>
	public void RemoveUnnecessaryObjects()
	{
		Debug.Log("Cut unnecesary slices.");
		GameObject remover = new GameObject("Remover");
		// Anything within 10.5 units of a sample point is destroyed, except objects on the layers
		// skipped in RemoveObjectsWithin.
		float radius = 10.5f;
		CurvySpline spline = GameObject.Find("MouseBuilderSpline").GetComponent<CurvySpline>();
		float f = 0;
		// Steps of 6/Length sample the spline roughly every 6 units of length. Example: Length 600
		// gives steps of 0.01, about 111 samples from 0 to 1.1.
		while(f <= 1.1f){
				Vector3 position = spline.Interpolate(f);
				RemoveObjectsWithin (radius, position);
				f+= 6f/spline.Length;
			}
		RemoveBushesColliders ();
	}

	private void RemoveBushesColliders ()
	{
		GameObject[] bushes = GameObject.FindGameObjectsWithTag("Bushes");
		foreach (GameObject bush in bushes) {
			// Only the collider component is destroyed, so bushes stay visible but stop blocking.
			DestroyImmediate(bush.collider);
		}
	}
	
	/// <summary>
	/// Places coins along the spline, one group for each unit of the stored "Dinero" count. Group i
	/// uses the parameter span [i/5, (i+1)/5), wrapped with %1, so i = 5 covers 0 to 0.2 again.
	/// Each group has at most six coins, spaced at least three coin diameters apart, in one
	/// randomly chosen lane.
	/// </summary>
	public static void AddMoney()
	{
		print ("Start adding money.");
		int dinero = PlayerPrefs.GetInt("Dinero", 0);
		print ("money multiplier: " + dinero);
		int coinOffset = 0;
		// coinOffset is checked with > 5, so six coins (0 through 5) are placed before the rest of
		// the span is skipped.
		int maxIter = 5;
		float coinWidth = (Resources.Load ("Moneda_Si", typeof(Transform)) as Transform).renderer.bounds.extents.x;
		CurvySpline spline = GameObject.Find("MouseBuilderSpline").GetComponent<CurvySpline>();
		// A stored value of 0 or less places no coins.
		for(int i = 1; i < dinero + 1; i++)
		{
			Vector3 lastV3Position = spline.Interpolate (i/5f);
			bool creatingInitial = true;
			int rand = Random.Range(0, 100);
			float sideOffset = 0;
			// 45% left (−9 to −4), 45% right (4 to 9), 10% on the centre line.
			if(rand >=0 && rand < 45)
			{
					sideOffset = Random.Range(-9.0f, -4.0f);
				}
			else if(rand >=45 && rand < 90)
			{
					sideOffset = Random.Range(9.0f, 4.0f);
				}
			else
			{
					sideOffset = 0;
				}
			float distanceY = 1.3f;
			coinOffset = 0;
				// Steps of 0.0001 mean 2000 checks for each span of 0.2.
				for(float ft = i/5f; ft < (i+1)/5f; ft+= .0001f)
				{
					if(coinOffset > maxIter)
					{
							continue;
					}
					// Squared distances are compared. extents.x is half the width, so the spacing
					// is 6 × extents; with extents 0.5 that is 3 units. creatingInitial places the
					// first coin of each group at once.
					if((spline.Interpolate(ft%1) - lastV3Position).sqrMagnitude > coinWidth*2f*3f*(coinWidth*2f*3f) || creatingInitial)
					{
							print ("ft: " + ft + ", dist: " + (spline.Interpolate (ft % 1) - lastV3Position).magnitude + ", diam: " + coinWidth*2f*3f);
							creatingInitial = false;
							Vector3 tangent = spline.GetTangent (ft);
							tangent = tangent.normalized;
							// orto is the tangent flattened onto the ground and turned 90°, so
							// sideOffset moves the coin sideways across the track.
							Vector3 orto = (Quaternion.Euler(0, 90, 0) * new Vector3(tangent.x, 0, tangent.z)).normalized;

							bool correct = true;
							Transform moneda = Instantiate((Resources.Load("Moneda_Si", typeof(Transform)) as Transform), spline.Interpolate (ft%1) + orto*sideOffset + Vector3.up, Quaternion.identity) as Transform;
							moneda.name = "Coin_" + i + "_" + coinOffset;
							print("Creating coin: " + moneda.name);
							(FindObjectOfType(typeof(Modificando)) as Modificando).ParentAndStoreObstacle(moneda);
							coinOffset++;
							// Updated before the ground check, so a coin destroyed below still
							// sets where the next coin may go.
							lastV3Position = spline.Interpolate (ft % 1);
							//Checamos que la moneda no caiga en una rampa
							Ray ray = new Ray(moneda.transform.position, Vector3.down);
							// Rays start one unit above the spline and reach 20 units down. A
							// ramp, log or cone below, or no terrain, drops the coin; otherwise it
							// rests 1.3 above the terrain hit.
							RaycastHit[] hits = Physics.RaycastAll(ray, 20);
							Vector3 terrainPos = Vector3.zero;
							bool generaMoneda = true;
							bool hayTerreno = false;
							// RaycastAll returns hits in no fixed order, so with several Terrain
							// hits the last one listed sets the height. Any Rampa, Troncos or Cono
							// hit rejects the coin.
							foreach(RaycastHit hit in hits){
									if(hit.collider.gameObject.name.Contains("Terrain")){
											terrainPos = hit.point;
											hayTerreno = true;
										}
									if(hit.collider.gameObject.name.Contains("Rampa")){
											generaMoneda = false;
										}
									if(hit.collider.gameObject.name.Contains("Troncos")){
											generaMoneda = false;
										}
								if(hit.collider.gameObject.name.Contains("Cono")){
										generaMoneda = false;
									}
								}
							// A coin needs both no blocking prop and some terrain under it.
							if(generaMoneda && hayTerreno){
									moneda.transform.position = terrainPos + distanceY*Vector3.up;
								}else{
										DestroyImmediate(moneda.gameObject);
									}
						}
				}
		}
	}

	/// <summary>
	/// Index 0 is placed at 6/Length, about 6 units along the spline; every other index uses ft as
	/// given.
	/// </summary>
	public static void AddCheckpoint(float ft, int index)
	{
		CurvySpline spline = GameObject.Find("MouseBuilderSpline").GetComponent<CurvySpline>();
		float t = (index == 0) ? 6f/spline.Length : ft;
		Vector3 position = spline.Interpolate (t);
		float checkpointLength = 30.0f;
		float frac = checkpointLength/spline.Length;
		// The facing comes from two points a fraction frac on either side of t, scaled by t.
		// Example: Length 600 and t 0.5 give frac 0.05, so the points are at 0.525 and 0.475.
		Vector3 tangent = spline.Interpolate (t*(1 + frac)) - spline.Interpolate (t*(1 - frac) < 0 ? t*(1 - frac) + 1 : t*(1 - frac));
		Quaternion rotation = Quaternion.LookRotation (tangent);

		GameObject go = Instantiate(Resources.Load ("Props/MetaNueva")) as GameObject;
		go.name = "Checkpoint-" + TwoDigitsIndex(index);
		go.transform.position = position;
		go.transform.rotation = rotation;
		AlignCheckpointToFloor (go.transform);
		// Sends the index to every component on the checkpoint and its children that has
		// SetParameters.
		go.BroadcastMessage ("SetParameters", index);
	}

	/// <summary>
	/// Example: 7 gives "07" and 12 gives "12", so names up to 99 sort in order.
	/// </summary>
	private static string TwoDigitsIndex(int index)
	{
		if ( index < 10 )
		{
			return "0" + index.ToString();
		}

		return index.ToString();
	}

	/// <summary>
	/// Lowers the checkpoint by 0.05 for each foot whose downward ray still finds terrain. Once a
	/// foot sits below the terrain surface its ray finds nothing and that foot's flag is set.
	/// </summary>
	private static void AlignCheckpointToFloor(Transform checkpoint)
	{
		bool left = false, right = false;
		int iters = 0;
		// Because of the OR with iters < 10, the loop runs at least ten times and ends only after
		// both flags are set. A set flag stays set, but a foot that finds terrain again still
		// lowers the checkpoint.
		while(!left || !right || iters < 10)
		{
			iters++;
			RaycastHit[] hits = Physics.RaycastAll(
					checkpoint.FindChild("LeftFoot").position
					, Vector3.down
					, 100f
					, 1 << LayerMask.NameToLayer("Terrain")
				);
			if ( hits.Length > 0 )
			{
				// Both feet can lower it in the same pass, so one iteration may drop it by 0.1.
				checkpoint.transform.position -= Vector3.up * .05f; 
			}
			else
			{
				left = true;
			}

			hits = Physics.RaycastAll(
					checkpoint.FindChild("RightFoot").position
					, Vector3.down
					, 100f
					, 1 << LayerMask.NameToLayer("Terrain")
				);
			if ( hits.Length > 0 )
			{
				checkpoint.transform.position -= Vector3.up * .05f; 
			}
			else
			{

				right = true;
			}

		}
	}

	/// <summary>
	/// A change in world x of more than 7 units between two samples counts as a turn.
	/// </summary>
	private static float turnThreshold = 7.0f;
	private static float lastF;
	///<summary>
	/// Spawns arrow props on the track when an abrupt turn takes place.
	///</summary>
	public static void AddTurns()
	{
		// Resets the walker to TF 0, then advances it in 0.02 steps. The loop stops at 0.99 or
		// when f goes backwards, which happens when the walker wraps around.
		SplineWalker carSpline = FindObjectOfType(typeof(SplineWalker)) as SplineWalker;
		lastF = 0;
		carSpline.TF = 0;
		float f = 0;
		Vector3 lastPosition = carSpline.GetSplinePositionByInterpolation(out f, .02f);
		while(f < .99 && lastF <= f)
		{
			lastF = f;
			Vector3 currentPosition = carSpline.GetSplinePositionByInterpolation(out f, .02f);
			
			Vector3 turnDiff = currentPosition - lastPosition;
			// Only world x is tested, so "right" means a move toward +x, not a turn relative to
			// the car's heading. Example: a move from (0,0,0) to (8,0,3) has x 8 > 7, which gives
			// "right".
			if(turnDiff.x > turnThreshold)
			{
				CastTurn ("right", currentPosition, turnDiff.normalized);
			}
			else if (turnDiff.x < -turnThreshold)
			{
				CastTurn ("left", currentPosition, turnDiff.normalized);
			}
			lastPosition = currentPosition;
		}
	}

	private static void CastTurn(string direction, Vector3 origin, Vector3 normal) 
	{
		// Only the x share is kept, so the vector is shorter than 1. Example: normalized
		// (0.8,0,0.6) becomes (0.8,0,0), which makes the 3× back-off 2.4 units.
		normal.y = 0;
		normal.z = 0;
		if(direction == "right")
		{
			Vector3 targetDir = Quaternion.Euler (0, -90, 0) * normal;
			// Casts from 5 units above the track toward the boundary slices; hits[0] is the first
			// hit listed, not necessarily the nearest.
			RaycastHit[] hits = Physics.RaycastAll (origin + Vector3.up * 5, targetDir, 1000f, 1 << LayerMask.NameToLayer ("Boundaries"));
			if (hits.Length > 0) {
				// Steps back from the wall hit toward the track, then drops onto the terrain to
				// find where the arrow stands.
				RaycastHit[] hits2 = Physics.RaycastAll (hits [0].point - targetDir * 3, Vector3.down, 100, 1 << LayerMask.NameToLayer ("Terrain"));
				if (hits2.Length > 0) {
					// Both branches use the same prefab; only targetDir, and so the facing,
					// differs.
					Transform t = Instantiate (Resources.Load ("Props/FlechaDerecha", typeof(Transform))) as Transform;
					t.position = hits2 [0].point;
					t.forward = targetDir;
				}
			}
		}
		else
		{
			Vector3 targetDir = Quaternion.Euler (0, 90, 0) * normal;
			RaycastHit[] hits = Physics.RaycastAll (origin + Vector3.up * 5, targetDir, 1000f, 1 << LayerMask.NameToLayer ("Boundaries"));
			if (hits.Length > 0) {
				RaycastHit[] hits2 = Physics.RaycastAll (hits [0].point - targetDir * 3, Vector3.down, 100, 1 << LayerMask.NameToLayer ("Terrain"));
				if (hits2.Length > 0) {
					Transform t = Instantiate (Resources.Load ("Props/FlechaDerecha", typeof(Transform))) as Transform;
					t.position = hits2 [0].point;
					t.forward = targetDir;
				}
			}
		}
	}

	void RemoveObjectsWithin (float radius, Vector3 position)
	{
		Collider[] hitColliders = Physics.OverlapSphere(position, radius);
		foreach(Collider collider in hitColliders)
		{
			// Car, Terrain, TransparentFX, Obstacles and Coins survive. Any other collider's whole
			// GameObject is destroyed immediately.
			if(collider.gameObject.layer == LayerMask.NameToLayer("Car"))
			{
				continue;
			}
			if(collider.gameObject.layer == LayerMask.NameToLayer("Terrain"))
			{
				continue;
			}
			if(collider.gameObject.layer == LayerMask.NameToLayer ("TransparentFX"))
			{
				continue;
			}
			if(collider.gameObject.layer == LayerMask.NameToLayer("Obstacles"))
			{
				continue;
			}
			if(collider.gameObject.layer == LayerMask.NameToLayer("Coins"))
			{
				continue;
			}
			DestroyImmediate(collider.gameObject);
		}
	}

	///<summary>
	/// Creates the turn walls.
	///</summary>
	public static void CreateTurnWalls()
	{
		Mesh sourceMesh = null;
		// Scans every GameObject; if several names contain "RoadObject", the last one found
		// supplies the mesh.
		GameObject[] gos = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach (GameObject go in gos) 
		{
			if (go.name.Contains ("RoadObject")) 
			{
				sourceMesh = go.GetComponent<MeshFilter>().sharedMesh;
			}
		}

		int numberCounter = 0;
		int numberThreshold = 30;
		int flatVertex = 0;
		float flatThreshold = 15.0f;
		bool startFlat = false;
		// Finds a straight stretch to start the turn scan from. At each even vertex, the angle
		// between the chords to i+2 and i+4 must stay under 15° for 30 vertices in a row.
		for (int i = 0; i < sourceMesh.vertices.Length - 4; i+=2) {
			float ang = Vector3.Angle (sourceMesh.vertices[i] - sourceMesh.vertices[i+2], sourceMesh.vertices[i] - sourceMesh.vertices[i+4]);
			if(ang < flatThreshold)
			{
				numberCounter++;
			}
			else
				numberCounter = 0;
			if(numberCounter == numberThreshold)
			{
				startFlat = true;
				// Example: the 30th straight vertex at i = 70 gives flatVertex 40. If no stretch
				// is found, flatVertex stays 0.
				flatVertex = i - numberThreshold;
				break;
			}
		}
		if(!startFlat)
		{
			Debug.LogError("Couldn't find a flat portion. Will have to decrease threshold.");
		}
		else
		{
			Debug.Log ("Found flat portion at vertex: " + flatVertex);
		}

		List<Wall> turns = new List<Wall>();
		int currentVertex = flatVertex;
		float anguloMinimoAbrupto = Mathf.PI/2;
		// 0.25° in radians, about 0.00436; bends sharper than this belong to a wall.
		float anguloMinimoSuave = 0.25f*Mathf.PI/180;
		float accumAngle = 0;
		Wall currentWall = null;
		// Visits every even offset once, starting at flatVertex and wrapping with modulo, so a
		// turn never starts partway through the scan.
		while( currentVertex < sourceMesh.vertices.Length + flatVertex )
		{
			int firstVertex = (currentVertex  + 0) % sourceMesh.vertices.Length;
			int secondVertex = (currentVertex + 2) % sourceMesh.vertices.Length;
			int thirdVertex = (currentVertex + 4) % sourceMesh.vertices.Length;
			Vector3 v1 = (sourceMesh.vertices[firstVertex] - sourceMesh.vertices[secondVertex]).normalized;
			Vector3 v2 = (sourceMesh.vertices[firstVertex] - sourceMesh.vertices[thirdVertex]).normalized;
			// If rounding pushes the dot product past 1, Acos returns NaN. NaN fails every
			// comparison below, so that vertex leaves the wall state unchanged.
			float deltaAngle = Mathf.Acos(Vector3.Dot(v1, v2));
			// The first bent vertex after a straight run starts a new Wall; later bent vertices
			// join it.
			if(Mathf.Abs(deltaAngle) > anguloMinimoSuave && accumAngle == 0)
			{
				Debug.Log("last delta angle: " + deltaAngle + " at " + currentVertex);
				accumAngle += deltaAngle;
				currentWall = new Wall();
				currentWall.AddHeight(sourceMesh.vertices[firstVertex].y);
				currentWall.AddVertex(sourceMesh.vertices[firstVertex], firstVertex);
			}
			else if(Mathf.Abs(deltaAngle) > anguloMinimoSuave && accumAngle != 0)
			{
				Debug.Log(" at: " + currentVertex);
				currentWall.AddHeight(sourceMesh.vertices[firstVertex].y);
				currentWall.AddVertex(sourceMesh.vertices[firstVertex], firstVertex);
			}
			else if(Mathf.Abs(deltaAngle) < anguloMinimoSuave)
			{
				// A straight vertex resets accumAngle, so the next bend starts a new wall. An
				// angle exactly equal to the threshold matches no branch.
				accumAngle = 0;
			}
			currentVertex += 2;
		}
		// Builds every Wall created above.
		Wall.BuildWalls();
	}
	/// <summary>
	/// Every Wall registers itself in wallsList on construction. BuildWalls builds them and clears
	/// the list, so a later run builds only its own walls.
	/// </summary>
	public class Wall
	{
		/// <summary>
		/// Each wall mesh uses exactly 220 vertices: 110 road vertices taken every second index,
		/// each with a bottom and a top copy.
		/// </summary>
		private const int MAX_WALL_VERTICES = 220;
		/// <summary>
		/// Used inside Wall in place of CreatePoints' wallHeight of 10.
		/// </summary>
		private const float wallHeight = 5;
		private List<Vector3> verticesList;
		private List<int> verticesPositionList;
		private static List<Wall> wallsList = new List<Wall>();
		/// <summary>
		/// Starts at 0 and only rises, so negative y values leave it at 0.
		/// </summary>
		private float highestY;
		private int roadVertexIndex;

		public Wall ()
		{
			wallsList.Add(this);
			this.verticesList = new List<Vector3>();
			this.verticesPositionList = new List<int>();
			this.highestY = 0;
		}

		public void AddHeight(float y)
		{
			if(y > highestY)
				highestY = y;
		}
		public void AddVertex(Vector3 vertex, int position)
		{
			verticesList.Add (vertex);
			verticesPositionList.Add (position); 
		}

		/// <summary>
		/// Looks up the road mesh the same way CreateTurnWalls does and turns each registered wall
		/// into a strip mesh centred on its first road vertex.
		/// </summary>
		public static void BuildWalls()
		{
			Mesh sourceMesh = null;
			GameObject[] gos = FindObjectsOfType(typeof(GameObject)) as GameObject[];
			foreach (GameObject go in gos) 
			{
				if (go.name.Contains ("RoadObject")) 
				{
					sourceMesh = go.GetComponent<MeshFilter>().sharedMesh;
				}
			}

			int counter = 0;
			foreach(Wall wall in wallsList)
			{
				// Walls with fewer than four vertices are skipped, though they are still cleared
				// at the end.
				if(wall.verticesList.Count < 4)
					continue;
				GameObject turnWall = new GameObject("WallTurn_" + counter);
				Mesh customMesh = new Mesh();

				Vector3[] Verts = new Vector3[MAX_WALL_VERTICES];
				Vector2[] UVs = new Vector2[MAX_WALL_VERTICES];
				int[] Tris = new int[(MAX_WALL_VERTICES - 2) * 3];

				// Example: a first position of 300 gives a start of 191, so vertices 191, 193, …
				// 409 are used.
				int startingVertex = ((wall.verticesPositionList[0] - MAX_WALL_VERTICES/2) + 1) % sourceMesh.vertices.Length;
				for (int i = 0; i < MAX_WALL_VERTICES; i += 2)
				{
					int currentVertex = (startingVertex + i) % sourceMesh.vertices.Length;
					// C# % keeps the sign of a negative left operand, so adding the length brings
					// indices before 0 back into range.
					currentVertex = currentVertex < 0 ? sourceMesh.vertices.Length + currentVertex : currentVertex;
					Verts[i] = new Vector3(sourceMesh.vertices[currentVertex].x,sourceMesh.vertices[currentVertex].y, sourceMesh.vertices[currentVertex].z);
					Verts[i+1] = new Vector3(sourceMesh.vertices[currentVertex].x,sourceMesh.vertices[currentVertex].y + wallHeight, sourceMesh.vertices[currentVertex].z);
				}
				int tempCount = 0; 
				// Triangle k uses vertices k, k+1 and k+2, giving 218 triangles over the strip.
				for(int i = 0; i < Tris.Length; i+= 3)
				{
					Tris[i] = tempCount;
					Tris[i+1] = tempCount+1;
					Tris[i+2] = tempCount+2;
					tempCount++;
				}
				for(int i = 0; i < MAX_WALL_VERTICES; i+=2)
				{
					// u runs from 0 to 218/220 along the wall; v is 0 at the bottom and 1 at the
					// top.
					UVs[i] = new Vector2((float)i/MAX_WALL_VERTICES, 0);
					UVs[i+1] = new Vector2((float)i/MAX_WALL_VERTICES, 1);
				}
				customMesh.vertices = Verts;
				customMesh.triangles = Tris;
				customMesh.uv = UVs;
				turnWall.AddComponent<MeshFilter>().mesh = customMesh;
				turnWall.AddComponent<ScrollMaterial>();
				turnWall.AddComponent<MeshCollider>();
				Material newMaterial = Resources.Load ("Materials/TurnArrow") as Material;	
				turnWall.AddComponent<MeshRenderer>().material = newMaterial;
				// The scale is set on the loaded material itself: 20 repeats along u, or −20 in
				// the DriveTesting level.
				newMaterial.SetTextureScale ("_MainTex", new Vector2(20 * (Application.loadedLevelName=="DriveTesting"?-1:1), 1));
				counter++;
			}
			// Clearing the list means a later CreateTurnWalls builds only the walls it creates.
			wallsList.Clear();
		}
	}

	/// <summary>
	/// Passes this component to SceneManagerRoad's EstablecidoEstadoEvent.
	/// </summary>
	private void SacarBotones()
	{
		SceneManagerRoad.instance.EstablecidoEstadoEvent(this);
	}
}
