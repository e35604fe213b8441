using System;
using System.Collections;
using System.Collections.Generic;
using Quavolia;
using UnityEngine;
using Xunit;

/// <summary>
/// Job B9: TrackedCoroutine and CooperativeThread run on the engine's coroutines. Every test starts
/// from Player.Reset().
/// </summary>
[Collection("Player")]
public class CoroutineTests
{
	public static readonly List<string> Log = new List<string>();

	public class Owner : MonoBehaviour
	{
		void Update() { Log.Add("Update"); }
	}

	private static List<string> Without(params string[] noise)
	{
		return Log.FindAll(e => Array.IndexOf(noise, e.Split(' ')[0]) < 0);
	}

	public CoroutineTests()
	{
		Player.Reset();
		Log.Clear();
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
		Owner owner = new GameObject("Owner").AddComponent<Owner>();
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
