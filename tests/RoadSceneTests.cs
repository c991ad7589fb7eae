/*
 * Exercises a road-building scene from end to end. Clicks on the terrain lay markers, and
 * SacarBotones turns them into a spline and a drawn mesh. Drops then place obstacles, and static
 * CreatePoints calls add walls, coins, checkpoints and turn arrows. Most tests start from Drawn,
 * which clicks the eight-point Loop, and check positions against the spline and against the Ground
 * raycast. Saved obstacle data is read back from GameController.instance as JSON-like strings.
 */
using System.Linq;
using JeepOffRoadMaker;
using UnityEngine;
using Xunit;

public class RoadSceneTests {
	/// <summary>
	/// Eight points ringed about the origin at a radius of about 90 to 95, in order around the
	/// loop; Drawn can scale them outward.
	/// </summary>
	static readonly float[][] Loop = {
		new float[] { 0, -90 }, new float[] { 70, -60 }, new float[] { 95, 10 }, new float[] { 60, 80 },
		new float[] { -10, 95 }, new float[] { -80, 60 }, new float[] { -95, -10 }, new float[] { -60, -70 } };

	/// <summary>
	/// Scale multiplies both coordinates, so at 1.55 the corner (95, 10) lands at (147.25, 15.5),
	/// which the edge-of-terrain cases rely on.
	/// </summary>
	static RoadScene Drawn(float scale = 1) {
		RoadScene scene = new RoadScene();
		foreach (float[] p in Loop) scene.Click(p[0] * scale, p[1] * scale);
		scene.SacarBotones();
		return scene;
	}

	/// <summary>
	/// Casts from height 100 down 200 units against layer 11 alone, and fails the test if nothing
	/// is hit, so a point with no ground under it cannot pass unnoticed.
	/// </summary>
	static float Ground(Vector3 p) {
		RaycastHit hit;
		Assert.True(Physics.Raycast(new Vector3(p.x, 100, p.z), Vector3.down, out hit, 200, 1 << 11));
		return hit.point.y;
	}

	/// <summary>
	/// Matches by substring, so clones and numbered copies of a name are counted too.
	/// </summary>
	static GameObject[] Named(string part) {
		return ((GameObject[])Object.FindObjectsOfType(typeof(GameObject))).Where(g => g.name.Contains(part)).ToArray();
	}

	[Fact]
	public void ClicksOnTheTerrainLayRoadPoints() {
		RoadScene scene = new RoadScene();
		Assert.True(scene.Click(0, -90));
		Assert.True(scene.Click(70, -60));
		// A click at (400, 400) is refused and adds no marker, as the final count of four shows;
		// two accepted clicks still give no RoadObject.
		Assert.False(scene.Click(400, 400));
		Assert.Null(GameObject.Find("RoadObject"));
		Assert.Equal(scene.markers[0], scene.manager.primerPunto);
		Assert.Equal(scene.markers[1], scene.manager.segundoPunto);
		// Each marker's height must equal the ground height to three decimals.
		Assert.Equal(Ground(scene.markers[0]), scene.markers[0].y, 3);
		Assert.True(scene.Click(95, 10));
		// The mesh is captured after the third click so that the growth caused by the fourth click
		// is measured on the same mesh.
		Mesh road = GameObject.Find("RoadObject").GetComponent<MeshFilter>().sharedMesh;
		int vertices = road.vertexCount;
		Assert.True(scene.Click(60, 80));
		Assert.True(road.vertexCount > vertices);
		Assert.Equal(4, scene.markers.Count);
	}

