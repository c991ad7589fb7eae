// The host's part for the road scene: builds the scene in code as the engine would load it, with blank
// placeholder assets, and plays what the player does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EasyRoads3D;
using UnityEngine;

/// <summary>
/// The constructor builds the road scene's objects in code. Each numbered public method then
/// performs one player action or animation event and runs frames so the game's scripts react; the
/// numbers match the steps Program.Road prints.
/// </summary>
public class RoadScene {
	public GameObject roadNetwork, path, car, carCamera;
	public Camera cameraSecond;
	public CurvySpline spline;
	public Modificando modificando;

	/// <summary>
	/// Host.Reset runs before anything is created, and the constructor ends with one frame once
	/// every object exists.
	/// </summary>
	public RoadScene(int seed = 1) {
		Host.Reset();
		// Seeding before the level loads and before any component exists makes UnityEngine.Random
		// give the same values in the same order for the same seed.
		UnityEngine.Random.InitState(seed);
		Host.LoadLevel(2, "RoadScene");
		// Must come before the Load and Resources.Load calls below, which read the paths it
		// registers.
		RegisterAssets();

		new GameObject("GameController").AddComponent<GameController>();
		GameObject terrain = Solid("Terrain", "Terrain", TerrainMesh(), false);
		terrain.AddComponent<MeshRenderer>();
		cameraSecond = new GameObject("Camera Second").AddComponent<Camera>();
		cameraSecond.transform.position = new Vector3(0, 250, 0);
		// Camera Second is 250 units up and pitched 90 degrees to look straight down, so
		// ScreenPoint turns a terrain x, z into a point on its screen.
		cameraSecond.transform.rotation = Quaternion.Euler(90, 0, 0);
		Camera gui = new GameObject("CameraObstaculosGUI").AddComponent<Camera>();
		gui.transform.position = new Vector3(0, 500, 0);
		gui.transform.rotation = Quaternion.Euler(90, 0, 0);
		foreach (string name in new[] { "GUI_Rampa", "GUI_Conos", "GUI_Tronco", "GUI_Piedras" })
			new GameObject(name).transform.position = new Vector3(0, -1000, 0);
		carCamera = new GameObject("CarCamera");
		carCamera.AddComponent<Camera>();
		foreach (int side in new[] { -1, 1 }) {
			GameObject door = new GameObject(side < 0 ? "VaultLeft" : "VaultRight");
			// The doors stand 0.5 units either side of x = 0 at z = -300; VaultDoors records this
			// as originalPosition in its Awake.
			door.transform.position = new Vector3(side * 0.5f, 0, -300);
			door.AddComponent<VaultDoors>();
		}
		// Scenery that the road may run through.
		for (int x = -140; x <= 140; x += 20)
			for (int z = -140; z <= 140; z += 20)
				Solid("Roca_Escenario", "Default", Box(new Vector3(2, 2, 2)), false).transform.position = new Vector3(x, Height(x, z), z);
		new GameObject("Exit_Floor").AddComponent<MeshFilter>().gameObject.AddComponent<MeshRenderer>();

		SceneManagerRoad manager = new GameObject("SceneManagerRoad").AddComponent<SceneManagerRoad>();
		manager.obstaculos = new GameObject("Obstaculos").transform;
		manager.indicadores = new GameObject("Indicadores").transform;
		manager.textoMonedas = new GameObject("TextoMonedas").AddComponent<TextMesh>();

		spline = new GameObject("MouseBuilderSpline").AddComponent<CurvySpline>();
		path = new GameObject("MouseBuilderPath") { layer = LayerMask.NameToLayer("TransparentFX") };
		path.AddComponent<MeshFilter>().mesh.name = "MouseBuilderMesh";
		path.AddComponent<MeshRenderer>();
		path.AddComponent<MeshCollider>();
		path.AddComponent<SplinePathMeshBuilder>().Spline = spline;
		modificando = path.AddComponent<Modificando>();
		modificando.prefabPiedras = Load("Obstaculos/Piedras");
		modificando.prefabConos = Load("Obstaculos/Conos");
		modificando.prefabRampa = Load("Obstaculos/Rampa");
		modificando.prefabTroncos = Load("Obstaculos/Troncos");
		path.AddComponent<AdaptiveMesh>();

		roadNetwork = new GameObject("Road Network");
		roadNetwork.AddComponent<RoadObjectScript>();
		roadNetwork.AddComponent<CreatePoints>().constructionClip = Resources.Load("Audio/FX/Construccion") as AudioClip;

		car = Solid("Jeep", "Car", Box(new Vector3(2, 1.5f, 4)), false);
		// The car waits 2000 units below the scene until Drive places it on the road.
		car.transform.position = new Vector3(0, -2000, 0);
		car.AddComponent<Rigidbody>();
		car.AddComponent<SplineWalker>().Spline = spline;
		new GameObject("CarroGaraje").AddComponent<RotateCarro>();
		new GameObject("PistasJeep").AddComponent<PistasJeep>();
		Pickables pickables = new GameObject("Pickables").AddComponent<Pickables>();
		pickables.points = Load("Puntos");
		pickables.coin = Resources.Load("Audio/FX/SonidoMoneda") as AudioClip;
		Host.Frame();
	}

