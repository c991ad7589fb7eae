using UnityEngine;

public class FacebookController : MonoBehaviour {

	public static FacebookController instance;

	//respuesta de la ultima consulta, vacia hasta que llega
	[HideInInspector]public string lastResponse = string.Empty;

	void Awake () {
		instance = this;
		FB.Init (IniciarSesion);
	}

	private void IniciarSesion () {
		FB.Login ("public_profile,user_friends", SesionIniciada);
	}

	private void SesionIniciada () {
		Debug.Log ("Sesion iniciada: " + FB.UserId);
	}

	//pide los datos del jugador: id, nombre, amigos y foto
	public void CallFBAPI () {
		FB.API ("/me?fields=id,first_name,friends,picture", RespuestaAPI);
	}

	private void RespuestaAPI (string respuesta) {
		lastResponse = respuesta;
	}
}