	[Fact]
	public void SacarBotonesLaysTheSplineAndTheDrawnMeshThroughTheClicks() {
		RoadScene scene = Drawn();
		Assert.Equal(SceneManagerRoad.EstadoEscena.MODIFICANDO, scene.manager.estado);
		Assert.Equal(scene.markers, scene.manager.puntosOriginales);
		foreach (Vector3 p in scene.markers)
			Assert.True((scene.spline.Interpolate(scene.spline.GetNearestPointTF(p)) - p).magnitude < 0.1f);
		Vector3[] v = scene.path.GetComponent<MeshFilter>().sharedMesh.vertices;
		// There is one vertex pair per two units of spline length, so a length of 600 gives 300
		// pairs and 600 vertices.
		Assert.Equal(Mathf.RoundToInt(scene.spline.Length / 2), v.Length / 2);
		// The first pair spans 6.4 units across, to two decimals.
		Assert.Equal(6.4f, (v[0] - v[1]).magnitude, 2);
		// Vertices 10 and 11 form pair 5, whose midpoint must sit at spline parameter 5 / pairs,
		// for example 5/300 when there are 300 pairs.
		Assert.True(((v[10] + v[11]) / 2 - scene.spline.Interpolate(5f / (v.Length / 2))).magnitude < 0.01f);
	}

	[Fact]
	public void VaultDoorsOpenThenCloseBackPlayingTheClipOnce() {
		RoadScene scene = new RoadScene();
		Transform left = GameObject.Find("VaultLeft").transform, right = GameObject.Find("VaultRight").transform;
		Vector3 leftStart = left.position, rightStart = right.position;
		// RemoveDoors slides each door 0.63 outward along x without sound; MoveDoors brings them
		// back and plays the Construccion clip exactly once.
		scene.Doors("RemoveDoors");
		Assert.Equal(leftStart + new Vector3(-0.63f, 0, 0), left.position);
		Assert.Equal(rightStart + new Vector3(0.63f, 0, 0), right.position);
		Assert.Empty(Host.played);
		scene.Doors("MoveDoors");
		Assert.Equal(leftStart, left.position);
		Assert.Equal(rightStart, right.position);
		Assert.Equal(new[] { "Construccion" }, Host.played.Select(c => c.name));
	}

	[Fact]
	public void ADropOnTheRoadIsStoredWithItsIndicatorAndSaved() {
		RoadScene scene = Drawn();
		Assert.True(scene.Drop("RAMPA", 70, -60));
		Transform rampa = scene.manager.obstaculos.GetChild(0);
		Assert.Equal("Rampa(Clone)", rampa.name);
		Assert.True((rampa.position - scene.markers[1]).magnitude < 0.01f);
		Assert.Equal("GUI_Rampa(Clone)", scene.manager.indicadores.GetChild(0).name);
		Assert.Equal(SceneManagerRoad.AccionesConCamino.NULL, scene.manager.accion);
		// Saved positions end with the new ramp's coordinates formatted "0.0##", so 70 becomes
		// "70.0". The types list opens with a "NO" entry ahead of the first real obstacle and has
		// no closing bracket.
		Assert.EndsWith("},{\"x\":\"70.0\",\"y\":\"" + rampa.position.y.ToString("0.0##") + "\",\"z\":\"-60.0\"}", GameController.instance.posicionObstaculos_Db);
		Assert.Equal("[{\"tipo\":\"NO\"},{\"tipo\":\"RAMPA\"}", GameController.instance.tipoObstaculos_Db);
	}

	[Fact]
	public void DropsOffTheRoadOrPastTheCapPlaceNothing() {
		RoadScene scene = Drawn();
		string saved = GameController.instance.posicionObstaculos_Db;
		// A drop at the centre of the loop is off the road: it returns false, resets accion to
		// NULL and leaves the saved string unchanged.
		Assert.False(scene.Drop("CONOS", 0, 0));
		Assert.Equal(SceneManagerRoad.AccionesConCamino.NULL, scene.manager.accion);
		Assert.Equal(saved, GameController.instance.posicionObstaculos_Db);

		// The count is set to floor(length / 35), for example 17 for a length of 600. One more
		// drop is still accepted, but the next is refused and, unlike an off-road drop, leaves
		// accion at PIEDRAS.
		scene.modificando.NoDeObstaculos = Mathf.FloorToInt(scene.spline.Length / 35f);
		Assert.True(scene.Drop("PIEDRAS", 70, -60));
		Assert.False(scene.Drop("PIEDRAS", 95, 10));
		Assert.Equal(SceneManagerRoad.AccionesConCamino.PIEDRAS, scene.manager.accion);
	}