	/// <summary>
	/// Loads as Transform, so the prefab fields get the asset's Transform; the as cast gives null
	/// rather than throwing for any other result.
	/// </summary>
	static Transform Load(string path) { return Resources.Load(path, typeof(Transform)) as Transform; }

	/// <summary>
	/// Each Host.Asset call pairs a path with a factory. The lambdas capture the foreach variables,
	/// which C# makes fresh for each pass, so each asset gets its own name.
	/// </summary>
	static void RegisterAssets() {
		foreach (string clip in new[] { "Audio/FX/SonidoMoneda", "Audio/FX/Construccion" })
			Host.Asset(clip, () => new AudioClip { name = Path.GetFileName(clip) });
		foreach (string material in new[] { "Materials/TurnArrow", "Materials/RoadMat", "Materials/ExitMat" })
			Host.Asset(material, () => new Material { name = Path.GetFileName(material) });
		Host.Asset("Moneda_Si", () => Coin("Moneda_Si"));
		Host.Asset("Puntos", () => new GameObject("Puntos"));
		Host.Asset("Props/FlechaDerecha", () => new GameObject("FlechaDerecha"));
		Host.Asset("Props/MetaNueva", () => {
			GameObject meta = new GameObject("MetaNueva");
			meta.AddComponent<Checkpoint>();
			Child(meta, "LeftFoot", new Vector3(-4, 0, 0));
			Child(meta, "RightFoot", new Vector3(4, 0, 0));
			return meta;
		});
		foreach (string prop in new[] { "ArbolGrande", "ArbolMediano", "Arbusto", "Banana", "Palmera" })
			Host.Asset("Props/" + prop, () => {
				// Only the bush is solid.
				GameObject g = prop == "Arbusto" ? Solid(prop, "Vegetation", Box(new Vector3(1, 1, 1)), false) : new GameObject(prop) { layer = LayerMask.NameToLayer("Vegetation") };
				g.AddComponent<PropBillboard>();
				if (prop == "Arbusto") g.tag = "Bushes";
				return g;
			});
		Host.Asset("Obstaculos/Piedras", () => {
			GameObject g = Obstacle("Piedras", new Vector3(2, 1.5f, 2));
			// The rock child gets its own collider from Solid, and Obstacle turns off only the
			// parent's, so the Piedras rock collider is on from the start.
			Solid("Roca", "Obstacles", Box(new Vector3(2, 1.5f, 2)), false).transform.parent = g.transform;
			g.AddComponent<AlignRocks>();
			return g;
		});
		Host.Asset("Obstaculos/Conos", () => {
			GameObject g = Obstacle("Conos", new Vector3(4, 1, 1));
			Child(g, "cono_1", new Vector3(-1.5f, 0, 0));
			Child(g, "cono_2", new Vector3(1.5f, 0, 0));
			return g;
		});
		Host.Asset("Obstaculos/Rampa", () => {
			GameObject g = Obstacle("Rampa", new Vector3(4, 1, 6));
			Child(g, "Front", new Vector3(0, 0, 3));
			Child(g, "Rear", new Vector3(0, 0, -3));
			Child(g, "Left", new Vector3(-2, 0, 0));
			Child(g, "Right", new Vector3(2, 0, 0));
			// The ramp carries a coin child, a trigger on the Coins layer, which counts among the
			// coins Program finds and Drive can pick.
			Coin("Moneda").transform.parent = g.transform;
			return g;
		});
		Host.Asset("Obstaculos/Troncos", () => Obstacle("Troncos", new Vector3(6, 1, 1)));
	}

