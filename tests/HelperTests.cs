using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Logging;
using Quavolia;
using Quavolia.Common;
using UnityEngine;
using Xunit;

/// <summary>
/// TrackedCoroutine and CooperativeThread on the engine's coroutines, ObjCache,
/// DiacriticStringComparer, PortDebug and UnityLogger. Every test starts from Player.Reset().
/// </summary>
[Collection("Player")]
public class HelperTests
{
	/// <summary>
	/// Written by Owner.Update, Routine, Child and Tracked. It is cleared in the constructor, so it
	/// holds only the current test's entries.
	/// </summary>
	public static readonly List<string> Log = new List<string>();

	public class Owner : MonoBehaviour
	{
		/// <summary>
		/// Logs once per engine frame while the owner exists. Where only coroutine order matters,
		/// Without("Update") filters these entries out.
		/// </summary>
		void Update() { Log.Add("Update"); }
	}

	/// <summary>
	/// Keeps the entries whose first space-separated word is not in noise. For example, "d begins"
	/// has first word "d", so Without("Update") keeps it and drops only the bare "Update" entries.
	/// </summary>
	private static List<string> Without(params string[] noise)
	{
		return Log.FindAll(e => Array.IndexOf(noise, e.Split(' ')[0]) < 0);
	}

	/// <summary>
	/// xUnit creates a new instance for each test, so this reset runs before every test.
	/// </summary>
	public HelperTests()
	{
		Player.Reset();
		Log.Clear();
	}

	/// <summary>
	/// A frame whose termination the test switches on through Terminate. Each callback writes its
	/// name to Log, so the expected list shows which callbacks ran and in what order. OnEvent
	/// returns true for every kind.
	/// </summary>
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
		Owner owner = new GameObject("Owner").AddComponent<Owner>();
		TrackedCoroutine tracked = new TrackedCoroutine(owner);
		tracked.Start(Routine("a"));
		Assert.True(tracked.IsRunning);
		// A second Start while the first routine is still running throws rather than replacing it.
		Assert.Throws<InvalidOperationException>(() => tracked.Start(Routine("b")));
		Assert.True(Player.RunUntil(() => !tracked.IsRunning, 5));
		// Only entries starting with "a " are checked, so Update entries and later parts of the
		// test don't matter. The child's line falls between begins and ends because Routine waits
		// for Child before its 0.1 s wait.
		Assert.Equal(new[] { "a begins", "a child", "a ends" }, Log.FindAll(e => e.StartsWith("a ")));

		tracked.Start(Routine("c"));
		// Stop comes right after Start, so 0.1 s of frames afterwards must not reach the child's
		// line, which needs at least one frame to pass.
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
		// Waits only until the child has finished, which leaves the parent frame inside its 0.1 s
		// wait.
		Player.RunUntil(() => Log.Contains("ChildComplete"), 5);
		// Once Terminate is set, ShouldTerminate reports true. The expected log has "destroyed"
		// but neither "d ends" nor "complete", so termination calls OnDestroy rather than
		// OnComplete and ends the routine early.
		frame.Terminate = true;
		Assert.True(Player.RunUntil(() => thread.TopFrame == null, 5));
		Assert.Equal(new[] { "d begins", "d child", "ChildComplete", "destroyed" }, Without("Update"));
	}

	[Fact]
	public void ObjCacheHandsBackPooledObjectsUpToItsSize()
	{
		// With size 1, the second AddObject finds the pool full and that object is never handed
		// back. After first is returned the pool is empty, so the next GetObject gives null.
		ObjCache<object> cache = new ObjCache<object>(1);
		Assert.Null(cache.GetObject());
		object first = new object();
		cache.AddObject(first);
		cache.AddObject(new object());
		Assert.Same(first, cache.GetObject());
		Assert.Null(cache.GetObject());
	}

	[Fact]
	public void DiacriticComparerMatchesAccentedAndCasedText()
	{
		// The default comparer ignores accents but not case; passing true also ignores case, as
		// the asserts below show.
		DiacriticStringComparer exact = new DiacriticStringComparer();
		DiacriticStringComparer anyCase = new DiacriticStringComparer(true);
		Assert.True(exact.Equals("Crème", "Creme"));
		Assert.False(exact.Equals("Crème", "creme"));
		Assert.True(anyCase.Equals("Crème", "CREME"));
		Assert.Equal(exact.GetHashCode("Crème"), exact.GetHashCode("Creme"));
		Assert.True(anyCase.Compare("abc", "Abd") < 0);
		// A prefix sorts before the longer text.
		Assert.True(exact.Compare("ab", "abc") < 0);
		Assert.Equal("Creme brulee", DiacriticStringComparer.RemoveDiacritics("Crème brûlée"));
		Assert.True(DiacriticStringComparer.ContainsIgnoringDiacriticsAndCase("Crème Brûlée", "BRULEE"));
		// The needle is longer than the text, so it cannot be found.
		Assert.False(DiacriticStringComparer.ContainsIgnoringDiacriticsAndCase("Brûl", "brulee"));
		// The last argument limits the compare to the first 4 characters. "Crèm" against "CREM"
		// gives 0, while "Cre" has only 3 characters and sorts first.
		Assert.Equal(0, DiacriticStringComparer.CompareIgnoringDiacriticsAndCaseSubset("Crèmes", "CREMA", 4));
		Assert.True(DiacriticStringComparer.CompareIgnoringDiacriticsAndCaseSubset("Cre", "CREMA", 4) < 0);
	}

	[Fact]
	public void PortDebugWritesThroughItsLoggerByLevel()
	{
		List<string> seen = new List<string>();
		// Records each engine log message as "type message"; for example, LogWarningFormat("{0}
		// left", 3) arrives as "Warning 3 left".
		Application.LogCallback hook = (condition, stackTrace, type) => seen.Add(type + " " + condition);
		Application.logMessageReceived += hook;
		try
		{
			PortDebug.LogWarningFormat("{0} left", 3);
			PortDebug.LogError("stop");
			UnityLogger logger = (UnityLogger)LogManager.GetCurrentClassLogger();
			// With warnings turned off, the logger drops Warn but still passes Error, so "hidden"
			// never reaches the hook.
			logger.IsWarnEnabled = false;
			logger.Warn("hidden");
			logger.Error("shown");
		}
		finally
		{
			// logMessageReceived is a static event, so a hook left attached would keep recording
			// messages from later tests.
			Application.logMessageReceived -= hook;
		}
		Assert.Equal(new[] { "Warning 3 left", "Error stop", "Error shown" }, seen);
	}

	/// <summary>
	/// Logs begins, waits for Child to finish, then waits 0.1 s before logging ends. The nested
	/// enumerator is what gives the CooperativeThread part its child frame.
	/// </summary>
	private static IEnumerator Routine(string name)
	{
		Log.Add(name + " begins");
		yield return Child(name);
		yield return new WaitForSeconds(0.1f);
		Log.Add(name + " ends");
	}

	private static IEnumerator Child(string name)
	{
		// One frame passes before the child logs, so a stop issued in the same frame as Start
		// prevents this line.
		yield return null;
		Log.Add(name + " child");
	}
}
