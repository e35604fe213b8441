using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quavolia;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine stand-in's player loop as the launcher relies on it, and job B9 (TrackedCoroutine and
/// CooperativeThread). Every test starts from Player.Reset().
/// </summary>
[Collection("Player")]
public class EngineTests
{
	public static readonly List<string> Log = new List<string>();

	public class Recorder : MonoBehaviour
	{
		void Awake() { Log.Add("Awake"); }
		void OnEnable() { Log.Add("OnEnable"); }
		void Start() { Log.Add("Start"); }
		void Update() { Log.Add("Update"); }
		void OnDisable() { Log.Add("OnDisable"); }
		void OnDestroy() { Log.Add("OnDestroy"); }
		void Tick() { Log.Add("Tick"); }
		void OnApplicationQuit()
		{
			Log.Add("OnApplicationQuit");
			if (Log.FindAll(e => e == "OnApplicationQuit").Count == 1)
			{
				Application.CancelQuit();
			}
		}
	}

	public class RoutineStart : MonoBehaviour
	{
		IEnumerator Start()
		{
			Log.Add("Start begins");
			yield return null;
			Log.Add("Start resumes frame " + Time.frameCount);
		}
	}

	public class Preset : ScriptableObject
	{
		public int m_size = 12;
	}

	private static List<string> Without(params string[] noise)
	{
		return Log.FindAll(e => Array.IndexOf(noise, e.Split(' ')[0]) < 0);
	}

	public EngineTests()
	{
		Player.Reset();
		Log.Clear();
	}

	[Fact]
	public void PlayerLoopCallsMessagesInOrder()
	{
		GameObject gameObject = new GameObject("Recorder");
		Recorder recorder = gameObject.AddComponent<Recorder>();
		gameObject.AddComponent<RoutineStart>();
		Assert.Equal(new[] { "Awake", "OnEnable" }, Log);
		Player.RunFrame();
		Player.RunFrame();
		Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Start begins", "Update", "Update", "Start resumes frame 2" }, Log);

		// An inactive object wakes when it becomes active; deactivation disables.
		Log.Clear();
		GameObject parent = new GameObject("Parent");
		parent.SetActive(false);
		GameObject child = new GameObject("Child");
		child.transform.SetParent(parent.transform);
		child.AddComponent<Recorder>();
		Assert.Empty(Log);
		parent.SetActive(true);
		parent.SetActive(false);
		Assert.Equal(new[] { "Awake", "OnEnable", "OnDisable" }, Log);

		// Destroy takes effect at the end of the frame; the destroyed object then equals null.
		Log.Clear();
		UnityEngine.Object.Destroy(gameObject);
		Assert.True(recorder != null);
		Player.RunFrame();
		Assert.Equal(new[] { "Update", "OnDisable", "OnDestroy" }, Log);
		Assert.True(recorder == null);
		Assert.False(recorder);
	}

	[Fact]
	public void CoroutinesWaitForNestedRoutinesSecondsAndCoroutines()
	{
		Recorder owner = new GameObject("Owner").AddComponent<Recorder>();
		owner.InvokeRepeating("Tick", 0f, 0.05f);
		Coroutine inner = owner.StartCoroutine(Steps("inner", 3));
		owner.StartCoroutine(Outer(owner, inner));
		Assert.True(Player.RunUntil(() => Log.Contains("outer done"), 5));
		Assert.Equal(new[] { "inner 3", "nested 5", "waited", "end of frame", "outer done" }, Without("Awake", "OnEnable", "Start", "Update", "Tick", "unused"));
		Assert.True(Log.FindAll(e => e == "Tick").Count >= 4);
		owner.CancelInvoke();
		int ticks = Log.FindAll(e => e == "Tick").Count;
		Player.RunUntil(() => false, 0.15);
		Assert.Equal(ticks, Log.FindAll(e => e == "Tick").Count);
	}

