// The host's part for the intro scene: starts the game's web server stand-in, builds the scene in code as the
// engine would load it, with blank placeholder assets, and runs frames until the intro settles.
using System;
using System.Diagnostics;
using System.Threading;
using GameServerStub;
using UnityEngine;
using Effect = IntroEffects_Tuberias.Effect;

public class IntroScene : IDisposable {
	public readonly GameServer server;
	public GameObject manager;
	public IntroEffects_Tuberias notificacion;
	public IntroEffects_Tuberias[] effects;

	public IntroScene(RuntimePlatform platform = RuntimePlatform.WindowsEditor, string players = null) {
		Host.Reset();
		Host.LoadLevel(1, "IntroScene");
		Host.platform = platform;
		foreach (string song in new[] { "Welcome to the Show", "Intro-DynamicElectro", "The Whip Theme", "Tafi Maradi", "Bongo Drum Sound 11" })
			Host.Asset("Audio/Music/" + song, () => new AudioClip { name = song });
		server = new GameServer(JeepOffRoadMaker.References.baseURL = "http://localhost:" + GameServer.FreePort() + "/", players);
		server.Start();

		GameObject game = new GameObject("GameController");
		game.AddComponent<GameController>();
		game.AddComponent<FacebookController>();
		manager = new GameObject("SceneManagerIntro");
		manager.AddComponent<SceneManagerIntro>();
		// The notification waits for ShowUp; when it ends the intro goes idle.
		notificacion = Make("Notificacion_NuevoRecord", Effect.POP_FADE, new Vector3(0, 10, 0), e => {
			e.initializeOnStart = false;
			e.destroyOnShowOff = true;
			e.OnClearBehaviours = new[] { manager };
			e.OnClearMethodsNames = new[] { "EstadoIdle" };
		});
		// The pipes slide in and the logo pops as the scene starts.
		effects = new[] {
			Make("Tuberia_Izquierda", Effect.LINEAR_EASE, new Vector3(-60, 0, 0), e => e.linearEaseArgs = new IntroEffects_Tuberias.LinearEaseArgs { direction = Vector3.right, easeLength = 50, easeTime = 1.5f }),
			Make("Tuberia_Derecha", Effect.SMOOTH_EASE, new Vector3(60, 0, 0), e => e.smoothEaseArgs = new IntroEffects_Tuberias.SmoothEaseArgs { direction = Vector3.left, easeLength = 50, easeTime = 0.5f }),
			Make("Logo", Effect.SHRINK_POP, new Vector3(0, 20, 0), null)
		};
		MusicSource.SwitchSong();
	}

	// An effect object as the scene holds it: its fields are set before its Awake. It tells EffectEnd when it clears.
	public static IntroEffects_Tuberias Make(string name, Effect effect, Vector3 at, Action<IntroEffects_Tuberias> set) {
		IntroEffects_Tuberias prefab = Host.Asset(null, () => {
			GameObject g = new GameObject(name);
			g.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
			g.AddComponent<EffectEnd>();
			IntroEffects_Tuberias e = g.AddComponent<IntroEffects_Tuberias>();
			e.effect = effect;
			e.showOffOnEndingEffect = true;
			e.OnClearBehaviours = new[] { g };
			e.OnClearMethodsNames = new[] { "Ended" };
			if (set != null) set(e);
			return e;
		});
		IntroEffects_Tuberias copy = (IntroEffects_Tuberias)UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
		copy.name = name;
		return copy;
	}

	// Runs frames until the intro leaves CARGANDO; returns whether it did within the time.
	public bool Settle(float seconds = 10) {
		Stopwatch clock = Stopwatch.StartNew();
		while (SceneManagerIntro.instance.estado == SceneManagerIntro.EstadoIntro.CARGANDO && clock.Elapsed.TotalSeconds < seconds) {
			Host.Frame();
			Thread.Sleep(1);
		}
		return SceneManagerIntro.instance.estado != SceneManagerIntro.EstadoIntro.CARGANDO;
	}

	public void Dispose() { server.Dispose(); }
}

public class EffectEnd : MonoBehaviour {
	public float time = -1;
	void Ended() { time = Time.time; }
}