	[Fact]
	public void AlignObstaclesPutsThemAlongTheRoadAndSavesWhereTheyEnded() {
		RoadScene scene = Drawn();
		scene.Drop("TRONCO", 70, -60);
		scene.Drop("CONOS", 60, 80);
		scene.Drop("PIEDRAS", -10, 95);
		scene.modificando.AlignObstacles();
		Transform tronco = scene.manager.obstaculos.GetChild(0), conos = scene.manager.obstaculos.GetChild(1), piedras = scene.manager.obstaculos.GetChild(2);
		Vector3 centro = scene.spline.Interpolate(scene.spline.GetNearestPointTF(tronco.position));
		// Logs must end 7.2 units sideways from the centreline, measured in x and z only, and sit
		// 0.05 below the ground.
		Assert.Equal(7.2f, new Vector3(tronco.position.x - centro.x, 0, tronco.position.z - centro.z).magnitude, 1);
		Assert.Equal(Ground(tronco.position) - 0.05f, tronco.position.y, 2);
		// Each cone inside the group is grounded on its own, not only the group root.
		foreach (string cono in new[] { "cono_1", "cono_2" })
			Assert.Equal(Ground(conos.Find(cono).position), conos.Find(cono).position.y, 2);
		// Stones only need their origin to be less than 0.3 above the ground.
		Assert.True(piedras.position.y - 0.3f < Ground(piedras.position));
		Assert.Equal("[{\"tipo\":\"NO\"},{\"tipo\":\"TRONCO\"},{\"tipo\":\"CONOS\"},{\"tipo\":\"PIEDRAS\"}", GameController.instance.tipoObstaculos_Db);
		// The saved positions are the aligned ones, not the points where the obstacles were
		// dropped.
		Assert.Contains("{\"x\":\"" + tronco.position.x.ToString("0.0##") + "\",\"y\":\"" + tronco.position.y.ToString("0.0##"), GameController.instance.posicionObstaculos_Db);
	}

	[Fact]
	public void LogsAndRampsOverNoTerrainAreDestroyedAndNotSaved() {
		RoadScene scene = Drawn();
		scene.Drop("TRONCO", 70, -60);
		scene.Drop("RAMPA", 60, 80);
		// With the terrain gone, the log and the ramp are both destroyed during alignment, and the
		// types list keeps only its "NO" entry.
		Object.DestroyImmediate(GameObject.Find("Terrain"));
		scene.modificando.AlignObstacles();
		Assert.Equal(0, scene.manager.obstaculos.childCount);
		Assert.Equal("[{\"tipo\":\"NO\"}", GameController.instance.tipoObstaculos_Db);
	}

	[Fact]
	public void ASavedTrackRebuildsItsObstaclesAndSkipsUnlistedTypes() {
		RoadScene scene = Drawn();
		scene.Drop("PIEDRAS", 70, -60);
		scene.modificando.AlignObstacles();
		Vector3 donde = scene.manager.obstaculos.GetChild(0).position;
		// The saved strings lack their closing bracket, so the test appends one extra position and
		// a BARRIL type before closing each array. The expected count of two is the aligned stones
		// plus one rebuilt copy at the same spot.
		string pista = "{\"pistas\":[{\"pos_obstaculos\":" + GameController.instance.posicionObstaculos_Db + ",{\"x\":\"1\",\"y\":\"2\",\"z\":\"3\"}]"
			+ ",\"tipo_obstaculos\":" + GameController.instance.tipoObstaculos_Db + ",{\"tipo\":\"BARRIL\"}]}]}";
		scene.LoadTrack(pista, 0);
		Assert.Equal(2, scene.manager.obstaculos.childCount);
		Assert.Equal("Piedras(Clone)", scene.manager.obstaculos.GetChild(1).name);
		Assert.True((scene.manager.obstaculos.GetChild(1).position - donde).magnitude < 0.001f);
	}