	// An obstacle's collider stays off until PropiedadesIniciales.Estableciendo turns it on.
	static GameObject Obstacle(string name, Vector3 size) {
		GameObject g = Solid(name, "Obstacles", Box(size), false);
		g.collider.enabled = false;
		g.AddComponent<PropiedadesIniciales>();
		return g;
	}

	static GameObject Coin(string name) {
		// Coins are triggers, not solid; Drive tells that a coin was picked by its object becoming
		// null after a frame.
		GameObject g = Solid(name, "Coins", Box(new Vector3(1, 1, 0.2f)), true);
		g.AddComponent<RestarSumarPuntos>();
		return g;
	}

	static GameObject Solid(string name, string layer, Mesh mesh, bool trigger) {
		GameObject g = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
		g.AddComponent<MeshFilter>().mesh = mesh;
		g.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
		g.AddComponent<MeshCollider>().isTrigger = trigger;
		return g;
	}

	static Transform Child(GameObject parent, string name, Vector3 local) {
		Transform t = new GameObject(name).transform;
		// The parent is set before the local position, so the offset is taken relative to the
		// parent.
		t.parent = parent.transform;
		t.localPosition = local;
		return t;
	}

	public static Mesh Box(Vector3 size) {
		Vector3 h = size / 2;
		Mesh m = new Mesh();
		// Bit 0 of i picks the sign of x, bit 1 that of y and bit 2 that of z, giving the eight
		// corners: i = 5 (binary 101) is (+x, -y, +z).
		m.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)).ToArray();
		m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
		return m;
	}

	// Hills over 300 by 300 units round the origin.
	public static float Height(float x, float z) { return 6 * Mathf.Sin(x / 25) * Mathf.Cos(z / 30) + 3 * Mathf.Sin(z / 17 + 1); }

	/// <summary>
	/// A 60 by 60 grid of 5-unit cells: 61 by 61 = 3721 vertices from -150 to 150 on x and z, each
	/// raised to Height, with two triangles per cell, 7200 in all.
	/// </summary>
	static Mesh TerrainMesh() {
		const int cells = 60;
		const float size = 5;
		var vertices = new List<Vector3>();
		var triangles = new List<int>();
		for (int i = 0; i <= cells; i++)
			for (int j = 0; j <= cells; j++) {
				float x = (i - cells / 2) * size, z = (j - cells / 2) * size;
				vertices.Add(new Vector3(x, Height(x, z), z));
				if (i < cells && j < cells) {
					// Vertex (i, j) is stored at i * 61 + j, so b is the same j in the next row;
					// for i = 0 and j = 0 the cell's triangles are 0, 1, 61 and 61, 1, 62.
					int a = i * (cells + 1) + j, b = a + cells + 1;
					triangles.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
				}
			}
		return new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
	}

	public SceneManagerRoad manager { get { return SceneManagerRoad.instance; } }
	public List<Vector3> markers { get { return roadNetwork.GetComponent<RoadObjectScript>().markers; } }

	// The screen point of Camera Second that looks at the terrain at x, z.
	public Vector3 ScreenPoint(float x, float z) {
		return cameraSecond.WorldToScreenPoint(new Vector3(x, Height(x, z), z));
	}

	// 1. A click on the terrain lays a road point; returns whether one was laid.
	public bool Click(float x, float z) {
		// A point counts as laid only if the marker list grew during the one frame after the mouse
		// press.
		int before = markers.Count;
		Host.MouseDown(ScreenPoint(x, z));
		Host.Frame();
		return markers.Count > before;
	}

	// 2. The animation event that ends the drawing.
	public void SacarBotones() {
		roadNetwork.SendMessage("SacarBotones");
		Host.Frame();
	}

	// 3. The vault doors, as animation events start them.
	public void Doors(string routine) {
		roadNetwork.SendMessage(routine);
		// 1.5 seconds of frames follow the message, giving the doors time to move before Program
		// reads their positions.
		Host.Seconds(1.5f);
	}

	// 4. Picks an obstacle as its GUI button does and drops it with a mouse release at x, z; returns whether it was placed.
	public bool Drop(string type, float x, float z) {
		int before = manager.obstaculos.childCount;
		// The type must spell an AccionesConCamino member exactly, as PIEDRAS, because Enum.Parse
		// is case-sensitive and throws otherwise. A frame runs between choosing and releasing so
		// the choice is in place before the release is handled.
		manager.accion = (SceneManagerRoad.AccionesConCamino)Enum.Parse(typeof(SceneManagerRoad.AccionesConCamino), type);
		Host.Frame();
		Host.MouseUp(ScreenPoint(x, z));
		Host.Frame();
		return manager.obstaculos.childCount > before;
	}

	// 6. Loads a saved track as the gallery does.
	public void LoadTrack(string json, int index) {
		// The as cast leaves jsonDiccPistas null when the parsed root is not a dictionary.
		GameController.instance.jsonDiccPistas = MiniJSON.Json.Deserialize(json) as IDictionary;
		GameController.instance.numPistaSeleccionada = index;
		modificando.ObtenerObstaculosFile();
	}

	// 8. Builds the track round the drawn road.
	public void BuildTrack() {
		CreatePoints.CreateTrackBoundaries();
		roadNetwork.GetComponent<CreatePoints>().RemoveUnnecessaryObjects();
		// DontRequireReceiver stops children that have no Estableciendo method, such as the cone
		// and ramp marker objects, from logging an error.
		manager.obstaculos.BroadcastMessage("Estableciendo", SendMessageOptions.DontRequireReceiver);
		CreatePoints.AddMoney();
		// Three checkpoints at fractions 0, 1/3 and 2/3 with indices 0, 1 and 2; the 3f keeps the
		// division in floats, since i / 3 in integers would give 0 each time.
		for (int i = 0; i < 3; i++) CreatePoints.AddCheckpoint(i / 3f, i);
		CreatePoints.AddTurns();
		CreatePoints.CreateTurnWalls();
	}

	// 9. Drives the car round the spline, one lap per lateral offset; returns the coins it picked.
	public int Drive(float[] offsets, int framesPerLap) {
		// PatternTracking is added only once, so a second Drive reuses it.
		if (car.GetComponent<PatternTracking>() == null) car.AddComponent<PatternTracking>();
		SplineWalker walker = car.GetComponent<SplineWalker>();
		// The walker starts at TF 0 and is asked to step 1/framesPerLap each frame, so
		// framesPerLap frames make one pass; 400 frames step 0.0025 each.
		walker.TF = 0;
		int picked = 0;
		foreach (float offset in offsets)
			for (int f = 0; f < framesPerLap; f++) {
				float tf;
				Vector3 p = walker.GetSplinePositionByInterpolation(out tf, 1f / framesPerLap);
				Vector3 forward = spline.GetTangent(tf);
				// Cross(up, forward) points to the car's right, so a positive offset moves it
				// right and a negative one left; 6.5 moves it 6.5 units across.
				p += Vector3.Cross(Vector3.up, forward).normalized * offset;
				// 0.75 is half the car box's 1.5 height, so the box rests on the terrain.
				car.transform.position = new Vector3(p.x, Height(p.x, p.z) + 0.75f, p.z);
				car.transform.forward = forward;
				carCamera.transform.position = car.transform.position - forward * 8 + Vector3.up * 4;
				carCamera.transform.LookAt(car.transform);
				// Coins and their positions are captured before the frame because a coin picked
				// during it is destroyed and its position can no longer be read. After the frame,
				// the ones that compare equal to null are the picked ones, and PickPoints gets
				// each saved spot.
				var coins = UnityEngine.Object.FindObjectsOfType(typeof(RestarSumarPuntos)).Cast<RestarSumarPuntos>().Select(c => new { c, at = c.transform.position }).ToArray();
				Host.Frame();
				foreach (var coin in coins.Where(k => k.c == null)) {
					Pickables.instance.PickPoints(coin.at);
					picked++;
				}
			}
		return picked;
	}
}
