namespace JeepOffRoadMaker {
	public static class References {

		//servidor del juego, por defecto en esta maquina
		public static string baseURL = "http://localhost:8086/";

		//respuesta del servidor cuando termina una peticion
		public const string SUCCESS = "success";
	}
}