	[Fact]
	public void ReplaceMeshAddVegetationLaysThePathOnTheTerrain() {
		RoadScene scene = Drawn();
		scene.path.GetComponent<AdaptiveMesh>().ReplaceMeshAddVegetation();
		Mesh path = GameObject.Find("Path").GetComponent<MeshFilter>().sharedMesh;
		// The path mesh is built from rows of seven vertices, with at least as many rows as the
		// drawn mesh had pairs.
		Assert.Equal(0, path.vertexCount % 7);
		Assert.True(path.vertexCount / 7 >= scene.path.GetComponent<MeshFilter>().sharedMesh.vertexCount / 2);
		// Every 97th vertex is sampled to keep the raycasts few; each sampled vertex must sit
		// 0.115 above the ground.
		foreach (Vector3 v in path.vertices.Where((v, i) => i % 97 == 0))
			Assert.Equal(Ground(v) + 0.115f, v.y, 2);
		Assert.Equal(14, GameObject.Find("Exit_Floor").GetComponent<MeshFilter>().sharedMesh.vertexCount);
		// The drawn mesh is hidden once it is replaced, and billboard props must exist.
		Assert.False(scene.path.renderer.enabled);
		Assert.NotEmpty(Object.FindObjectsOfType(typeof(PropBillboard)));

		// Beside a road at the terrain's edge, a spot with no terrain under it gets no prop.
		scene = Drawn(1.55f);
		scene.path.GetComponent<AdaptiveMesh>().ReplaceMeshAddVegetation();
		Assert.All(Object.FindObjectsOfType(typeof(PropBillboard)), p => Assert.NotEqual(Vector3.zero, ((PropBillboard)p).transform.position));
	}

	[Fact]
	public void BoundariesStandBesideTheRoadAndWhatIsOnItIsRemoved() {
		RoadScene scene = Drawn();
		int rocas = Named("Roca_Escenario").Length;
		CreatePoints.CreateTrackBoundaries();
		GameObject[] walls = Named("_slice_");
		// There must be more than one wall slice per six units of length, all on the Boundaries
		// layer.
		Assert.True(walls.Length > scene.spline.Length / 6);
		Assert.All(walls, w => Assert.Equal(LayerMask.NameToLayer("Boundaries"), w.layer));
		scene.roadNetwork.GetComponent<CreatePoints>().RemoveUnnecessaryObjects();
		GameObject[] left = Named("Roca_Escenario");
		// Removal must keep at least one scenery rock and drop at least one. Each survivor stands
		// more than 10.5 from the centreline, and the wall slices are left untouched.
		Assert.InRange(left.Length, 1, rocas - 1);
		Assert.All(left, r => Assert.True((scene.spline.Interpolate(scene.spline.GetNearestPointTF(r.transform.position)) - r.transform.position).magnitude > 10.5f));
		Assert.Equal(walls.Length, Named("_slice_").Length);
	}

