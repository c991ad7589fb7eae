/*
 * Runs the intro scene on a chosen platform and prints what it left behind. The IntroScene
 * constructor starts the local game server and builds the scene. Settle runs frames until
 * SceneManagerIntro leaves CARGANDO, and the method then reads the state of GameController,
 * PlayerPrefs, the notification and the effects. The exit code is 0 when the intro settled in time
 * and 1 when it stayed loading. The using block disposes the scene, which closes its server.
 */
using System;
using System.Collections;
using UnityEngine;

public static partial class Program {
	static int Intro(Func<string, string, string> option) {
		RuntimePlatform? platform = option("platform", "editor") switch { "editor" => RuntimePlatform.WindowsEditor, "android" => RuntimePlatform.Android, "iphone" => RuntimePlatform.IPhonePlayer, _ => null };
		// An unrecognised platform name goes to Main with no arguments, which prints both usage
		// lines and returns 2.
		if (platform == null) return Main(new string[0]);
		using (IntroScene scene = new IntroScene(platform.Value, option("players", null))) {
			Console.WriteLine("Intro on " + platform + ", server " + JeepOffRoadMaker.References.baseURL);
			int before = PlayerPrefs.GetInt("Monedas_obtenidas");
			bool settled = scene.Settle();
			GameController game = GameController.instance;
			IDictionary player = game.jsonDiccConsIniWeb;
			Console.WriteLine("   player " + (player == null ? "none" : player["id"] + " (" + player["first_name"] + ")") + ", pending coins " + game.monedasNuevoRecord + " + " + game.monedasJugada + " + " + game.monedasAgarradas);
			Console.WriteLine("   Monedas_obtenidas " + before + " -> " + PlayerPrefs.GetInt("Monedas_obtenidas"));
			SceneManagerIntro.EstadoIntro estado = SceneManagerIntro.instance.estado;
			bool shown = estado == SceneManagerIntro.EstadoIntro.NOTIFICACION;
			Console.WriteLine("   " + (shown ? "notification " + scene.notificacion.name + " shown (" + scene.notificacion.effect + ")" : settled ? "no notification: the intro went idle" : "still loading after 10 s"));
			Host.Seconds(3);
			if (shown) Console.WriteLine("   3 s later the notification is " + (scene.notificacion ? "still there" : "gone") + ", estado " + SceneManagerIntro.instance.estado);
			foreach (IntroEffects_Tuberias e in scene.effects)
				Console.WriteLine("   " + e.name + " " + e.effect + " ended after " + e.GetComponent<EffectEnd>().time.ToString("0.00") + " s at " + e.transform.position + ", scale " + e.transform.localScale.x.ToString("0.00"));
			AudioSource music = GameObject.Find("MusicSource").GetComponent<AudioSource>();
			Console.WriteLine("   music \"" + music.clip.name + "\" at volume " + music.volume + "; errors logged " + Host.errors.Count);
			return settled ? 0 : 1;
		}
	}
}
