// Runs the game's scenes without the engine: `road` or `intro`, with their options (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static partial class Program {
	/// <summary>
	/// Dispatches on the first argument, road or intro, after reading the options that follow it;
	/// the exit code is 0 after road, Intro's own code for intro, and 2 with the usage text for
	/// anything else.
	/// </summary>
	public static int Main(string[] args) {
		// Invariant culture makes float.Parse in Pair read '.' as the decimal point on any
		// machine, and makes printed numbers use '.' too.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		var options = new Dictionary<string, string>();
		// Arguments after the command are read as key and value pairs with leading dashes stripped
		// from keys, so road --seed 3 --dinero 9 gives seed=3 and dinero=9; a key with no value
		// after it is dropped, and a repeated key keeps its last value.
		for (int i = 1; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
		Func<string, string, string> option = (key, value) => options.ContainsKey(key) ? options[key] : value;
		// Host's log goes to the console only for --verbose yes; any other value discards it.
		Host.log = option("verbose", "no") == "yes" ? Console.Out : TextWriter.Null;
		if (args.Length > 0 && args[0] == "road") {
			// The last default point, 400,400, lies outside the terrain mesh, which spans -150 to
			// 150 on x and z, and the default CONOS@0,0 sits in the middle of the loop the other
			// points draw; int.Parse throws on a non-numeric dinero, index or seed.
			Road(option("points", "0,-90;70,-60;95,10;60,80;-10,95;-80,60;-95,-10;-60,-70;400,400"),
				option("obstacles", "PIEDRAS@70,-60;CONOS@60,80;RAMPA@-10,95;TRONCO@-95,-10;CONOS@0,0"),
				int.Parse(option("dinero", "5")), option("track", null), int.Parse(option("index", "0")), int.Parse(option("seed", "1")));
			return 0;
		}
		if (args.Length > 0 && args[0] == "intro") return Intro(option);
		Console.WriteLine("usage: intro [--platform editor|android|iphone] [--players FILE] [--verbose yes]");
		Console.WriteLine("usage: road [--points X,Z;...] [--obstacles TYPE@X,Z;...] [--dinero N] [--track FILE --index N] [--seed N] [--verbose yes]");
		return 2;
	}

	/// <summary>
	/// Splits an x,z text on commas into floats, so "70,-60" gives {70, -60}; a text with only one
	/// number makes the caller's xz[1] throw.
	/// </summary>
	static float[] Pair(string text) { return text.Split(',').Select(float.Parse).ToArray(); }

	/// <summary>
	/// Prints the state each numbered step leaves; later steps work on the markers, spline, path
	/// and obstacles that earlier ones produced, so the blocks must keep their order.
	/// </summary>
	static void Road(string points, string obstacles, int dinero, string track, int index, int seed) {
		RoadScene scene = new RoadScene(seed);
		PlayerPrefs.SetInt("Dinero", dinero);
		SceneManagerRoad manager = scene.manager;

		Console.WriteLine("1. CreatePoints");
		foreach (string p in points.Split(';')) {
			float[] xz = Pair(p);
			// markers.Last() is the point this click added, and it is printed only when Click saw
			// the marker count grow.
			Console.WriteLine("   click " + p + ": " + (scene.Click(xz[0], xz[1]) ? "road point " + scene.markers.Last() : "hits nothing, no point"));
		}
		GameObject road = GameObject.Find("RoadObject");
		Console.WriteLine("   primerPunto " + manager.primerPunto + ", segundoPunto " + manager.segundoPunto + ", RoadObject vertices " + (road == null ? 0 : road.GetComponent<MeshFilter>().sharedMesh.vertexCount));

		Console.WriteLine("2. SacarBotones");
		scene.SacarBotones();
		Console.WriteLine("   puntosOriginales " + manager.puntosOriginales.Length + ", MouseBuilderSpline length " + scene.spline.Length.ToString("0.0") + ", MouseBuilderPath vertices " + scene.path.GetComponent<MeshFilter>().sharedMesh.vertexCount + ", estado " + manager.estado);

		Console.WriteLine("3. Vault doors");
		Transform left = GameObject.Find("VaultLeft").transform, right = GameObject.Find("VaultRight").transform;
		scene.Doors("RemoveDoors");
		Console.WriteLine("   RemoveDoors: left " + left.position + ", right " + right.position);
		scene.Doors("MoveDoors");
		Console.WriteLine("   MoveDoors: left " + left.position + ", right " + right.position + ", clips played: " + string.Join(", ", Host.played.Select(c => c.name)));

		// The cap is worked out here from the spline length, one obstacle per 35 units plus one: a
		// 300-unit spline gives floor(300 / 35) + 1 = 9.
		Console.WriteLine("4. Modificando (at most " + (Mathf.FloorToInt(scene.spline.Length / 35f) + 1) + " obstacles)");
		// Empty entries, as from a trailing ';', are skipped. Every other entry must be TYPE@X,Z,
		// where TYPE spells an AccionesConCamino member in capitals, or Drop's Enum.Parse throws;
		// an entry with no '@' throws at parts[1].
		foreach (string o in obstacles.Split(';').Where(o => o.Length > 0)) {
			string[] parts = o.Split('@');
			float[] xz = Pair(parts[1]);
			bool placed = scene.Drop(parts[0], xz[0], xz[1]);
			// The newest child of obstaculos is the placed obstacle; when nothing was placed it
			// may be null or an older one, so it is read only when placed is true.
			Transform last = manager.obstaculos.childCount > 0 ? manager.obstaculos.GetChild(manager.obstaculos.childCount - 1) : null;
			Console.WriteLine("   " + o + ": " + (placed ? last.name + " at " + last.position + ", indicators " + manager.indicadores.childCount : "nothing placed") + ", accion " + manager.accion);
		}
		Console.WriteLine("   saved: " + GameController.instance.posicionObstaculos_Db + " / " + GameController.instance.tipoObstaculos_Db);

		Console.WriteLine("5. AlignObstacles");
		scene.modificando.AlignObstacles();
		foreach (Transform t in Children(manager.obstaculos)) Console.WriteLine("   " + t.name + " at " + t.position);
		// CopiarObstaculosAcomodados leaves both strings without a closing bracket, so one is
		// added for printing.
		Console.WriteLine("   copied: " + GameController.instance.posicionObstaculos_Db + "] / " + GameController.instance.tipoObstaculos_Db + "]");

		if (track != null) {
			Console.WriteLine("6. ObtenerObstaculosFile");
			// Obstacles loaded from the file are printed by skipping the children that existed
			// before, which assumes they are appended after them.
			int before = manager.obstaculos.childCount;
			scene.LoadTrack(File.ReadAllText(track), index);
			foreach (Transform t in Children(manager.obstaculos).Skip(before)) Console.WriteLine("   " + t.name + " at " + t.position);
		}

		Console.WriteLine("7. AdaptiveMesh.ReplaceMeshAddVegetation");
		scene.path.GetComponent<AdaptiveMesh>().ReplaceMeshAddVegetation();
		Host.Frame();
		Mesh pathMesh = GameObject.Find("Path").GetComponent<MeshFilter>().sharedMesh, exit = GameObject.Find("Exit_Floor").GetComponent<MeshFilter>().sharedMesh;
		Console.WriteLine("   Path vertices " + pathMesh.vertexCount + ", triangles " + pathMesh.triangles.Length / 3 + "; Exit_Floor vertices " + exit.vertexCount + "; MouseBuilderPath shown " + scene.path.renderer.enabled + "; vegetation " + Vegetation());

		Console.WriteLine("8. Track");
		scene.BuildTrack();
		Console.WriteLine("   boundary slices " + Count("Boundaries") + ", scenery left " + Named("Roca_Escenario").Length + ", vegetation left " + Vegetation() + ", bushes with collider " + Count("Vegetation") + ", coins " + UnityEngine.Object.FindObjectsOfType(typeof(RestarSumarPuntos)).Length);
		foreach (GameObject c in Named("Checkpoint-")) Console.WriteLine("   " + c.name + " at " + c.transform.position + ", index " + c.GetComponent<Checkpoint>().index);
		Console.WriteLine("   turn arrows " + Named("FlechaDerecha").Length + ", turn walls " + Named("WallTurn_").Length);

		Console.WriteLine("9. Driving");
		// Three laps of 400 frames each: 6.5 units left of the spline, on it, and 6.5 units right.
		int picked = scene.Drive(new[] { -6.5f, 0, 6.5f }, 400);
		Console.WriteLine("   coins picked " + picked + ", intMonedasPista " + manager.intMonedasPista + ", on screen \"" + manager.textoMonedas.text + "\", popups on CarCamera " + scene.carCamera.transform.childCount);
		PatternTracking tracking = scene.car.GetComponent<PatternTracking>();
		tracking.InitializePatternTracking();
		Console.WriteLine("   PatternTracking: control point " + tracking.currentControlID + ", deltaTime " + tracking.deltaTime.ToString("0.00"));
		Console.WriteLine("   RotateCarro: " + GameObject.Find("CarroGaraje").transform.rotation.eulerAngles + "; a prop faces " + Named("(Clone)").Where(g => g.GetComponent<PropBillboard>() != null).Select(g => g.transform.rotation.eulerAngles.ToString()).FirstOrDefault());
		Console.WriteLine("   obstacle colliders on " + manager.obstaculos.GetComponentsInChildren<Collider>().Count(c => c.enabled) + "; errors logged " + Host.errors.Count);
	}

	static IEnumerable<Transform> Children(Transform t) { return Enumerable.Range(0, t.childCount).Select(t.GetChild); }
	static int Count(string layer) { return UnityEngine.Object.FindObjectsOfType(typeof(Collider)).Count(c => ((Collider)c).gameObject.layer == LayerMask.NameToLayer(layer)); }
	static int Vegetation() { return UnityEngine.Object.FindObjectsOfType(typeof(PropBillboard)).Length; }
	/// <summary>
	/// Matches by case-sensitive substring, so "(Clone)" finds any object whose name carries that
	/// suffix.
	/// </summary>
	static GameObject[] Named(string part) { return ((GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject))).Where(g => g.name.Contains(part)).ToArray(); }
}
