// Stand-in for Unity's engine API: what a coroutine may yield (WaitForSeconds, WaitForEndOfFrame, Coroutine, custom ones).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>A running coroutine; yielding it waits until it has finished.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
		internal bool m_done;
		internal bool m_running;
		internal Player.WaitKind m_wait;
		internal int m_yieldFrame;
		internal float m_resumeTime;
		internal Coroutine m_waitingFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}
	}

	/// <summary>Waits while keepWaiting is true; checked once a frame.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}
}
