// Stand-in for the game's web server: a loopback HTTP server answering the progress queries from players.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameServerStub {
	public class GameServer : IDisposable {
		readonly HttpListener listener = new HttpListener();
		readonly List<Dictionary<string, string>> players = new List<Dictionary<string, string>>();

		public GameServer(string baseUrl, string playersFile = null) {
			listener.Prefixes.Add(baseUrl);
			string text = File.ReadAllText(playersFile ?? Path.Combine(AppContext.BaseDirectory, "GameServer", "players.json"));
			using (JsonDocument doc = JsonDocument.Parse(text)) {
				foreach (JsonElement p in doc.RootElement.EnumerateArray()) {
					Dictionary<string, string> row = new Dictionary<string, string>();
					foreach (JsonProperty f in p.EnumerateObject()) row[f.Name] = f.Value.ToString();
					players.Add(row);
				}
			}
		}

		public static int FreePort() {
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Start() {
			listener.Start();
			Task.Run(() => {
				while (listener.IsListening) {
					HttpListenerContext ctx;
					try {
						ctx = listener.GetContext();
					} catch (Exception) {
						return;
					}
					Task.Run(() => Handle(ctx));
				}
			});
		}

		public void Dispose() {
			listener.Close();
		}

		void Handle(HttpListenerContext ctx) {
			int status = 200;
			string body;
			string id = ctx.Request.QueryString["id"];
			lock (players) {
				Dictionary<string, string> row = players.Find(p => p.TryGetValue("id", out string v) && v == id);
				switch (ctx.Request.Url.AbsolutePath) {
					case "/unity_avances_obtener.php":
						if (row == null) {
							status = 404;
							body = "not found";
						} else {
							string array = JsonSerializer.Serialize(new[] { row });
							body = "\"" + array.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"\n";
						}
						break;
					case "/unity_avances_borrar_and.php":
					case "/unity_avances_borrar_ios.php":
						body = row == null ? "error" : "success";
						string suffix = ctx.Request.Url.AbsolutePath.EndsWith("ios.php") ? "_ios" : "_and";
						if (row != null) foreach (string k in new List<string>(row.Keys)) if (k.StartsWith("puntos_") && k.EndsWith(suffix)) row[k] = "0";
						break;
					default:
						status = 404;
						body = "not found";
						break;
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			try {
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = "text/plain; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			} catch (Exception) {
			}
		}
	}
}
