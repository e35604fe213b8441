// Stand-in for the MonoTorrent library: bytes per second over the last few seconds.
using System;
using System.Collections.Generic;

namespace MonoTorrent
{
	public class SpeedMeter
	{
		private static readonly TimeSpan kWindow = TimeSpan.FromSeconds(2);

		private readonly Queue<KeyValuePair<DateTime, int>> m_samples = new Queue<KeyValuePair<DateTime, int>>();
		private long m_windowBytes;

		public void Add(int bytes)
		{
			lock (m_samples)
			{
				m_samples.Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, bytes));
				m_windowBytes += bytes;
				Trim();
			}
		}

		public int BytesPerSecond
		{
			get
			{
				lock (m_samples)
				{
					Trim();
					return (int)(m_windowBytes / kWindow.TotalSeconds);
				}
			}
		}

		private void Trim()
		{
			DateTime oldest = DateTime.UtcNow - kWindow;
			while (m_samples.Count > 0 && m_samples.Peek().Key < oldest)
			{
				m_windowBytes -= m_samples.Dequeue().Value;
			}
		}
	}
}