	private static IEnumerator Steps(string name, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return i == 0 ? (object)null : (i == 1 ? (object)0 : string.Empty);
		}
		Log.Add(name + " " + Time.frameCount);
	}

	private static IEnumerator Outer(MonoBehaviour owner, Coroutine inner)
	{
		yield return inner;
		yield return Steps("nested", 2);
		float started = Time.time;
		yield return new WaitForSeconds(0.2f);
		Log.Add(Time.time - started >= 0.19f ? "waited" : "too early");
		yield return new WaitForEndOfFrame();
		Log.Add("end of frame");
		yield return owner.StartCoroutine(Steps("unused", 0));
		Log.Add("outer done");
	}

	[Fact]
	public void QuitCallsOnApplicationQuitAndCanBeCancelled()
	{
		new GameObject("Recorder").AddComponent<Recorder>();
		Player.Post(Application.Quit);
		Player.RunFrame();
		Assert.False(Player.HasQuit);
		Player.Post(Application.Quit);
		Assert.True(Player.RunUntil(() => Player.HasQuit, 5));
		Assert.Equal(2, Log.FindAll(e => e == "OnApplicationQuit").Count);
		Assert.Equal("OnDestroy", Log[Log.Count - 1]);
	}

	[Fact]
	public void WwwGetsAndPostsOverHttpAndReportsHttpErrors()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		Thread serving = new Thread(() =>
		{
			while (server.IsListening)
			{
				HttpListenerContext context;
				try { context = server.GetContext(); } catch (Exception) { return; }
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				bool busy = context.Request.Url.AbsolutePath == "/busy";
				context.Response.StatusCode = busy ? 503 : 200;
				byte[] answer = Encoding.UTF8.GetBytes(busy ? "maintenance" : "|" + context.Request.HttpMethod + "|" + body);
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		});
		serving.IsBackground = true;
		serving.Start();
		try
		{
			WWWForm form = new WWWForm();
			form.AddField("clientsversion", "1 2");
			form.AddField("buildTarget", "Linux");
			WWW post = new WWW("http://127.0.0.1:" + port + "/version", form);
			WWW get = new WWW("http://127.0.0.1:" + port + "/file");
			WWW busy = new WWW("http://127.0.0.1:" + port + "/busy");
			Recorder owner = new GameObject("Owner").AddComponent<Recorder>();
			owner.StartCoroutine(WaitFor(post));
			Assert.True(Player.RunUntil(() => Log.Contains("done"), 10));
			Assert.True(Player.RunUntil(() => get.isDone && busy.isDone, 10));

			Assert.Null(post.error);
			Assert.Equal("|POST|clientsversion=1%202&buildTarget=Linux", post.text);
			Assert.Contains("200", post.responseHeaders["STATUS"]);
			Assert.Equal("|GET|", Encoding.UTF8.GetString(get.bytes));
			Assert.Equal(1f, get.progress);
			Assert.Equal("503 Service Unavailable", busy.error);
			Assert.Contains("503", busy.responseHeaders["STATUS"]);
			Assert.Equal("maintenance", busy.text);
		}
		finally
		{
			server.Stop();
		}
	}

	private static IEnumerator WaitFor(WWW www)
	{
		yield return www;
		Log.Add(www.isDone ? "done" : "not done");
	}

	[Fact]
	public void ResourcesLoadReadsTheDataFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "enginetests-" + Guid.NewGuid().ToString("N"));
		string resources = Path.Combine(folder, "Game_Data", "Resources");
		Directory.CreateDirectory(Path.Combine(resources, "Localization", "de"));
		File.WriteAllText(Path.Combine(resources, "Localization", "de", "Scripts.xml"), "<Document/>");
		File.WriteAllText(Path.Combine(resources, "Notes.txt"), "hello");
		File.WriteAllText(Path.Combine(resources, "Preset.asset"), "%YAML 1.1");
		File.WriteAllBytes(Path.Combine(resources, "Background.png"), new byte[] { 137, 80 });
		string oldPath = Player.ExecutablePath;
		Player.ExecutablePath = Path.Combine(folder, "Game.exe");
		try
		{
			Assert.Equal(folder.Replace('\\', '/') + "/Game_Data", Application.dataPath);
			Assert.Equal("hello", Resources.Load<TextAsset>("Notes").text);
			Assert.Equal("<Document/>", Resources.Load<TextAsset>("Localization/de/Scripts.xml").text);
			Assert.Equal(12, Resources.Load<Preset>("Preset").m_size);
			Assert.Same(Resources.Load<Preset>("Preset"), Resources.Load<Preset>("Preset"));
			Assert.NotNull(Resources.Load<Texture>("Background"));
			Assert.Null(Resources.Load<TextAsset>("Missing"));
			Assert.Null(Resources.Load<Preset>("Localization/de/Other"));
		}
		finally
		{
			Player.ExecutablePath = oldPath;
			Directory.Delete(folder, true);
		}
	}

	private class Tracked : ExecutionFrame
	{
		public bool Terminate;

		public override bool ShouldTerminate() { return Terminate; }
		public override void OnComplete() { Log.Add("complete"); }
		public override void OnDestroy() { Log.Add("destroyed"); }
		public override bool OnEvent(CooperativeThread.EventType Kind, object Context) { Log.Add(Kind.ToString()); return true; }
	}

	[Fact]
	public void TrackedCoroutineRunsChildFramesAndStops()
	{
		Recorder owner = new GameObject("Owner").AddComponent<Recorder>();
		TrackedCoroutine tracked = new TrackedCoroutine(owner);
		tracked.Start(Routine("a"));
		Assert.True(tracked.IsRunning);
		Assert.Throws<InvalidOperationException>(() => tracked.Start(Routine("b")));
		Assert.True(Player.RunUntil(() => !tracked.IsRunning, 5));
		Assert.Equal(new[] { "a begins", "a child", "a ends" }, Log.FindAll(e => e.StartsWith("a ")));

		tracked.Start(Routine("c"));
		tracked.Stop();
		Player.RunUntil(() => false, 0.1);
		Assert.False(tracked.IsRunning);
		Assert.DoesNotContain("c child", Log);

		// A bare thread: a finished child frame is reported to its parent; termination destroys the frame.
		Log.Clear();
		CooperativeThread thread = new CooperativeThread(owner);
		Tracked frame = new Tracked();
		thread.SetStartingFrame(frame.Start(Routine("d")));
		Assert.Same(thread, frame.Thread);
		Player.RunUntil(() => Log.Contains("ChildComplete"), 5);
		frame.Terminate = true;
		Assert.True(Player.RunUntil(() => thread.TopFrame == null, 5));
		Assert.Equal(new[] { "d begins", "d child", "ChildComplete", "destroyed" }, Without("Update"));
	}

	private static IEnumerator Routine(string name)
	{
		Log.Add(name + " begins");
		yield return Child(name);
		yield return new WaitForSeconds(0.1f);
		Log.Add(name + " ends");
	}

	private static IEnumerator Child(string name)
	{
		yield return null;
		Log.Add(name + " child");
	}
}
