// Stand-in for the game's patch server: answers the launcher's version query and serves patches, launcher builds and their torrents over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class PatchServerProgram
{
	public static int Main(string[] args)
	{
		Dictionary<string, string> options = new Dictionary<string, string>();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			options[args[i].TrimStart('-')] = args[i + 1];
		}

		PatchServer server = new PatchServer(options);
		string export;
		if (options.TryGetValue("export", out export))
		{
			// --export VERSION --to FOLDER: writes that game version's files (used to install an older game)
			server.Versions.Export(int.Parse(export), options["to"]);
			return 0;
		}

		server.Start();
		Console.WriteLine("patchserver: listening on " + server.BaseUrl);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}

public class PatchServer
{
	private const int kChunk = 16384;

	private HttpListener m_listener;
	private string m_fail;
	private string m_gameTarget;
	private string m_launcherName;
	private string m_launcherExe;
	private int m_launcherVersion;
	private int m_rateKBps;
	private Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>();

	public PatchServer(Dictionary<string, string> options)
	{
		string value;
		int port = options.TryGetValue("port", out value) ? int.Parse(value) : 8645;
		BaseUrl = "http://127.0.0.1:" + port + "/";
		m_fail = options.TryGetValue("fail", out value) ? value : string.Empty;
		m_gameTarget = options.TryGetValue("target", out value) ? value : "StandaloneLinux64";
		m_launcherName = options.TryGetValue("launcher-name", out value) ? value : null;
		m_launcherExe = options.TryGetValue("launcher-exe", out value) ? value : null;
		m_launcherVersion = options.TryGetValue("launcher-version", out value) ? int.Parse(value) : 0;
		m_rateKBps = options.TryGetValue("rate", out value) ? int.Parse(value) : 128;
		int versions = options.TryGetValue("versions", out value) ? int.Parse(value) : 3;
		string gameName = options.TryGetValue("game-name", out value) ? value : "Game";
		string gameExe = options.TryGetValue("game-exe", out value) ? value : null;
		int assetKB = options.TryGetValue("asset-kb", out value) ? int.Parse(value) : 160;
		Versions = new GameVersions(gameName, gameExe, versions, assetKB);
	}

	public string BaseUrl { get; private set; }
	public GameVersions Versions { get; private set; }

	public void Start()
	{
		m_listener = new HttpListener();
		m_listener.Prefixes.Add(BaseUrl);
		m_listener.Start();
		Thread thread = new Thread(() =>
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		});
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop()
	{
		m_listener.Stop();
		m_listener.Close();
	}

	private void Handle(HttpListenerContext context)
	{
		HttpListenerResponse response = context.Response;
		try
		{
			string path = context.Request.Url.AbsolutePath;
			Console.WriteLine("patchserver: " + context.Request.HttpMethod + " " + path);
			if (context.Request.HttpMethod == "POST")
			{
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				Dictionary<string, string> form = ParseForm(body);
				if (m_fail == "503")
				{
					response.StatusCode = 503;
					Send(response, Encoding.UTF8.GetBytes("Service Unavailable"), "text/plain");
					return;
				}
				string reply = m_fail == "text" ? "<html><body>Internal error</body></html>" : VersionReply(form["clientsversion"], form["buildTarget"]);
				Console.WriteLine("patchserver: clientsversion=" + form["clientsversion"] + " buildTarget=" + form["buildTarget"] + " -> " + reply);
				Send(response, Encoding.UTF8.GetBytes(reply), "text/plain");
				return;
			}

			byte[] file = GetFile(Path.GetFileName(path));
			if (file == null)
			{
				response.StatusCode = 404;
				Send(response, new byte[0], "text/plain");
				return;
			}
			SendRange(context.Request, response, file);
		}
		catch (Exception e)
		{
			Console.WriteLine("patchserver: error " + e);
			try
			{
				response.StatusCode = 500;
				response.Close();
			}
			catch (Exception)
			{
			}
		}
	}

