// Stand-in for the Unity player's host side: the player loop (messages, coroutines, Invoke, Quit) on one thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Runs the scene as the Unity player does. Everything happens on the thread that calls RunFrame, Run or
	/// RunUntil (the player thread); only Post and Debug may be called from other threads. A frame: posted
	/// actions, Start (before a component's first Update), Update, Invoke timers, coroutines waiting a frame
	/// or for seconds, coroutines waiting for the end of the frame, a requested Quit,
	/// then FrameEnded. Awake and OnEnable run when a component is added to an active object or its object
	/// becomes active; OnDisable when it is disabled or deactivated.
	/// </summary>
	public static class Player
	{
		internal enum WaitKind
		{
			None,
			NextFrame,
			Seconds,
			EndOfFrame,
			Coroutine
		}

		private class InvokeTimer
		{
			public MonoBehaviour Owner;
			public string MethodName;
			public float NextTime;
			public float RepeatRate;
			public bool Cancelled;
		}

		private class PendingLog
		{
			public string Condition;
			public string StackTrace;
			public LogType Type;
		}

		private const BindingFlags kMessageFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<InvokeTimer> s_invokes = new List<InvokeTimer>();
		private static readonly Queue<Action> s_posted = new Queue<Action>();
		private static readonly Queue<PendingLog> s_pendingLogs = new Queue<PendingLog>();
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		private static readonly AutoResetEvent s_wake = new AutoResetEvent(false);
		private static readonly Stopwatch s_clock = Stopwatch.StartNew();
		private static Thread s_playerThread;
		private static bool s_inFrame;
		private static bool s_looping;
		private static bool s_quitRequested;
		private static string s_executablePath;

		/// <summary>Raised after each frame, on the player thread.</summary>
		public static event Action FrameEnded;

		/// <summary>The player executable; Application.dataPath is derived from it. Default: the entry assembly.</summary>
		public static string ExecutablePath
		{
			get
			{
				if (s_executablePath == null)
				{
					Assembly entry = Assembly.GetEntryAssembly();
					s_executablePath = entry != null ? entry.Location : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
				}
				return s_executablePath;
			}
			set { s_executablePath = value; }
		}

		/// <summary>True once Application.Quit went through (no OnApplicationQuit cancelled it).</summary>
		public static bool HasQuit { get; private set; }

		internal static float Elapsed
		{
			get { return (float)s_clock.Elapsed.TotalSeconds; }
		}

		/// <summary>Runs action at the start of the next frame on the player thread. Thread-safe.</summary>
		public static void Post(Action action)
		{
			lock (s_posted)
			{
				s_posted.Enqueue(action);
			}
			s_wake.Set();
		}

		/// <summary>Runs frames at Application.targetFrameRate (60 when unset) until the application has quit.</summary>
		public static void Run()
		{
			s_looping = true;
			try
			{
				while (!HasQuit)
				{
					double frameStart = s_clock.Elapsed.TotalSeconds;
					RunFrame();
					int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
					double wait = 1.0 / rate - (s_clock.Elapsed.TotalSeconds - frameStart);
					if (wait > 0 && !HasQuit)
					{
						s_wake.WaitOne(TimeSpan.FromSeconds(wait));
					}
				}
			}
			finally
			{
				s_looping = false;
			}
		}

		/// <summary>Runs frames (about 1 ms apart) until done() is true (true), or the timeout passes or the application quits (false).</summary>
		public static bool RunUntil(Func<bool> done, double timeoutSeconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			s_looping = true;
			try
			{
				while (!done())
				{
					if (HasQuit || watch.Elapsed.TotalSeconds >= timeoutSeconds)
					{
						return false;
					}
					RunFrame();
					s_wake.WaitOne(1);
				}
				return true;
			}
			finally
			{
				s_looping = false;
			}
		}

		/// <summary>Runs one frame on the calling thread, which becomes the player thread.</summary>
		public static void RunFrame()
		{
			if (s_inFrame)
			{
				throw new InvalidOperationException("A frame is already running.");
			}
			s_inFrame = true;
			s_playerThread = Thread.CurrentThread;
			try
			{
				// Time.time is read from the stopwatch each frame, so it is unscaled real time
				// since startup or the last Reset. In Unity, Time.time follows Time.timeScale.
				Time.time = Elapsed;
				Time.frameCount++;

				DeliverPendingLogs();
				RunPosted();
				RunStarts();
				// Only Update is sent in this loop; FixedUpdate and LateUpdate never run in this
				// stub. Unity calls FixedUpdate on its physics steps and LateUpdate after every
				// Update pass.
				foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
				{
					if (behaviour.m_started && behaviour.isActiveAndEnabled)
					{
						SendMessageTo(behaviour, "Update");
					}
				}
				RunInvokes();
				ResumeCoroutines(false);
				ResumeCoroutines(true);
				if (s_quitRequested)
				{
					DoQuit();
				}
				Action frameEnded = FrameEnded;
				if (frameEnded != null)
				{
					try
					{
						frameEnded();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			finally
			{
				s_inFrame = false;
			}
		}

		/// <summary>Destroys every GameObject (with OnDisable/OnDestroy), drops coroutines, timers, posted actions and the quit state, and restarts Time.</summary>
		public static void Reset()
		{
			if (s_inFrame)
			{
				throw new InvalidOperationException("Reset can't run inside a frame.");
			}
			s_playerThread = Thread.CurrentThread;
			foreach (GameObject gameObject in s_gameObjects.ToArray())
			{
				if (!gameObject.m_destroyed && (object)gameObject.transform.parent == null)
				{
					DestroyNow(gameObject);
				}
			}
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				Stop(coroutine);
			}
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			lock (s_posted)
			{
				s_posted.Clear();
			}
			lock (s_pendingLogs)
			{
				s_pendingLogs.Clear();
			}
			HasQuit = false;
			s_quitRequested = false;
			Application.s_quitCancelled = false;
			Application.targetFrameRate = -1;
			Resources.Clear();
			s_clock.Reset();
			s_clock.Start();
			Time.time = 0f;
			Time.frameCount = 0;
		}

		#region Scene

		internal static void RegisterGameObject(GameObject gameObject)
		{
			s_gameObjects.Add(gameObject);
		}

		internal static void OnComponentAdded(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null)
			{
				return;
			}
			s_behaviours.Add(behaviour);
			if (component.gameObject.activeInHierarchy)
			{
				Activate(behaviour);
			}
		}

		internal static void OnHierarchyActiveChanged(GameObject gameObject, bool wasActive)
		{
			bool isActive = gameObject.activeInHierarchy;
			if (isActive == wasActive)
			{
				return;
			}
			if (isActive)
			{
				ActivateTree(gameObject);
			}
			else
			{
				DeactivateTree(gameObject);
			}
		}

		internal static void OnBehaviourEnabledChanged(Behaviour behaviour, bool enabled)
		{
			MonoBehaviour script = behaviour as MonoBehaviour;
			if (script == null || !script.m_awoken || script.m_destroyed || !script.gameObject.activeInHierarchy)
			{
				return;
			}
			if (enabled)
			{
				Activate(script);
			}
			else
			{
				Deactivate(script);
			}
		}

		private static void Activate(MonoBehaviour behaviour)
		{
			if (!behaviour.m_awoken)
			{
				behaviour.m_awoken = true;
				SendMessageTo(behaviour, "Awake");
			}
			if (behaviour.enabled && !behaviour.m_enabledCalled && !behaviour.m_destroyed && behaviour.gameObject.activeInHierarchy)
			{
				behaviour.m_enabledCalled = true;
				SendMessageTo(behaviour, "OnEnable");
			}
		}

		private static void Deactivate(MonoBehaviour behaviour)
		{
			if (behaviour.m_enabledCalled)
			{
				behaviour.m_enabledCalled = false;
				SendMessageTo(behaviour, "OnDisable");
			}
		}

		private static void ActivateTree(GameObject gameObject)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in gameObject.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && !behaviour.m_destroyed)
				{
					Activate(behaviour);
				}
			}
			foreach (Transform child in gameObject.transform.m_children.ToArray())
			{
				ActivateTree(child.gameObject);
			}
		}

		// Everything under gameObject that was active in the hierarchy gets OnDisable, and its coroutines stop.
		private static void DeactivateTree(GameObject gameObject)
		{
			foreach (Component component in gameObject.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && !behaviour.m_destroyed)
				{
					Deactivate(behaviour);
					StopCoroutines(behaviour, null);
				}
			}
			foreach (Transform child in gameObject.transform.m_children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					DeactivateTree(child.gameObject);
				}
			}
		}

		private static void RunStarts()
		{
			bool started = true;
			for (int pass = 0; started && pass < 100; pass++)
			{
				started = false;
				foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
				{
					if (!behaviour.m_started && behaviour.m_awoken && behaviour.isActiveAndEnabled)
					{
						behaviour.m_started = true;
						started = true;
						IEnumerator routine = SendMessageTo(behaviour, "Start") as IEnumerator;
						if (routine != null && behaviour.isActiveAndEnabled)
						{
							behaviour.StartCoroutine(routine);
						}
					}
				}
			}
		}

		#endregion

		#region Messages

		/// <summary>Calls target's parameterless method of that name (any visibility, also inherited); exceptions are logged.</summary>
		internal static object SendMessageTo(object target, string methodName)
		{
			MethodInfo method = FindMessage(target.GetType(), methodName);
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		private static MethodInfo FindMessage(Type type, string methodName)
		{
			Dictionary<string, MethodInfo> methods;
			MethodInfo method;
			lock (s_messages)
			{
				if (!s_messages.TryGetValue(type, out methods))
				{
					methods = new Dictionary<string, MethodInfo>();
					s_messages[type] = methods;
				}
				if (methods.TryGetValue(methodName, out method))
				{
					return method;
				}
			}
			for (Type current = type; current != null && current.Assembly != typeof(Player).Assembly; current = current.BaseType)
			{
				method = current.GetMethod(methodName, kMessageFlags, null, Type.EmptyTypes, null);
				if (method != null)
				{
					break;
				}
			}
			lock (s_messages)
			{
				methods[methodName] = method;
			}
			return method;
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(owner, routine);
			s_coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		/// <summary>Stops owner's coroutines: the one given, or all when it is null.</summary>
		internal static void StopCoroutines(MonoBehaviour owner, Coroutine only)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_owner != owner || coroutine.m_done)
				{
					continue;
				}
				if (only == null || coroutine == only)
				{
					Stop(coroutine);
				}
			}
		}

		// Resumes the coroutine until it yields something to wait for, or ends. A yielded IEnumerator runs
		// nested (the outer one continues when it ends); a yielded Coroutine is waited for.
		private static void Step(Coroutine coroutine)
		{
			if (coroutine.m_done || coroutine.m_running)
			{
				return;
			}
			coroutine.m_running = true;
			coroutine.m_wait = WaitKind.None;
			coroutine.m_waitingFor = null;
			try
			{
				while (!coroutine.m_done)
				{
					IEnumerator top = coroutine.m_stack.Peek();
					bool moved;
					try
					{
						moved = top.MoveNext();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						Finish(coroutine);
						break;
					}
					if (coroutine.m_done)
					{
						break;
					}
					if (!moved)
					{
						coroutine.m_stack.Pop();
						if (coroutine.m_stack.Count == 0)
						{
							Finish(coroutine);
							break;
						}
						continue;
					}
					object current = top.Current;
					if (current is IEnumerator)
					{
						coroutine.m_stack.Push((IEnumerator)current);
						continue;
					}
					Coroutine other = current as Coroutine;
					if (other != null)
					{
						if (other.m_done)
						{
							continue;
						}
						coroutine.m_wait = WaitKind.Coroutine;
						coroutine.m_waitingFor = other;
						other.m_waiters.Add(coroutine);
						break;
					}
					coroutine.m_yieldFrame = Time.frameCount;
					WaitForSeconds seconds = current as WaitForSeconds;
					if (seconds != null)
					{
						coroutine.m_wait = WaitKind.Seconds;
						coroutine.m_resumeTime = Time.time + seconds.m_Seconds;
					}
					else
					{
						coroutine.m_wait = current is WaitForEndOfFrame ? WaitKind.EndOfFrame : WaitKind.NextFrame;
					}
					break;
				}
			}
			finally
			{
				coroutine.m_running = false;
			}
			if (coroutine.m_done)
			{
				DisposeStack(coroutine);
			}
		}

		private static void Finish(Coroutine coroutine)
		{
			coroutine.m_done = true;
			foreach (Coroutine waiter in coroutine.m_waiters.ToArray())
			{
				if (waiter.m_waitingFor == coroutine)
				{
					Step(waiter);
				}
			}
			coroutine.m_waiters.Clear();
		}

		private static void Stop(Coroutine coroutine)
		{
			if (coroutine.m_done)
			{
				return;
			}
			Finish(coroutine);
			if (!coroutine.m_running)
			{
				DisposeStack(coroutine);
			}
		}

		// Disposing the unfinished iterators runs their finally blocks.
		private static void DisposeStack(Coroutine coroutine)
		{
			while (coroutine.m_stack.Count > 0)
			{
				IDisposable disposable = coroutine.m_stack.Pop() as IDisposable;
				if (disposable != null)
				{
					try
					{
						disposable.Dispose();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		private static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_done || coroutine.m_running)
				{
					continue;
				}
				if (!coroutine.m_owner)
				{
					Stop(coroutine);
					continue;
				}
				bool resume;
				if (endOfFrame)
				{
					resume = coroutine.m_wait == WaitKind.EndOfFrame;
				}
				else if (coroutine.m_wait == WaitKind.NextFrame)
				{
					resume = coroutine.m_yieldFrame < Time.frameCount;
				}
				else
				{
					resume = coroutine.m_wait == WaitKind.Seconds && coroutine.m_yieldFrame < Time.frameCount && Time.time >= coroutine.m_resumeTime;
				}
				if (resume)
				{
					Step(coroutine);
				}
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		#endregion

		#region Invoke

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			InvokeTimer timer = new InvokeTimer();
			timer.Owner = owner;
			timer.MethodName = methodName;
			timer.NextTime = Time.time + time;
			timer.RepeatRate = repeatRate;
			s_invokes.Add(timer);
		}

		internal static void CancelInvoke(MonoBehaviour owner)
		{
			foreach (InvokeTimer timer in s_invokes)
			{
				if (timer.Owner == owner)
				{
					timer.Cancelled = true;
				}
			}
		}

		// Due timers call their method once per frame at most; repeating ones move on by their rate.
		private static void RunInvokes()
		{
			foreach (InvokeTimer timer in s_invokes.ToArray())
			{
				if (timer.Cancelled || timer.NextTime > Time.time)
				{
					continue;
				}
				if (!timer.Owner)
				{
					timer.Cancelled = true;
					continue;
				}
				if (!timer.Owner.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (timer.RepeatRate > 0f)
				{
					timer.NextTime += timer.RepeatRate;
				}
				else
				{
					timer.Cancelled = true;
				}
				if (FindMessage(timer.Owner.GetType(), timer.MethodName) == null)
				{
					Debug.LogError("Trying to Invoke method: " + timer.Owner.GetType().Name + "." + timer.MethodName + " couldn't be called.");
					continue;
				}
				SendMessageTo(timer.Owner, timer.MethodName);
			}
			s_invokes.RemoveAll(t => t.Cancelled);
		}

		#endregion

		#region Destroy

		internal static void DestroyNow(Object target)
		{
			if (target.m_destroyed)
			{
				return;
			}
			GameObject gameObject = target as GameObject;
			if (gameObject != null)
			{
				if (gameObject.activeInHierarchy)
				{
					DeactivateTree(gameObject);
				}
				DestroyTree(gameObject);
				Transform parent = gameObject.transform.parent;
				if ((object)parent != null)
				{
					parent.m_children.Remove(gameObject.transform);
				}
				return;
			}
			if (target is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + target.name + "'. Destroy the GameObject instead.");
				return;
			}
			Component component = target as Component;
			if (component != null)
			{
				DestroyComponent(component);
				component.gameObject.m_components.Remove(component);
				return;
			}
			if (target is ScriptableObject)
			{
				SendMessageTo(target, "OnDisable");
				SendMessageTo(target, "OnDestroy");
			}
			target.m_destroyed = true;
		}

		private static void DestroyTree(GameObject gameObject)
		{
			foreach (Transform child in gameObject.transform.m_children.ToArray())
			{
				DestroyTree(child.gameObject);
			}
			foreach (Component component in gameObject.m_components.ToArray())
			{
				DestroyComponent(component);
			}
			gameObject.m_destroyed = true;
			s_gameObjects.Remove(gameObject);
		}

		private static void DestroyComponent(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				Deactivate(behaviour);
				if (behaviour.m_awoken)
				{
					SendMessageTo(behaviour, "OnDestroy");
				}
				StopCoroutines(behaviour, null);
				CancelInvoke(behaviour);
				s_behaviours.Remove(behaviour);
			}
			component.m_destroyed = true;
		}

		#endregion

		#region Quit and logs

		internal static void RequestQuit()
		{
			if (s_inFrame)
			{
				s_quitRequested = true;
			}
			else
			{
				DoQuit();
			}
		}

		// Every live MonoBehaviour gets OnApplicationQuit; unless one called Application.CancelQuit, the
		// player has quit and the scene is unloaded (OnDisable, OnDestroy).
		private static void DoQuit()
		{
			s_quitRequested = false;
			Application.s_quitCancelled = false;
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (!behaviour.m_destroyed)
				{
					SendMessageTo(behaviour, "OnApplicationQuit");
				}
			}
			if (Application.s_quitCancelled)
			{
				Application.s_quitCancelled = false;
				return;
			}
			// Quitting here only sets HasQuit and unloads the scene, and the process keeps
			// running. The Unity player exits once Application.Quit goes through.
			HasQuit = true;
			foreach (GameObject gameObject in s_gameObjects.ToArray())
			{
				if (!gameObject.m_destroyed && (object)gameObject.transform.parent == null)
				{
					DestroyNow(gameObject);
				}
			}
			s_wake.Set();
		}

		// logMessageReceived is raised on the player thread: a message from another thread while the loop
		// runs waits for the next frame; outside the loop it is raised at once.
		internal static void RaiseLogOnPlayerThread(string condition, string stackTrace, LogType type)
		{
			Thread player = s_playerThread;
			if (s_looping && player != null && player != Thread.CurrentThread)
			{
				PendingLog pending = new PendingLog();
				pending.Condition = condition;
				pending.StackTrace = stackTrace;
				pending.Type = type;
				lock (s_pendingLogs)
				{
					s_pendingLogs.Enqueue(pending);
				}
				return;
			}
			Application.RaiseLog(condition, stackTrace, type);
		}

		private static void DeliverPendingLogs()
		{
			while (true)
			{
				PendingLog pending;
				lock (s_pendingLogs)
				{
					if (s_pendingLogs.Count == 0)
					{
						return;
					}
					pending = s_pendingLogs.Dequeue();
				}
				Application.RaiseLog(pending.Condition, pending.StackTrace, pending.Type);
			}
		}

		private static void RunPosted()
		{
			Action[] actions;
			lock (s_posted)
			{
				actions = s_posted.ToArray();
				s_posted.Clear();
			}
			foreach (Action action in actions)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		#endregion
	}
}
