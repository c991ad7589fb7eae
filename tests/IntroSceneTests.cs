using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using JeepOffRoadMaker;
using UnityEngine;
using Xunit;
using Effect = IntroEffects_Tuberias.Effect;
using Estado = SceneManagerIntro.EstadoIntro;

public class IntroSceneTests {
	/// <summary>
	/// The PlayerPrefs key that every test reads the player's coins from.
	/// </summary>
	const string Coins = "Monedas_obtenidas";

	/// <summary>
	/// Writes the JSON to a new temporary file and returns that file's path, which IntroScene takes
	/// as the players file its server answers from.
	/// </summary>
	static string Players(string json) {
		string file = Path.GetTempFileName();
		File.WriteAllText(file, json);
		return file;
	}

	/// <summary>
	/// Fails the test when Settle returns false; otherwise gives the intro manager's state at that
	/// point.
	/// </summary>
	static Estado Settled(IntroScene scene) {
		Assert.True(scene.Settle());
		return SceneManagerIntro.instance.estado;
	}

	// An effect whose Clear makes the intro idle and destroys it.
	static IntroEffects_Tuberias Notice(Effect effect, bool onStart, float z = 50) {
		Host.Reset();
		GameObject manager = new GameObject("SceneManagerIntro");
		manager.AddComponent<SceneManagerIntro>();
		return IntroScene.Make("Aviso", effect, new Vector3(0, 0, z), e => {
			e.initializeOnStart = onStart;
			e.destroyOnShowOff = true;
			e.OnClearBehaviours = new[] { manager };
			e.OnClearMethodsNames = new[] { "EstadoIdle" };
		});
	}

	[Fact]
	public void TheServerAtBaseUrlAnswersFromItsPlayersFile() {
		// The iOS platform is chosen, so the expected coins are the three _ios fields, 20 + 30 +
		// 40 = 90; the _and fields would give only 1 + 2 + 3 = 6.
		string row = "{\"id\":\"100000000000001\",\"puntos_nrecord_and\":1,\"puntos_jugada_and\":2,\"puntos_obten_and\":3,\"puntos_nrecord_ios\":20,\"puntos_jugada_ios\":30,\"puntos_obten_ios\":40}";
		using (IntroScene scene = new IntroScene(RuntimePlatform.IPhonePlayer, Players("[" + row + "]"))) {
			Assert.Equal(Estado.NOTIFICACION, Settled(scene));
			Assert.Equal(90, PlayerPrefs.GetInt(Coins));
		}
	}

	[Fact]
	public void TheExamplePrintsTheAndroidIntroFromTheServersData() {
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try {
			// Runs the example program for Android and expects exit code 0; the expected line
			// shows 10 + 6 + 8 = 24 coins added to a start of 0.
			Assert.Equal(0, Program.Main(new[] { "intro", "--platform", "android" }));
		} finally {
			Console.SetOut(console);
		}
		// Carriage returns are stripped so the expected "\n" line breaks also match output written
		// with Windows line endings.
		Assert.Contains("player 100000000000001 (Sofia), pending coins 10 + 6 + 8\n   Monedas_obtenidas 0 -> 24\n   notification Notificacion_NuevoRecord shown", output.ToString().Replace("\r", ""));
	}

	[Fact]
	public void PendingCoinsAreAddedOnceAndTheNotificationEndsTheIntroIdle() {
		using (IntroScene scene = new IntroScene()) {
			// Starts from 7 coins, so the 17 expected below means the default players data adds 10
			// coins.
			PlayerPrefs.SetInt(Coins, 7);
			Assert.Equal(Estado.NOTIFICACION, Settled(scene));
			Assert.Equal("100000000000002", GameController.instance.jsonDiccConsIniWeb["id"]);
			Assert.Equal(17, PlayerPrefs.GetInt(Coins));
			// One frame after settling, the notification has begun to shrink; three seconds later
			// it is destroyed, and a destroyed object converts to false.
			Host.Frame();
			Assert.True(scene.notificacion.transform.localScale.x < 1);
			Host.Seconds(3);
			Assert.False(scene.notificacion);
			Assert.Equal(Estado.IDLE, SceneManagerIntro.instance.estado);
			// Back in the intro the server has nothing pending: idle, no coins added.
			SceneManagerIntro.instance.estado = Estado.CARGANDO;
			GameController.instance.StartCoroutine(GameController.instance.EsperarDatosIniciales());
			Assert.Equal(Estado.IDLE, Settled(scene));
			Assert.Equal(17, PlayerPrefs.GetInt(Coins));
		}
	}

