/*
 * Lets the player place obstacles on the road in edit mode, then aligns them to the road spline
 * and the terrain. In LateUpdate, while the scene manager is in MODIFICANDO with an obstacle type
 * selected, a preview indicator follows the mouse. Releasing the button over the road layer
 * instantiates the prefab, registers it through ParentAndStoreObstacle and leaves a marker in the
 * GUI view. It also appends the obstacle's position and type to two JSON strings held by
 * GameController. ObtenerObstaculosFile rebuilds obstacles from saved JSON through the same
 * registration path. AlignObstacles then walks the registered list, snapping each obstacle to the
 * spline and terrain before handing off to the scene manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Modificando : MonoBehaviour {
	public Transform prefabConos;

	public Transform prefabTroncos;

	public Transform prefabRampa;

	public Transform prefabPiedras;

	private Transform nuevoObstaculo;

	private MeshFilter mf;

	private Vector3[] verticesBase;

	private Vector3[] vertices;

	private int zero;

	private Camera cameraSecond;

	private Transform rampa;

	private Transform conos;

	private Transform troncos;

	private Transform piedras;

	/// <summary>
	/// Number of obstacles placed by clicking. LateUpdate compares it with the spline length to cap
	/// placement and adds one for each successful placement.
	/// </summary>
	public int NoDeObstaculos;

	private static Dictionary<string, int> dw;

	public float radio = 50f;

	public float pull = 10f;

	/// <summary>
	/// Passed directly to Physics.Raycast as the layer mask of the placement ray, so a release
	/// counts only when it hits a collider that matches this mask.
	/// </summary>
	private int layerCamino = 2;

	/// <summary>
	/// Parking spot 1000 units below the origin. A preview indicator is moved here to hide it once
	/// a click has been handled.
	/// </summary>
	private Vector3 sinVerse = new Vector3 (0f, -1000f, 0f);

	/// <summary>
	/// Every obstacle registered by ParentAndStoreObstacle, in creation order. Entries whose
	/// objects were later destroyed stay in the list and are skipped by the null check in
	/// AlignObstacles.
	/// </summary>
	private List<ObstacleInfo> obstaclesList = new List<ObstacleInfo> ();


	/// <summary>
	/// Per-obstacle record. ParentAndStoreObstacle fills the vertex fields with Vector3.zero,
	/// positive infinity and -1, and AlignObstacles reads only the obstacle transform.
	/// </summary>
	public struct ObstacleInfo {
		public Transform obstacle;

		public Vector3 nearestVertex;

		public float minSqrDistance;

		public int vertexIndex;

		public ObstacleInfo (Transform obstacle, Vector3 nearestVertex, float minSqrDistance, int vertexIndex)
		{
			this.obstacle = obstacle;
			this.nearestVertex = nearestVertex;
			this.minSqrDistance = minSqrDistance;
			this.vertexIndex = vertexIndex;
		}
	}

	private void Awake()
	{
		// The four GUI indicators are found by scene name, so they must exist when this component
		// wakes. Each one serves both as the mouse-follow preview and as the template cloned into
		// a placement marker.
		rampa = GameObject.Find ("GUI_Rampa").transform;
		conos = GameObject.Find ("GUI_Conos").transform;
		troncos = GameObject.Find ("GUI_Tronco").transform;
		piedras = GameObject.Find ("GUI_Piedras").transform;
		mf = GetComponent<MeshFilter> ();
	}

	private void GuardandoGeometriaBase()
	{
		// Copies the current mesh vertices into verticesBase.
		verticesBase = mf.mesh.vertices;
	}

	private void Start() {
		cameraSecond = GameObject.Find ("Camera Second").camera;
		// Seeds both JSON arrays with an opening bracket and a placeholder entry at (0,0,0) of
		// type NO, and leaves them open so JsonObstaculos can append comma-separated entries.
		// ObtenerObstaculosFile starts reading at index 1 to step over this placeholder.
		GameController.instance.posicionObstaculos_Db = "[{\"x\":\"" + 0f.ToString () + "\",\"y\":\"" + 0f.ToString () + "\",\"z\":\"" + 0f.ToString () + "\"}";
		GameController.instance.tipoObstaculos_Db = "[{\"tipo\":\"NO\"}";
	}

	public void AlignObstacles() {
		CurvySpline spline = GameObject.Find ("MouseBuilderSpline").GetComponent<CurvySpline> ();

		foreach (ObstacleInfo info in obstaclesList) {
			// Obstacles destroyed earlier, including by this loop on a previous call, compare
			// equal to null in Unity and are skipped.
			if (info.obstacle == null) {
				continue;
			}
			if (info.obstacle.name.Contains ("Coin_")) {
				print ("Ignoring coin at alignment");
				continue;
			}

			float sideOffset = 4f;
			// Finds the spline parameter nearest the obstacle and estimates the road direction
			// there by a forward difference of 0.005 in TF between two interpolated points.
			float nearestPointTF = spline.GetNearestPointTF (info.obstacle.position);
			Vector3 nearestPoint = spline.Interpolate (nearestPointTF);
			Vector3 roadDirection = (spline.Interpolate (nearestPointTF + 0.005f) - spline.Interpolate (nearestPointTF)).normalized;

			info.obstacle.forward = roadDirection;

			if(info.obstacle.gameObject.name.Contains("Troncos")){
				// Logs go to the left of the road. Euler(0,-90,0) turns the road direction to its
				// left, and 4 × 1.8 places them 7.2 units from the spline point.
				info.obstacle.position = nearestPoint + Quaternion.Euler (0, -90, 0) * roadDirection * sideOffset * 1.8f;

				RaycastHit hit;
				// Casts down from 8 units above, onto Terrain only, within 50 units. On a hit the
				// log is sunk 0.05 below the surface, tilted to the surface normal and turned
				// along the road; otherwise it is destroyed.
				if (Physics.Raycast (info.obstacle.position + (Vector3.up * 8), Vector3.down, out hit, 50f, 1 << LayerMask.NameToLayer("Terrain"))) {
					info.obstacle.position = hit.point + (Vector3.down * 0.05f);
					info.obstacle.up = hit.normal;
					info.obstacle.rotation *= Quaternion.LookRotation (roadDirection);
					info.obstacle.BroadcastMessage ("AlignCoinToFloorOnly", SendMessageOptions.DontRequireReceiver);
					continue;
				} else {
					DestroyImmediate (info.obstacle.gameObject);
					continue;
				}
			}

			if (info.obstacle.gameObject.name.Contains ("Piedras")) {
				// Rocks sit exactly on the spline point, and the AlignRock and
				// AlignCoinToFloorOnly receivers on the object and its children, if any, settle
				// them.
				info.obstacle.position = nearestPoint;
				info.obstacle.BroadcastMessage ("AlignRock", SendMessageOptions.DontRequireReceiver);
				info.obstacle.BroadcastMessage ("AlignCoinToFloorOnly", SendMessageOptions.DontRequireReceiver);
				continue;
			}

			// Cones and ramps get a random lateral slot. A draw in (30, 60) puts them 4 units
			// left, up to 30 puts them 4 units right, and 60 or more keeps them on the spline: 45
			// → left, 12 → right, 75 → centre.
			float auxAleatorio = UnityEngine.Random.Range (0f, 100f);
			if (auxAleatorio > 30f && auxAleatorio < 60f) {
				info.obstacle.position = nearestPoint + (Quaternion.Euler (0, -90, 0) * roadDirection) * sideOffset;
			} else if (auxAleatorio <= 30f) {
				info.obstacle.position = nearestPoint + (Quaternion.Euler (0, 90, 0) * roadDirection) * sideOffset;
			} else {
				info.obstacle.position = nearestPoint;
			}

			if (info.obstacle.gameObject.name.Contains ("Conos")) {
				info.obstacle.BroadcastMessage ("AlignTotemToFloor", SendMessageOptions.DontRequireReceiver);
				info.obstacle.BroadcastMessage ("AlignCoinToFloorOnly", SendMessageOptions.DontRequireReceiver);
			}

			if (info.obstacle.gameObject.name.Contains ("Rampa")) {
				RaycastHit hit2;
				// The ramp's ray starts 10 units above. With no Terrain within 50 units below, the
				// ramp is destroyed; otherwise it is tilted to the ground normal, turned along the
				// road, and its receivers settle the ramp and its coins.
				if (Physics.Raycast (info.obstacle.position + (Vector3.up * 10), Vector3.down, out hit2, 50f, 1 << LayerMask.NameToLayer("Terrain"))) {
					info.obstacle.up = hit2.normal;
					info.obstacle.rotation *= Quaternion.LookRotation (roadDirection);
					info.obstacle.BroadcastMessage ("AlignRampToFloor", SendMessageOptions.DontRequireReceiver);
					info.obstacle.BroadcastMessage ("AlignCoinToFloor", SendMessageOptions.DontRequireReceiver);
					info.obstacle.BroadcastMessage ("AlignCoinUp", SendMessageOptions.DontRequireReceiver);
				} else {
					DestroyImmediate (info.obstacle.gameObject);
				}

			}

		}

		// Runs once, after every obstacle has been processed, so the scene manager receives the
		// final aligned positions.
		SceneManagerRoad.instance.CopiarObstaculosAcomodados ();
	}

	/// <summary>
	/// Single registration path for clicked and loaded obstacles alike. It records the obstacle for
	/// AlignObstacles and parents it under the scene manager's obstacle container.
	/// </summary>
	public void ParentAndStoreObstacle(Transform obstacle) {
		obstaclesList.Add (new ObstacleInfo (obstacle, Vector3.zero, float.PositiveInfinity, -1));
		obstacle.parent = SceneManagerRoad.instance.obstaculos;
	}

	private void ParentObstacleIndicator(Transform obstacle) {
		// Markers go under a separate indicator container and are never added to obstaclesList, so
		// AlignObstacles does not touch them.
		obstacle.parent = SceneManagerRoad.instance.indicadores;
	}

	private void LateUpdate() {
		// Runs only while the scene is being edited with an obstacle type selected. Every release,
		// successful or not, resets the action to NULL, so each selection places at most one
		// obstacle.
		if (SceneManagerRoad.instance.estado == SceneManagerRoad.EstadoEscena.MODIFICANDO && SceneManagerRoad.instance.accion != SceneManagerRoad.AccionesConCamino.NULL) {
			// Caps placement at one obstacle per 35 units of road. A 700-unit spline allows clicks
			// while NoDeObstaculos ≤ 20, so up to 21 obstacles.
			if (NoDeObstaculos <= GameObject.Find ("MouseBuilderSpline").GetComponent<CurvySpline> ().Length / 35f) {
				Ray ray = cameraSecond.ScreenPointToRay (Input.mousePosition);
				RaycastHit raycastHit;
				raycastHit = new RaycastHit ();
				Debug.DrawLine (ray.origin, ray.origin + ray.direction * 1E+05f, Color.yellow);
				// This unmasked ray only drives the preview. If it misses, raycastHit keeps its
				// default and the preview is computed from the world origin.
				Physics.Raycast (ray, out raycastHit, 1E+06f);

				Camera cameraGUI = GameObject.Find ("CameraObstaculosGUI").camera;

				switch (SceneManagerRoad.instance.accion) {
				case SceneManagerRoad.AccionesConCamino.PIEDRAS:
					// Maps the world hit point into the GUI camera's viewport and puts the preview
					// 10 units along that camera's ray through the same spot, so the indicator
					// overlays the road point in the GUI view.
					Ray posModelGUI_Piedras = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
					piedras.position = posModelGUI_Piedras.GetPoint(10f);
					if (Input.GetMouseButtonUp (0)) {
						// The release is cast again against layerCamino, so the preview can follow
						// any surface but an obstacle is created only on a masked hit.
						if (Physics.Raycast (ray, out raycastHit, 1E+06f, layerCamino)) {
							ParentAndStoreObstacle (Instantiate (prefabPiedras, raycastHit.point, Quaternion.identity) as Transform);

							// Clones the preview as a lasting marker at the placement spot, facing
							// the same way as the GUI camera.
							Transform guiPiedras = Instantiate (piedras, Vector3.zero, Quaternion.identity) as Transform;
							Ray posModelGUI_Piedras2 = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
							guiPiedras.position = posModelGUI_Piedras2.GetPoint (10f);
							guiPiedras.up = cameraGUI.transform.up;
							guiPiedras.forward = cameraGUI.transform.forward;
							ParentObstacleIndicator (guiPiedras);

							// Records the world position and the action name.
							// ObtenerObstaculosFile later matches that name against PIEDRAS,
							// CONOS, RAMPA and TRONCO.
							JsonObstaculos (raycastHit.point, SceneManagerRoad.instance.accion.ToString ());
							SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
							NoDeObstaculos++;
						}
						// Hides the preview whether or not an obstacle was placed.
						piedras.position = sinVerse;
						SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
					}
					break;
				// Entrando a Conos
				case SceneManagerRoad.AccionesConCamino.CONOS:
					Ray posModelGUI_Conos = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
					conos.position = posModelGUI_Conos.GetPoint(10f);
					if (Input.GetMouseButtonUp (0)) {
						if (Physics.Raycast (ray, out raycastHit, 1E+06f, layerCamino)) {
							ParentAndStoreObstacle (Instantiate (prefabConos, raycastHit.point, Quaternion.identity) as Transform);

							Transform guiConos = Instantiate (conos, Vector3.zero, Quaternion.identity) as Transform;
							Ray posModelGUI_Conos2 = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
							guiConos.position = posModelGUI_Conos2.GetPoint (10f);
							guiConos.up = cameraGUI.transform.up;
							guiConos.forward = cameraGUI.transform.forward;
							ParentObstacleIndicator (guiConos);

							JsonObstaculos (raycastHit.point, SceneManagerRoad.instance.accion.ToString ());
							SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
							NoDeObstaculos++;
						}
						conos.position = sinVerse;
						SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
					}
					break;
				// Entrando a Rampa
				case SceneManagerRoad.AccionesConCamino.RAMPA:
					Ray posModelGUI_Rampa = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
					rampa.position = posModelGUI_Rampa.GetPoint(10f);
					if (Input.GetMouseButtonUp (0)) {
						if (Physics.Raycast (ray, out raycastHit, 1E+06f, layerCamino)) {
							ParentAndStoreObstacle (Instantiate (prefabRampa, raycastHit.point, Quaternion.identity) as Transform);

							Transform guiRampa = Instantiate (rampa, Vector3.zero, Quaternion.identity) as Transform;
							Ray posModelGUI_Rampa2 = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
							guiRampa.position = posModelGUI_Rampa2.GetPoint(10f);
							guiRampa.up = cameraGUI.transform.up;
							guiRampa.forward = cameraGUI.transform.forward;
							ParentObstacleIndicator (guiRampa);

							JsonObstaculos (raycastHit.point, SceneManagerRoad.instance.accion.ToString ());
							SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
							NoDeObstaculos++;
						}
						rampa.position = sinVerse;
						SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
					}
					break;
				// Entrando a Troncos
				case SceneManagerRoad.AccionesConCamino.TRONCO:
					Ray posModelGUI_Troncos = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
					troncos.position = posModelGUI_Troncos.GetPoint(10f);
					if (Input.GetMouseButtonUp (0)) {
						if (Physics.Raycast (ray, out raycastHit, 1E+06f, layerCamino)) {
							ParentAndStoreObstacle (Instantiate (prefabTroncos, raycastHit.point, Quaternion.identity) as Transform);

							Transform guiTroncos = Instantiate (troncos, Vector3.zero, Quaternion.identity) as Transform; 
							Ray posModelGUI_Troncos2 = cameraGUI.ViewportPointToRay (cameraGUI.WorldToViewportPoint (raycastHit.point));
							guiTroncos.position = posModelGUI_Troncos2.GetPoint(10f);
							guiTroncos.up = cameraGUI.transform.up;
							guiTroncos.forward = cameraGUI.transform.forward;
							ParentObstacleIndicator (guiTroncos);

							JsonObstaculos (raycastHit.point, SceneManagerRoad.instance.accion.ToString ());
							SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
							NoDeObstaculos++;
						}
						troncos.position = sinVerse;
						SceneManagerRoad.instance.accion = SceneManagerRoad.AccionesConCamino.NULL;
					}
					break;
				}
			}
		}
	}

	public void ObtenerObstaculosFile() {
		// Rebuilds the selected track's obstacles from GameController.jsonDiccPistas.
		// pos_obstaculos and tipo_obstaculos are parallel lists read at the same index, starting
		// at 1 to skip the placeholder written by Start.
		for (int i = 1; i < ((IList)((IDictionary)((IList)GameController.instance.jsonDiccPistas ["pistas"])[GameController.instance.numPistaSeleccionada])["pos_obstaculos"]).Count; i++) {
			// Coordinates are stored as strings and parsed with float.Parse.
			Vector3 posObsta = new Vector3(
				float.Parse( ((IDictionary)((IList)((IDictionary)((IList)GameController.instance.jsonDiccPistas ["pistas"])[GameController.instance.numPistaSeleccionada]) ["pos_obstaculos"])[i]) ["x"].ToString() ),
				float.Parse( ((IDictionary)((IList)((IDictionary)((IList)GameController.instance.jsonDiccPistas ["pistas"])[GameController.instance.numPistaSeleccionada]) ["pos_obstaculos"])[i]) ["y"].ToString() ),
				float.Parse( ((IDictionary)((IList)((IDictionary)((IList)GameController.instance.jsonDiccPistas ["pistas"])[GameController.instance.numPistaSeleccionada]) ["pos_obstaculos"])[i]) ["z"].ToString() )
				);
			// Any type other than the four listed, such as the NO placeholder, falls through and
			// creates nothing.
			switch((((IList)((IDictionary)((IList)GameController.instance.jsonDiccPistas ["pistas"])[GameController.instance.numPistaSeleccionada])["tipo_obstaculos"])[i] as IDictionary)["tipo"].ToString()){
			case "PIEDRAS": ParentAndStoreObstacle(Instantiate(prefabPiedras, posObsta, Quaternion.identity) as Transform); break;
			case "CONOS": ParentAndStoreObstacle(Instantiate(prefabConos, posObsta, Quaternion.identity) as Transform); break;
			case "RAMPA": ParentAndStoreObstacle(Instantiate(prefabRampa, posObsta, Quaternion.identity) as Transform); break;
			case "TRONCO": ParentAndStoreObstacle(Instantiate(prefabTroncos, posObsta, Quaternion.identity) as Transform); break;
			}
		}
	}

	//**JSON Para enviar datos de la pista a la Base de datos
	private void JsonObstaculos(Vector3 posicion, string tipo){
		// Each call appends a comma and then one object to both strings, so the two arrays keep
		// the same length. For example, (12.34567, 0, 5) becomes
		// {"x":"12.346","y":"0.0","z":"5.0"}.
		GameController.instance.posicionObstaculos_Db += ",";
		GameController.instance.tipoObstaculos_Db += ",";

		GameController.instance.posicionObstaculos_Db += "{\"x\":\"" + posicion.x.ToString("0.0##")+ "\",\"y\":\"" + posicion.y.ToString("0.0##")+ "\",\"z\":\"" + posicion.z.ToString("0.0##")+ "\"}";
		GameController.instance.tipoObstaculos_Db += "{\"tipo\":\"" + tipo + "\"}";
	}
}
