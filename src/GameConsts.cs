namespace JeepOffRoadMaker {
	public static class GameConsts {

		//llaves de PlayerPrefs de los obstaculos desbloqueados
		public static readonly string[] OBSTACULOS = { "Estadopista1", "Estadopista2", "Estadopista3", "Estadopista4" };
	}
}
