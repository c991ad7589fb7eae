using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JeepOffRoadMaker;
/// <summary>
/// Persistent singleton that carries the player's identity and server progress from the intro scene
/// onward. Start launches EsperarDatosIniciales, which fills jsonDiccConsIniWeb and then chains
/// ObteniendoMisAvances. That coroutine fetches pending coin totals, asks the server to delete
/// them, and AplicarAvancesBorrados adds them to the saved coin count before handing control back
/// to SceneManagerIntro through EstadoIdle or ObjetoNotificacion.
/// </summary>
public class GameController : MonoBehaviour {

	/// <summary>
	/// Static and public, so any script can read it, and a change made at runtime is seen by every
	/// reader.
	/// </summary>
	public static int MAX_LAPS = 3;
	public int noDeVueltas;

	private string dataPath;

	private float tiempoEspera = 0;

	//parametros obtenidos del la consulta inicial del webservice
	public IDictionary jsonDiccConsIniWeb;
	[HideInInspector]public bool vieneDeGaleria;

	//parametros obtenidos de la inspección de la BD por medio del intro
	[HideInInspector]public bool rompioRecordPropio;
	[HideInInspector]public bool rompioRecordAjeno;
	[HideInInspector]public bool compartioPista;
	[HideInInspector]public bool vieneDesdeElPrincipio;
	[HideInInspector]public int terreno_Db;
	[HideInInspector]public string posicionPuntosPista_Db;
	[HideInInspector]public string rotacionPuntosPista_Db;
	[HideInInspector]public string posicionObstaculos_Db;
	[HideInInspector]public string tipoObstaculos_Db;

	//parametros obtenidos de la pregunta en la que me da el track y ultima carrera
	[HideInInspector]public IDictionary jsonDiccAvances;
	[HideInInspector]public IDictionary jsonDiccPistas;

	//parametros Auxiliares para la galeria
	[HideInInspector]public int numPistaSeleccionada;
	/// <summary>
	/// The three monedas fields hold the pending totals read for the current platform in
	/// ObteniendoMisAvances, and are reset to 0 when the server does not confirm deleting them.
	/// </summary>
	[HideInInspector]public int monedasNuevoRecord;
	[HideInInspector]public int monedasJugada;
	[HideInInspector]public int monedasAgarradas;

	//Auxiliar para saber si hay nuevas notificaciones
	[HideInInspector]public int notificaciones;

	//Auxiliar para saber si ya se realizo la consulta manual inicial
	private bool consultaHecha = false;

	#region Variables internas
	private int checkPointNuevo = -1;
	private int checkPoint = 5;
	private static GameController _instance;
	private string lastPressedButton = string.Empty;
	[HideInInspector]private bool hechaAnimacion;
	[HideInInspector]public int nivelEscogido;
	#endregion
	
	#region Propiedades
	/// <summary>
	/// Returns whichever GameController ran Awake most recently; it is null before any Awake has
	/// run and after OnApplicationQuit.
	/// </summary>
	public static GameController instance 
	{
		get 
		{
			return _instance;
		}
	}
	#endregion

	//Animaciones
	public Animation animacionMenu;

	private void OnApplicationQuit() {
		// Clearing the static reference at quit means code that runs during shutdown gets null
		// from instance instead of this object.
		_instance = null;
	}

	private void OnDestroy() {
		print("here------------------------------------------------------------------------------------");
	}

