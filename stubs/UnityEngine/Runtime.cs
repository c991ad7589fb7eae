// Stand-in for the engine's runtime services: frames, time, input, application, preferences, logs, assets, web requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static class Time {
		/// <summary>
		/// Fixed at 1/60 unless the host sets it; Unity measures the real frame time.
		/// </summary>
		public static float deltaTime { get; internal set; } = 1 / 60f;
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Input {
		internal static bool down, up;
		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Only the left button (0) is ever reported here; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
	}

	public static class Application {
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.WindowsEditor;
		public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor; } }
	}

	public static class PlayerPrefs {
		/// <summary>
		/// Kept in memory only and cleared by Host.Reset; Unity saves these to disk.
		/// </summary>
		internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static T Get<T>(string key, T defaultValue) { object v; return values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
	}

	public static class Debug {
		public static void Log(object message) { Host.log.WriteLine(message); }
		public static void LogError(object message) { Host.errors.Add(message + ""); Host.log.WriteLine("ERROR: " + message); }
		/// <summary>
		/// Draws nothing here; Unity draws the line in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class Resources {
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		/// <summary>
		/// Finds only assets registered through Host.Asset, not files in Resources folders as Unity
		/// does.
		/// </summary>
		public static Object Load(string path) { Object o; return assets.TryGetValue(path, out o) ? o : null; }
		public static Object Load(string path, Type systemTypeInstance) {
			Object o = Load(path);
			if (o is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance)) return ((GameObject)o).GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
	}

	// A real HTTP GET, started when constructed.
	public class WWW {
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		public WWW(string url) {
			client.GetAsync(url).ContinueWith(async t => {
				try {
					HttpResponseMessage r = t.Result;
					text = await r.Content.ReadAsStringAsync();
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				} catch (Exception e) {
					error = e.GetBaseException().Message;
				}
				done = true;
			});
		}
		public bool isDone { get { return done; } }
		public string error { get; private set; }
		public string text { get; private set; } = "";
	}

	// The host's part: what the engine does around the scripts. Nothing in the game's scripts calls it.
	public static class Host {
		internal static bool buildingAssets;
		public static TextWriter log = Console.Out;
		public static readonly List<string> errors = new List<string>();
		public static readonly List<AudioClip> played = new List<AudioClip>();

		// Builds an asset (a prefab, material, clip...) outside the scene and registers it under path for Resources.Load.
		public static T Asset<T>(string path, Func<T> build) where T : Object {
			buildingAssets = true;
			try {
				T asset = build();
				if (path != null) Resources.assets[path] = asset;
				return asset;
			} finally {
				buildingAssets = false;
			}
		}

		public static void Reset() {
			Scene.Clear();
			Resources.assets.Clear();
			PlayerPrefs.values.Clear();
			errors.Clear();
			played.Clear();
			Time.time = 0;
			Time.frameCount = 0;
			Input.down = Input.up = false;
		}

		public static void LoadLevel(int index, string name) { Application.loadedLevel = index; Application.loadedLevelName = name; }
		public static RuntimePlatform platform { get { return Application.platform; } set { Application.platform = value; } }
		public static float deltaTime { get { return Time.deltaTime; } set { Time.deltaTime = value; } }

		// The mouse button goes down or up at this screen point during the next frame.
		public static void MouseDown(Vector3 screenPoint) { Input.mousePosition = screenPoint; Input.down = true; }
		public static void MouseUp(Vector3 screenPoint) { Input.mousePosition = screenPoint; Input.up = true; }

		/// <summary>
		/// Unlike Unity's loop, no FixedUpdate is sent, and Start, Update and LateUpdate run once
		/// per call.
		/// </summary>
		public static void Frame() {
			foreach (MonoBehaviour b in Scene.Behaviours())
				if (!b.started && b.enabled && b != null) {
					b.started = true;
					Scene.Send(b, "Start", null, false);
				}
			Physics.Triggers();
			foreach (MonoBehaviour b in Scene.Behaviours())
				if (b.started && b.enabled && b != null) Scene.Send(b, "Update", null, false);
			Scene.Resume(false);
			foreach (MonoBehaviour b in Scene.Behaviours())
				if (b.started && b.enabled && b != null) Scene.Send(b, "LateUpdate", null, false);
			Scene.Resume(true);
			Scene.DestroyDue();
			Input.down = Input.up = false;
			Time.time += Time.deltaTime;
			Time.frameCount++;
		}

		public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
		public static void Seconds(float seconds) { Frames(Mathf.RoundToInt(seconds / Time.deltaTime)); }
	}
}