	private static Dictionary<string, string> ParseForm(string body)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["clientsversion"] = null;
		form["buildTarget"] = null;
		foreach (string pair in body.Split('&'))
		{
			int split = pair.IndexOf('=');
			if (split > 0)
			{
				form[Uri.UnescapeDataString(pair.Substring(0, split).Replace('+', ' '))] = Uri.UnescapeDataString(pair.Substring(split + 1).Replace('+', ' '));
			}
		}
		return form;
	}

	// |latestVersion|patchVersion|downloadlink|disabledLink
	private string VersionReply(string clientsVersion, string buildTarget)
	{
		int version;
		if (!int.TryParse(clientsVersion, out version))
		{
			version = 0;
		}

		if (buildTarget == m_gameTarget + "Patcher" && m_launcherExe != null)
		{
			string build = buildTarget + "_0_" + m_launcherVersion;
			return "|" + m_launcherVersion + "|" + m_launcherVersion + "|" + BaseUrl + "patches/" + build + ".torrent|" + BaseUrl + "patches/" + build + ".zip";
		}
		if (buildTarget != m_gameTarget || m_fail == "nopatch")
		{
			return "|" + Versions.Latest + "|-1||";
		}
		if (version >= Versions.Latest)
		{
			return "|" + Versions.Latest + "|" + version + "||";
		}
		string name = buildTarget + "_" + version + "_" + Versions.Latest;
		return "|" + Versions.Latest + "|" + Versions.Latest + "|" + BaseUrl + "patches/" + name + ".torrent|" + BaseUrl + "patches/" + name + ".sotapatch";
	}

	private byte[] GetFile(string name)
	{
		lock (m_files)
		{
			byte[] file;
			if (m_files.TryGetValue(name, out file))
			{
				return file;
			}

			string extension = Path.GetExtension(name);
			string[] parts = Path.GetFileNameWithoutExtension(name).Split('_');
			if (parts.Length != 3)
			{
				return null;
			}
			int from, to;
			if (!int.TryParse(parts[1], out from) || !int.TryParse(parts[2], out to))
			{
				return null;
			}

			string payloadName = Path.GetFileNameWithoutExtension(name) + (parts[0] == m_gameTarget ? ".sotapatch" : ".zip");
			byte[] payload;
			if (!m_files.TryGetValue(payloadName, out payload))
			{
				if (parts[0] == m_gameTarget && to <= Versions.Latest && from < to)
				{
					payload = Versions.MakePatch(from, to, m_fail == "badpatch");
					if (m_fail == "badzip")
					{
						Array.Resize(ref payload, payload.Length / 2);
					}
				}
				else if (parts[0] == m_gameTarget + "Patcher" && m_launcherExe != null && to == m_launcherVersion)
				{
					payload = LauncherBuild.Make(m_launcherExe, m_launcherName, m_launcherVersion, BaseUrl, m_gameTarget);
				}
				else
				{
					return null;
				}
				m_files[payloadName] = payload;
			}

			if (extension == ".torrent")
			{
				m_files[name] = TorrentFile.Make(payloadName, payload, BaseUrl + "patches/" + payloadName);
			}
			else if (name != payloadName)
			{
				return null;
			}
			return m_files[name];
		}
	}

	private void SendRange(HttpListenerRequest request, HttpListenerResponse response, byte[] file)
	{
		long start = 0;
		long end = file.Length - 1;
		string range = request.Headers["Range"];
		if (range != null && range.StartsWith("bytes="))
		{
			string[] bounds = range.Substring(6).Split('-');
			start = bounds[0].Length > 0 ? long.Parse(bounds[0]) : file.Length - long.Parse(bounds[1]);
			if (bounds[0].Length > 0 && bounds[1].Length > 0)
			{
				end = Math.Min(end, long.Parse(bounds[1]));
			}
			response.StatusCode = 206;
			response.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + file.Length);
		}
		// sent at the server's rate (KB/s), as over a real line
		int length = (int)Math.Max(0, end - start + 1);
		response.ContentType = "application/octet-stream";
		response.ContentLength64 = length;
		for (int offset = 0; offset < length; offset += kChunk)
		{
			int chunk = Math.Min(kChunk, length - offset);
			if (m_rateKBps > 0)
			{
				Thread.Sleep(chunk * 1000 / (m_rateKBps * 1024));
			}
			response.OutputStream.Write(file, (int)start + offset, chunk);
		}
		response.Close();
	}

	private static void Send(HttpListenerResponse response, byte[] body, string contentType)
	{
		response.ContentType = contentType;
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
		response.Close();
	}
}