	private void Awake() 
	{

		// Keeping the object across scene loads lets the data fetched in the intro stay available
		// in later scenes.
		DontDestroyOnLoad(this.gameObject);
		// Set in Awake, which runs before any Start, so instance is ready when Start and the
		// coroutines use it.
		_instance = this;

		PlayerPrefs.GetString("GameAudioIsActive","true"); 		//for AudioIsActive flag
		PlayerPrefs.GetString("GameMusicIsActive","true"); 		//for MusicIsActive flag
		PlayerPrefs.GetString("Instrucciones","true"); 		//for Instruccion flag
		PlayerPrefs.GetString("ColorDelCarro","Color_Blanco");		//for Estado de color flag
		PlayerPrefs.GetInt("Monedas_obtenidas",0);		//for Monedas obetnidas flag
		PlayerPrefs.GetString(GameConsts.OBSTACULOS[0],"true");		//for Estadopista1 flag
		PlayerPrefs.GetString(GameConsts.OBSTACULOS[1],"false");		//for Estadopista2 flag
		PlayerPrefs.GetString(GameConsts.OBSTACULOS[2],"false");		//for Estadopista3 flag
		PlayerPrefs.GetString(GameConsts.OBSTACULOS[3],"false");		//for Estadopista4 flag
		PlayerPrefs.GetInt("Dinero",0);		//for Dineroinit flag
		PlayerPrefs.GetInt("Velocidad",0);		//for Getvelocidadkmh flag


		Debug.Log(
			"DESCOMENTA ESTA LINEA PARA PODER VER OTRAVEZ EL TUTORIAL, PERO CUIDADO, DESPUES VUELVELA A COMENTAR");

		Debug.Log(
			"DESCOMENTA ESTA LINEA PARA RECETEAR LOS AVANCES O PONERTE EL DINERO QUE QUIERAS, PERO CUIDADO, DESPUES VUELVELA A COMENTAR");


	}

	// Use this for initialization	
	void Start () 
	{

		// The data fetch begins only in IntroScene and only when a SceneManagerIntro object
		// exists, since every later step reports back through SceneManagerIntro.instance.
		if(Application.loadedLevelName == "IntroScene")
		{
			if(GameObject.Find("SceneManagerIntro")){
				StartCoroutine(EsperarDatosIniciales());
			}
		}
	}

	void Update (){

	}

	/// <summary>
	/// On the Windows editor, Windows player and macOS editor the user data comes from a fixed JSON
	/// literal. On other platforms it waits for the FB login, requests the profile through
	/// FacebookController and parses lastResponse. Either way it then starts ObteniendoMisAvances,
	/// which needs the "id" key of jsonDiccConsIniWeb.
	/// </summary>
	public IEnumerator EsperarDatosIniciales()
	{
		if(Application.platform ==  RuntimePlatform.WindowsEditor || Application.platform ==  RuntimePlatform.WindowsPlayer || Application.platform ==  RuntimePlatform.OSXEditor){
			string engano = "{\"first_name\":\"Alex\",\"id\":\"100000000000002\",\"friends\":{\"data\":[{\"id\":\"100000000000001\"},{\"id\":\"100000000000002\"},{\"id\":\"100000000000003\"},{\"id\":\"100000000000004\"},{\"id\":\"100000000000005\"},{\"id\":\"100000000000006\"},{\"id\":\"100000000000007\"},{\"id\":\"100000000000008\"},{\"id\":\"100000000000009\"},{\"id\":\"100000000000010\"},{\"id\":\"100000000000011\"},{\"id\":\"100000000000012\"},{\"id\":\"100000000000013\"},{\"id\":\"100000000000014\"},{\"id\":\"100000000000015\"},{\"id\":\"100000000000016\"},{\"id\":\"100000000000017\"},{\"id\":\"100000000000018\"},{\"id\":\"100000000000019\"},{\"id\":\"100000000000020\"}],\"paging\":{\"next\":\"https://graph.facebook.com/100000000000001/friends?fields=id&limit=5000&offset=5000&__after_id=100000000000020\"}},\"picture\":{\"data\":{\"url\":\"https://fbcdn-profile-a.akamaihd.net/hprofile-ak-prn1/00000_100000000000002_0000_q.jpg\",\"is_silhouette\":false}}}";
			jsonDiccConsIniWeb = MiniJSON.Json.Deserialize(engano) as IDictionary;
		}
		else{
			Debug.Log("Obteniendo datos de FaceBook, espere porfavor...");
			// Polls once per frame with no timeout, so the coroutine stays here until the login
			// succeeds.
			while (!FB.IsLoggedIn)
			{
				yield return null;
			}
			FacebookController.instance.CallFBAPI();
			// An empty string means no response has arrived yet; if lastResponse already held text
			// from an earlier call, this loop exits at once and that text is parsed.
			while (FacebookController.instance.lastResponse == string.Empty)
			{
				yield return null;
			}
			Debug.Log ("Datos obtenidos correctamente");
			// The "as IDictionary" cast leaves the field null if the response is not a JSON
			// object, and ObteniendoMisAvances then fails when it reads "id".
			jsonDiccConsIniWeb =  MiniJSON.Json.Deserialize(FacebookController.instance.lastResponse) as IDictionary;
		}

		StartCoroutine(instance.ObteniendoMisAvances());
	}


