// Stand-in for the sign-in SDK: signs in the local test player and answers with the profile in profile.json.
using System;
using System.IO;
using System.Text.Json;

public static class FB {
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }
	public static string ProfileFile = Path.Combine(AppContext.BaseDirectory, "FB", "profile.json");

	public static void Init(Action onInitComplete) {
		IsInitialized = true;
		onInitComplete?.Invoke();
	}

	public static void Login(string scope, Action onLogin) {
		if (!IsInitialized) return;
		using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(ProfileFile))) UserId = doc.RootElement.GetProperty("id").GetString();
		IsLoggedIn = true;
		onLogin?.Invoke();
	}

	public static void API(string query, Action<string> onResponse) {
		onResponse?.Invoke(IsLoggedIn ? File.ReadAllText(ProfileFile) : "{\"error\":\"not logged in\"}");
	}
}
