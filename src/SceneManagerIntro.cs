using UnityEngine;

public class SceneManagerIntro : MonoBehaviour {

	public static SceneManagerIntro instance;

	public enum EstadoIntro { CARGANDO, NOTIFICACION, IDLE }

	public EstadoIntro estado = EstadoIntro.CARGANDO;

	void Awake () {
		instance = this;
	}

	//la intro queda esperando al jugador con el menu a la vista
	public void EstadoIdle () {
		estado = EstadoIntro.IDLE;
	}

	//muestra la notificacion con su efecto
	public void ObjetoNotificacion (string name) {
		estado = EstadoIntro.NOTIFICACION;
		GameObject.Find (name).GetComponent<IntroEffects_Tuberias> ().ShowUp ();
	}
}