	#region MetodosIntro

	//metodo para actualizar el player prefab
	public void SettingsChanged(string Pref, string value)
	{
		// The overloads choose the PlayerPrefs setter by value type, so a value must be read back
		// with the matching getter; one saved by the int overload is read with GetInt.
		PlayerPrefs.SetString(Pref, value);
	}
	public void SettingsChanged(string Pref, int value)
	{
		PlayerPrefs.SetInt(Pref, value);
	}
	public void SettingsChanged(string Pref, float value)
	{
		PlayerPrefs.SetFloat(Pref, value);
	}


	#endregion

	#region MetodosPrincipales

	private IEnumerator ObteniendoMisAvances()
	{
		//hago la consutar que me obtiene los avances del track
		string getAvancesTrackRequest = References.baseURL + "unity_avances_obtener.php?id=" + jsonDiccConsIniWeb["id"].ToString();
		WWW getAvancesTrack = WebRequest.instance.GET(getAvancesTrackRequest);
		Debug.Log (" *** AVANCES : --> URL: " + getAvancesTrackRequest );
		// WWW completes asynchronously, so the coroutine yields one frame at a time until isDone.
		while (!getAvancesTrack.isDone)
		{
			yield return null;
		}

		//verifico si la consulta de avances tuvo un error
		if (getAvancesTrack.error == null)
		{

			//parseo el texto obtenido de la consulta
			string jsonAvances = "{\"usuario\":" + instance.QuitarCaracteresInnecesarios(getAvancesTrack.text) + "}";
			// The cleaned response is a JSON array. Wrapping it as the value of "usuario" gives a
			// top-level object, so the result can be cast to IDictionary. Only the first element
			// of that array is read below.
			jsonDiccAvances = MiniJSON.Json.Deserialize(jsonAvances) as IDictionary;

			// The Android, iOS and editor checks are separate ifs. On a device only one of them
			// matches, and the editor, whose platform is neither Android nor iOS, reads the "_and"
			// columns.
			if(Application.platform == RuntimePlatform.Android){
				// int.Parse throws if a field is missing or not numeric, which ends the coroutine
				// before EstadoIdle is called.
				instance.monedasNuevoRecord = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_nrecord_and"].ToString());
				instance.monedasJugada = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_jugada_and"].ToString());
				instance.monedasAgarradas = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_obten_and"].ToString());
				// Deletion is requested only when at least one counter is nonzero; when all three
				// are 0 the intro goes straight to idle.
				if(instance.monedasNuevoRecord != 0 || instance.monedasJugada != 0 || instance.monedasAgarradas != 0){
					//pido al servidor borrar los avances ya cobrados
					string setAvancesAndBorrarRequest = References.baseURL + "unity_avances_borrar_and.php?id=" + jsonDiccConsIniWeb["id"].ToString();
					WWW setAvancesAndBorrar = WebRequest.instance.GET(setAvancesAndBorrarRequest);
					Debug.Log (" *** BORRAR ANDROID : --> URL: " + setAvancesAndBorrarRequest );
					while (!setAvancesAndBorrar.isDone)
					{
						yield return null;
					}
					AplicarAvancesBorrados(setAvancesAndBorrar.text, "and");
				}
				else{
					SceneManagerIntro.instance.EstadoIdle();
				}
			}
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				instance.monedasNuevoRecord = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_nrecord_ios"].ToString());
				instance.monedasJugada = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_jugada_ios"].ToString());
				instance.monedasAgarradas = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_obten_ios"].ToString());
				if(instance.monedasNuevoRecord != 0 || instance.monedasJugada != 0 || instance.monedasAgarradas != 0){
					//pido al servidor borrar los avances ya cobrados
					string setAvancesIosBorrarRequest = References.baseURL + "unity_avances_borrar_ios.php?id=" + jsonDiccConsIniWeb["id"].ToString();
					WWW setAvancesIosBorrar = WebRequest.instance.GET(setAvancesIosBorrarRequest);
					Debug.Log (" *** BORRAR ANDROID : --> URL: " + setAvancesIosBorrarRequest );
					while (!setAvancesIosBorrar.isDone)
					{
						yield return null;
					}
					AplicarAvancesBorrados(setAvancesIosBorrar.text, "ios");
				}
				else{
					SceneManagerIntro.instance.EstadoIdle();
				}
			}

			if(Application.isEditor){
				instance.monedasNuevoRecord = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_nrecord_and"].ToString());
				instance.monedasJugada = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_jugada_and"].ToString());
				instance.monedasAgarradas = int.Parse(((IDictionary)((IList)jsonDiccAvances["usuario"])[0])["puntos_obten_and"].ToString());
				if(instance.monedasNuevoRecord != 0 || instance.monedasJugada != 0 || instance.monedasAgarradas != 0){
					//pido al servidor borrar los avances ya cobrados
					string setAvancesAndBorrarRequest = References.baseURL + "unity_avances_borrar_and.php?id=" + jsonDiccConsIniWeb["id"].ToString();
					WWW setAvancesAndBorrar = WebRequest.instance.GET(setAvancesAndBorrarRequest);
					Debug.Log (" *** BORRAR ANDROID : --> URL: " + setAvancesAndBorrarRequest );
					while (!setAvancesAndBorrar.isDone)
					{
						yield return null;
					}
					AplicarAvancesBorrados(setAvancesAndBorrar.text, "and");
				}
				else{
					SceneManagerIntro.instance.EstadoIdle();
				}
			}

		}
		else
		{
			//si la consulta falla
			SceneManagerIntro.instance.EstadoIdle();
		}
	}

	//si el servidor confirmo el borrado, sumo las monedas pendientes a las obtenidas
	private void AplicarAvancesBorrados(string respuesta, string sufijo)
	{
		// Only an exact match with References.SUCCESS after cleaning counts as confirmation, and
		// any other reply takes the else branch.
		string consultaLimpia = instance.QuitarCaracteresInnecesarios(respuesta);
		if (consultaLimpia == References.SUCCESS)
		{
			// Each key gets the platform suffix appended, so with sufijo "ios" the columns read
			// are puntos_nrecord_ios, puntos_jugada_ios and puntos_obten_ios.
			string[] claves = { "puntos_nrecord_", "puntos_jugada_", "puntos_obten_" };
			foreach (string clave in claves)
			{
				IDictionary usuario = (IDictionary)((IList)jsonDiccAvances["usuario"])[0];
				// The values come from jsonDiccAvances rather than the monedas fields and are
				// added one at a time. For example, with 100 stored and pending values of 10, 5
				// and 3, the saved total becomes 118.
				PlayerPrefs.SetInt("Monedas_obtenidas", PlayerPrefs.GetInt("Monedas_obtenidas") + int.Parse(usuario[clave + sufijo].ToString()));
			}
			SceneManagerIntro.instance.ObjetoNotificacion("Notificacion_NuevoRecord");
		}
		else
		{
			// Without confirmation the counters are reset to 0, so later readers of these fields
			// see no pending coins.
			instance.monedasNuevoRecord = 0;
			instance.monedasJugada = 0;
			instance.monedasAgarradas = 0;
			SceneManagerIntro.instance.EstadoIdle();
		}
	}

	//limpia la respuesta del servidor para poder parsearla como json
	public string QuitarCaracteresInnecesarios(string consulta)
	{
		// The server returns the array as a quoted string with escaped quotes. For example,
		// "[{\"id\":\"5\"}]" first loses its leading quote, then each \" becomes a plain quote,
		// and then the trailing quote is dropped, giving [{"id":"5"}]. The unescaping also applies
		// to any escaped quote inside a value.
		consulta = consulta.Replace("\"[{", "[{");
		consulta = consulta.Replace("\\\"", "\"");
		consulta = consulta.Replace("}]\"", "}]");
		// Newlines are removed everywhere, including inside string values.
		consulta = consulta.Replace("\n", string.Empty);
		return consulta;
	}
	#endregion
}
