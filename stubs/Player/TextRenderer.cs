// Stand-in for the Unity player's renderer: prints the visible panels and their visible widgets as text whenever the screen changes.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LauncherHost
{
	public class TextRenderer
	{
		private static readonly TimeSpan kSettleTime = TimeSpan.FromMilliseconds(400);
		private static readonly TimeSpan kMaxPrintDelay = TimeSpan.FromSeconds(1);

		private readonly GameObject m_root;
		private string m_lastPrinted;
		private DateTime m_unprintedSince;
		private string m_lastSeen;
		private DateTime m_lastChangeTime = DateTime.MinValue;

		public TextRenderer(GameObject root)
		{
			m_root = root;
		}

		/// <summary>
		/// Hooked to Player.FrameEnded: prints the screen when it differs from the last print, once it
		/// has settled (so a fade between panels prints its end, not each step) or at least once a
		/// second while it keeps changing.
		/// </summary>
		public void OnFrameEnded()
		{
			if (Player.HasQuit)
			{
				return;
			}
			DateTime now = DateTime.UtcNow;
			string screen = Render(m_root);
			if (screen == m_lastPrinted)
			{
				m_lastSeen = screen;
				return;
			}
			if (m_lastSeen == m_lastPrinted)
			{
				m_unprintedSince = now;
			}
			if (screen != m_lastSeen)
			{
				m_lastSeen = screen;
				m_lastChangeTime = now;
			}
			if (now - m_lastChangeTime < kSettleTime && now - m_unprintedSince < kMaxPrintDelay)
			{
				return;
			}
			m_lastPrinted = screen;
			Console.WriteLine("---- screen ----");
			Console.Write(screen);
			Console.WriteLine("----------------");
		}

		/// <summary>
		/// One "[Panel]" line per visible panel, followed by one indented line per visible widget.
		/// </summary>
		public static string Render(GameObject root)
		{
			List<KeyValuePair<string, List<string>>> panels = new List<KeyValuePair<string, List<string>>>();
			Walk(root.transform, null, panels);
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, List<string>> panel in panels)
			{
				if (panel.Value.Count == 0)
				{
					continue;
				}
				sb.Append('[').Append(panel.Key).Append("]\n");
				foreach (string line in panel.Value)
				{
					sb.Append("  ").Append(line.Replace("\n", "\n    ")).Append('\n');
				}
			}
			return sb.ToString();
		}

		private static void Walk(Transform t, List<string> lines, List<KeyValuePair<string, List<string>>> panels)
		{
			GameObject go = t.gameObject;
			if (!go.activeInHierarchy)
			{
				return;
			}

			UIPanel panel = go.GetComponent<UIPanel>();
			if (panel != null)
			{
				if (!panel.isVisible)
				{
					return;
				}
				lines = new List<string>();
				panels.Add(new KeyValuePair<string, List<string>>(go.name, lines));
			}

			UIWidget widget = go.GetComponent<UIWidget>();
			bool visible = lines != null && widget != null && widget.isVisible;
			string control = DescribeControl(go);
			if (control != null)
			{
				// A control is drawn as one line, its caption included.
				if (visible)
				{
					lines.Add(control);
				}
				return;
			}
			if (visible)
			{
				string line = DescribeWidget(widget);
				if (line != null)
				{
					lines.Add(line);
				}
			}

			for (int i = 0; i < t.childCount; ++i)
			{
				Walk(t.GetChild(i), lines, panels);
			}
		}

		private static string DescribeControl(GameObject go)
		{
			UIButton button = go.GetComponent<UIButton>();
			if (button != null)
			{
				UILabel caption = go.GetComponentInChildren<UILabel>();
				string text = caption != null && caption.isVisible && !string.IsNullOrEmpty(caption.text) ? ": " + caption.text : "";
				return "[" + go.name + text + "]" + (button.isEnabled ? "" : " (disabled)");
			}
			UIToggle toggle = go.GetComponent<UIToggle>();
			if (toggle != null)
			{
				return go.name + ": " + (toggle.value ? "[x]" : "[ ]") + (toggle.enabled ? "" : " (disabled)");
			}
			UIInput input = go.GetComponent<UIInput>();
			if (input != null)
			{
				return go.name + ": " + (input.value.Length == 0 && !string.IsNullOrEmpty(input.defaultText) ? "(" + input.defaultText + ")" : "\"" + input.value + "\"");
			}
			UIPopupList popup = go.GetComponent<UIPopupList>();
			if (popup != null)
			{
				return go.name + ": " + popup.value + "  {" + string.Join(" | ", popup.items.ToArray()) + "}";
			}
			return null;
		}

		private static string DescribeWidget(UIWidget widget)
		{
			UILabel label = widget as UILabel;
			if (label != null)
			{
				return string.IsNullOrEmpty(label.text) ? null : widget.name + ": " + label.text;
			}
			UITexture texture = widget as UITexture;
			if (texture != null)
			{
				return widget.name + ": " + (texture.mainTexture != null ? texture.mainTexture.name : "(none)");
			}
			return widget.name;
		}
	}
}
