/*
 * Gives one shared WebRequest, made on first use; its GET starts a WWW request for a URL and
 * returns it.
 */
using UnityEngine;

namespace JeepOffRoadMaker {
	public class WebRequest {

		private static WebRequest _instance;

		public static WebRequest instance {
			get {
				if (_instance == null) {
					_instance = new WebRequest ();
				}
				return _instance;
			}
		}

		//regresa la consulta ya iniciada
		public WWW GET (string url) {
			return new WWW (url);
		}
	}
}