	[Fact]
	public void AddMoneyLaysCoinGroupsOverTheTerrainButNotOnARamp() {
		RoadScene scene = Drawn();
		// With Dinero at 2 the track gets twelve coins, including one named Coin_2_5, each 1.3
		// above the ground.
		PlayerPrefs.SetInt("Dinero", 2);
		CreatePoints.AddMoney();
		RestarSumarPuntos[] coins = Object.FindObjectsOfType(typeof(RestarSumarPuntos)).Cast<RestarSumarPuntos>().ToArray();
		Assert.Equal(12, coins.Length);
		Assert.Contains(coins, c => c.name == "Coin_2_5");
		Assert.All(coins, c => Assert.Equal(Ground(c.transform.position) + 1.3f, c.transform.position.y, 2));

		scene = Drawn();
		PlayerPrefs.SetInt("Dinero", 2);
		// A 400 by 400 box lowered to y = -20 spans the whole loop, and with it present no coins
		// are placed.
		GameObject rampa = new GameObject("Rampa_Grande");
		rampa.AddComponent<MeshFilter>().mesh = RoadScene.Box(new Vector3(400, 1, 400));
		rampa.AddComponent<MeshCollider>();
		rampa.transform.position = new Vector3(0, -20, 0);
		CreatePoints.AddMoney();
		Assert.Empty(Object.FindObjectsOfType(typeof(RestarSumarPuntos)));

		// Beside a road at the terrain's edge, a coin with no terrain under it is dropped.
		scene = Drawn(1.55f);
		PlayerPrefs.SetInt("Dinero", 5);
		CreatePoints.AddMoney();
		// With Dinero at 5 on the widened loop, no coin may sit at (0, 1.3, 0).
		Assert.All(Object.FindObjectsOfType(typeof(RestarSumarPuntos)), c => Assert.NotEqual(new Vector3(0, 1.3f, 0), ((RestarSumarPuntos)c).transform.position));
	}

	[Fact]
	public void CheckpointsAreNamedPlacedAndSetDownOnTheTerrain() {
		RoadScene scene = Drawn();
		// Indices are written with two digits. Index 0 ignores the given parameter and lands 6
		// units along the spline, for example at parameter 0.01 for a length of 600.
		CreatePoints.AddCheckpoint(0.5f, 3);
		CreatePoints.AddCheckpoint(0.5f, 0);
		Transform tres = GameObject.Find("Checkpoint-03").transform, cero = GameObject.Find("Checkpoint-00").transform;
		Vector3 esperado = scene.spline.Interpolate(0.5f), inicio = scene.spline.Interpolate(6f / scene.spline.Length);
		Assert.Equal(new Vector2(esperado.x, esperado.z), new Vector2(tres.position.x, tres.position.z));
		Assert.Equal(new Vector2(inicio.x, inicio.z), new Vector2(cero.position.x, cero.position.z));
		// Checkpoints face along the tangent within 10 degrees, and both feet sink below the
		// ground.
		Assert.True(Vector3.Angle(tres.forward, scene.spline.GetTangent(0.5f)) < 10);
		Assert.Equal(3, tres.GetComponent<Checkpoint>().index);
		Assert.Equal(0, cero.GetComponent<Checkpoint>().index);
		foreach (string pie in new[] { "LeftFoot", "RightFoot" })
			Assert.True(tres.Find(pie).position.y < Ground(tres.Find(pie).position));
	}

	[Fact]
	public void TurnsGetArrowsOnBothSidesAndWallsWithScrollingArrows() {
		RoadScene scene = Drawn();
		CreatePoints.CreateTrackBoundaries();
		CreatePoints.AddTurns();
		// Right arrows must appear on both sides of z = 0 and rest on the ground.
		GameObject[] flechas = Named("FlechaDerecha(Clone)");
		Assert.Contains(flechas, f => f.transform.position.z > 0);
		Assert.Contains(flechas, f => f.transform.position.z < 0);
		Assert.All(flechas, f => Assert.Equal(Ground(f.transform.position), f.transform.position.y, 2));

		CreatePoints.CreateTurnWalls();
		GameObject wall = GameObject.Find("WallTurn_0");
		// The turn wall's 220-vertex mesh is shared with its collider. Its texture scale in x is
		// 20, and after one second the offset has scrolled to 0.5.
		Assert.Equal(220, wall.GetComponent<MeshFilter>().sharedMesh.vertexCount);
		Assert.Same(wall.GetComponent<MeshFilter>().sharedMesh, wall.GetComponent<MeshCollider>().sharedMesh);
		Assert.Equal(20, wall.renderer.sharedMaterial.GetTextureScale("_MainTex").x);
		Host.Seconds(1);
		Assert.Equal(0.5f, wall.renderer.material.GetTextureOffset("_MainTex").x, 2);

		// A new track whose first corner comes before the flat portion: four walls, its own only.
		scene = new RoadScene();
		foreach (float[] p in new[] { new float[] { 85, -90 }, new float[] { 90, -90 }, new float[] { 90, 90 }, new float[] { -90, 90 }, new float[] { -90, -90 } })
			scene.Click(p[0], p[1]);
		CreatePoints.CreateTurnWalls();
		GameObject[] walls = Named("WallTurn_");
		Assert.Equal(4, walls.Length);
		// The first corner, at (90, -90), is only 5 units past the start. One wall must reach
		// within 5 units of that corner, compared in x and z only, since each vertex keeps its own
		// y.
		Assert.Contains(walls, w => w.GetComponent<MeshFilter>().sharedMesh.vertices.Any(v => (v - new Vector3(90, v.y, -90)).magnitude < 5));
	}

