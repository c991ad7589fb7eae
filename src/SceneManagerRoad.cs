/*
 * Keeps the road scene's shared state, reached through the static instance set in Awake: the
 * drawing or modifying phase, the chosen obstacle action, the drawn points and the track's coin
 * count. EstablecidoEstadoEvent copies the RoadObjectScript markers into puntosOriginales, adds
 * them to the MouseBuilderSpline and refreshes the MouseBuilderPath mesh before switching to
 * MODIFICANDO. CopiarObstaculosAcomodados writes the children of obstaculos as two JSON-like
 * strings onto GameController.
 */
using UnityEngine;
using EasyRoads3D;

public class SceneManagerRoad : MonoBehaviour {

	public static SceneManagerRoad instance;

	public enum EstadoEscena { DIBUJANDO, MODIFICANDO }

	//los nombres se guardan y se comparan como texto, no cambiarlos
	public enum AccionesConCamino { NULL, PIEDRAS, CONOS, RAMPA, TRONCO }

	public EstadoEscena estado = EstadoEscena.DIBUJANDO;
	public AccionesConCamino accion = AccionesConCamino.NULL;

	[HideInInspector]public Vector3 primerPunto;
	[HideInInspector]public Vector3 segundoPunto;
	[HideInInspector]public Vector3[] puntosOriginales;

	public Transform obstaculos;
	public Transform indicadores;
	public TextMesh textoMonedas;
	[HideInInspector]public int intMonedasPista;

	void Awake () {
		instance = this;
	}

	public void ActualizarMonedasEnPantalla () {
		textoMonedas.text = intMonedasPista.ToString ();
	}

	//termina el dibujo: la pista sigue los puntos que puso el jugador y se pasa a modificarla
	public void EstablecidoEstadoEvent (CreatePoints creador) {
		// ToArray copies the markers, so later changes to that list leave puntosOriginales as
		// drawn.
		puntosOriginales = (FindObjectOfType (typeof(RoadObjectScript)) as RoadObjectScript).markers.ToArray ();
		GameObject.Find ("MouseBuilderSpline").GetComponent<CurvySpline> ().Add (puntosOriginales);
		GameObject.Find ("MouseBuilderPath").GetComponent<SplinePathMeshBuilder> ().Refresh ();
		estado = EstadoEscena.MODIFICANDO;
	}

	//guarda los obstaculos ya acomodados, las monedas no se guardan
	public void CopiarObstaculosAcomodados () {
		// Both strings open with a placeholder entry at 0, 0, 0 of type NO and are never closed
		// with ']'.
		string posiciones = "[{\"x\":\"" + 0f.ToString () + "\",\"y\":\"" + 0f.ToString () + "\",\"z\":\"" + 0f.ToString () + "\"}";
		string tipos = "[{\"tipo\":\"NO\"}";
		for (int i = 0; i < obstaculos.childCount; i++) {
			Transform obstaculo = obstaculos.GetChild (i);
			string tipo = TipoDeObstaculo (obstaculo.name);
			if (obstaculo.name.Contains ("Coin_") || tipo == null) {
				continue;
			}
			// "0.0##" writes one to three decimals: 2 gives "2.0" and 1.23456 gives "1.235".
			posiciones += ",{\"x\":\"" + obstaculo.position.x.ToString ("0.0##") + "\",\"y\":\"" + obstaculo.position.y.ToString ("0.0##") + "\",\"z\":\"" + obstaculo.position.z.ToString ("0.0##") + "\"}";
			tipos += ",{\"tipo\":\"" + tipo + "\"}";
		}
		GameController.instance.posicionObstaculos_Db = posiciones;
		GameController.instance.tipoObstaculos_Db = tipos;
	}

	/// <summary>
	/// The first substring that matches wins, so "Troncos(Clone)" gives "TRONCO"; a name with none
	/// of them gives null, and the caller skips it.
	/// </summary>
	private string TipoDeObstaculo (string nombre) {
		if (nombre.Contains ("Piedras")) return AccionesConCamino.PIEDRAS.ToString ();
		if (nombre.Contains ("Conos")) return AccionesConCamino.CONOS.ToString ();
		if (nombre.Contains ("Rampa")) return AccionesConCamino.RAMPA.ToString ();
		if (nombre.Contains ("Troncos")) return AccionesConCamino.TRONCO.ToString ();
		return null;
	}
}