	[Fact]
	public void ServerErrorsLeaveTheIntroIdleWithoutCoins() {
		// Runs twice: once with the server answering an empty list, once with the server disposed
		// before settling so that every request fails. Both cases must end idle with no coins and
		// with the notification still present.
		foreach (bool running in new[] { true, false })
			using (IntroScene scene = new IntroScene(RuntimePlatform.WindowsEditor, Players("[]"))) {
				if (!running) scene.server.Dispose();
				Assert.Equal(Estado.IDLE, Settled(scene));
				Assert.Equal(0, PlayerPrefs.GetInt(Coins));
				Assert.True(scene.notificacion);
			}
	}

	[Fact]
	public void ARefusedClearingAddsNothingAndGoesIdle() {
		using (IntroScene scene = new IntroScene())
		using (HttpListener server = new HttpListener()) {
			// The listener's address is stored in References.baseURL in the same statement, so the
			// game's requests reach this listener and not the scene's own server.
			server.Prefixes.Add(References.baseURL = "http://localhost:" + GameServerStub.GameServer.FreePort() + "/");
			server.Start();
			// Answers requests in the background until the listener is disposed; GetContext then
			// throws, which ends the loop.
			Task.Run(() => {
				while (true) {
					HttpListenerContext c = server.GetContext();
					// Only paths containing "obtener" get a pending row (4 + 0 + 1 Android
					// points); every other request gets "busy". The asserts below expect the
					// progress to load but no coins to be added, either in monedasAgarradas or in
					// PlayerPrefs.
					byte[] body = Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath.Contains("obtener") ? "[{\"puntos_nrecord_and\":4,\"puntos_jugada_and\":0,\"puntos_obten_and\":1}]" : "busy");
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			});
			Assert.Equal(Estado.IDLE, Settled(scene));
			Assert.NotNull(GameController.instance.jsonDiccAvances);
			Assert.Equal(0, GameController.instance.monedasAgarradas);
			Assert.Equal(0, PlayerPrefs.GetInt(Coins));
		}
	}

	[Fact]
	public void SettingsChangedStoresStringsIntsAndFloats() {
		// The scene is created only so that its Dispose runs at the end.
		using (new IntroScene()) {
			GameController.instance.SettingsChanged("GameMusicIsActive", "false");
			GameController.instance.SettingsChanged("Dinero", 40);
			GameController.instance.SettingsChanged("Volumen", 0.5f);
			Assert.Equal("false", PlayerPrefs.GetString("GameMusicIsActive"));
			Assert.Equal(40, PlayerPrefs.GetInt("Dinero"));
			Assert.Equal(0.5f, PlayerPrefs.GetFloat("Volumen"));
		}
	}

	[Fact]
	public void MusicSwitchesAfterTheFadeOutAndStops() {
		using (new IntroScene()) {
			AudioSource source = GameObject.Find("MusicSource").GetComponent<AudioSource>();
			// After half a second no clip is set yet and the volume is about 0.5 (checked to one
			// decimal); after 0.6 more seconds the intro clip plays at 0.25.
			Host.Seconds(0.5f);
			Assert.Null(source.clip);
			Assert.Equal(0.5f, source.volume, 1);
			Host.Seconds(0.6f);
			Assert.Equal("Intro-DynamicElectro", source.clip.name);
			Assert.Equal(0.25f, source.volume);
			MusicSource.SwitchSong(3);
			Host.Seconds(0.5f);
			Assert.Equal("Tafi Maradi", source.clip.name);
			Assert.True(source.isPlaying);
			// A second MusicSource must be gone after one frame, while the first keeps playing
			// until StopMusic.
			GameObject second = new GameObject("MusicSource");
			second.AddComponent<AudioSource>();
			second.AddComponent<MusicSource>();
			Host.Frame();
			Assert.False(second);
			MusicSource.StopMusic();
			Assert.False(source.isPlaying);
			// Host.played lists the clips in the order they were played.
			Assert.Equal(new[] { "Intro-DynamicElectro", "Tafi Maradi" }, Host.played.Select(c => c.name));
		}
	}