	[Fact]
	public void DrivingThroughACoinCountsItOnceAndShowsIt() {
		RoadScene scene = Drawn();
		Vector3 p = scene.spline.Interpolate(0.25f);
		Object.Instantiate(Resources.Load("Moneda_Si"), new Vector3(p.x, RoadScene.Height(p.x, p.z) + 1.3f, p.z), Quaternion.identity);
		// Remolque is a large box with a rigidbody, parked 1000 units below the track.
		GameObject otro = new GameObject("Remolque");
		otro.AddComponent<MeshFilter>().mesh = RoadScene.Box(Vector3.one * 400);
		otro.AddComponent<MeshCollider>();
		otro.AddComponent<Rigidbody>();
		otro.transform.position = new Vector3(0, -1000, 0);

		// Drive returns 1 for the single coin on the road; the counter text then shows 1, and the
		// camera gains one child 0.5 away.
		Assert.Equal(1, scene.Drive(new[] { 0f }, 200));
		Assert.Equal("1", scene.manager.textoMonedas.text);
		Assert.Equal(1, scene.carCamera.transform.childCount);
		Assert.Equal(0.5f, (scene.carCamera.transform.GetChild(0).position - scene.carCamera.transform.position).magnitude, 2);

		// A coin placed at Remolque is also counted after one frame, which raises the track total
		// to 2.
		Object.Instantiate(Resources.Load("Moneda_Si"), otro.transform.position, Quaternion.identity);
		Host.Frame();
		Assert.Equal(2, scene.manager.intMonedasPista);
	}

	[Fact]
	public void ThePropsTheCarAndTheObstaclesFollowTheDrive() {
		RoadScene scene = Drawn();
		scene.Drop("CONOS", 70, -60);
		GameObject prop = Object.Instantiate(Resources.Load("Props/Palmera"), new Vector3(20, 0, 20), Quaternion.identity) as GameObject;
		// The car starts midway between the last and first markers, on the closing stretch of the
		// loop.
		scene.car.transform.position = (scene.markers[7] + scene.markers[0]) / 2;
		scene.car.AddComponent<PatternTracking>();
		// Estableciendo is broadcast to the obstacles, after which every collider under them must
		// be enabled.
		scene.manager.obstaculos.BroadcastMessage("Estableciendo");
		Host.Frame();
		// After one frame, PatternTracking reports a deltaTime of 0.5.
		Assert.Equal(0.5f, scene.car.GetComponent<PatternTracking>().deltaTime, 2);
		Assert.All(scene.manager.obstaculos.GetComponentsInChildren<Collider>(), c => Assert.True(c.enabled));
		Vector3 hacia = scene.carCamera.transform.position - prop.transform.position;
		// The palm turns to face the camera in the horizontal plane and stays upright.
		Assert.True(Vector3.Angle(prop.transform.forward, new Vector3(hacia.x, 0, hacia.z)) < 0.1f);
		Assert.Equal(0, prop.transform.forward.y, 3);
	}
}