	/// <summary>
	/// Each row gives the effect and whether it starts on its own, then the expected end z and x
	/// scale, and optionally the local flag for the three eases, the start z and a turn about y.
	/// With the start z of 50 and a turn of 90, a local linear ease must still end at z 50.
	/// </summary>
	[Theory]
	[InlineData(Effect.GLITCH, true, 100, 1.7)]
	[InlineData(Effect.LINEAR_EASE, false, 150, 1)]
	[InlineData(Effect.SMOOTH_EASE, true, 150, 1)]
	[InlineData(Effect.INVERSE_SMOOTH_EASE, false, 50, 1)]
	[InlineData(Effect.ACCELERATION_EASE, true, 150, 1)]
	[InlineData(Effect.ACCELERATION_EASE, false, 150, 1, false)]
	[InlineData(Effect.INVERSE_SMOOTH_EASE, true, 0, 1, true, 0)]
	[InlineData(Effect.LINEAR_EASE, true, 50, 1, true, 50, 90)]
	[InlineData(Effect.POP_FADE, false, 50, 2.45)]
	[InlineData(Effect.SHRINK, true, 50, 0)]
	[InlineData(Effect.POP, false, 50, 1)]
	[InlineData(Effect.SHRINK_POP, true, 50, 1)]
	public void EveryEffectRunsOverFramesAndEndsThroughShowOff(Effect effect, bool onStart, float z, float scale, bool local = true, float at = 50, float turn = 0) {
		// Note that z is the expected end position and at is the start position.
		IntroEffects_Tuberias e = Notice(effect, onStart, at);
		e.linearEaseArgs.isEffectLocal = e.inverseSmoothEaseArgs.isEffectLocal = e.accelerationEaseArgs.isEffectLocal = local;
		Transform t = e.transform;
		t.rotation = Quaternion.Euler(0, turn, 0);
		if (!onStart) {
			// An effect that does not start on its own must stay at its start position for five
			// frames, until ShowUp is called.
			Host.Frames(5);
			Assert.Equal(new Vector3(0, 0, at), t.position);
			e.ShowUp();
		}
		int frames = 0;
		// The loop ends when the effect destroys itself on show-off, or at 8000 frames. GLITCH is
		// sent ShowOff at frame 30; every other effect must reach show-off unaided.
		for (; e && frames < 8000; frames++) {
			if (effect == Effect.GLITCH && frames == 30) e.ShowOff();
			Host.Frame();
		}
		// Fewer than 20 frames, or reaching the cap, fails the test.
		Assert.InRange(frames, 20, 7999);
		Assert.Equal(Estado.IDLE, SceneManagerIntro.instance.estado);
		Assert.Equal(z, t.position.z, 1.0);
		Assert.Equal(scale, t.localScale.x, 0.15);
	}

	[Fact]
	public void ShowUpOnlySkipsOneClear() {
		// After ShowUpOnly the linear ease ends at z 150 but nothing is cleared: the effect lives
		// on and the state stays CARGANDO until a later ShowUp runs through to its clear.
		IntroEffects_Tuberias e = Notice(Effect.LINEAR_EASE, false);
		e.ShowUpOnly();
		Host.Seconds(2);
		Assert.True(e);
		Assert.Equal(150, e.transform.position.z, 3);
		Assert.Equal(Estado.CARGANDO, SceneManagerIntro.instance.estado);
		e.ShowUp();
		Host.Seconds(2);
		Assert.False(e);
		Assert.Equal(Estado.IDLE, SceneManagerIntro.instance.estado);

		// A pop fade shows up again too.
		e = Notice(Effect.POP_FADE, false);
		e.ShowUpOnly();
		Host.Seconds(2);
		e.ShowUp();
		Host.Seconds(2);
		Assert.False(e);
	}
}
