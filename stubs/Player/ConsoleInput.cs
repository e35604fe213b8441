// Stand-in for the Unity player's input: typed commands that reach the launcher's widgets through NGUI's own events.
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace LauncherHost
{
	public static class ConsoleInput
	{
		private const string kUsage = "commands: click <button> | set <input> <text> | tick <checkbox> on|off | choose <popup> <item> | quit";

		/// <summary>
		/// Reads commands on a background thread and runs each on the player thread; at the end of
		/// the input the launcher keeps running.
		/// </summary>
		public static void Start(LauncherScene scene, TextReader reader)
		{
			Thread thread = new Thread(() =>
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string command = line;
					Player.Post(() =>
					{
						string reply = Execute(scene, command);
						if (reply != null)
						{
							Console.WriteLine(reply);
						}
					});
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Runs one command; returns what to tell the user, or null when the command went through.
		/// </summary>
		public static string Execute(LauncherScene scene, string line)
		{
			string[] parts = line.Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				return null;
			}
			string verb = parts[0].ToLowerInvariant();
			if (verb == "quit" && parts.Length == 1)
			{
				Application.Quit();
				return null;
			}
			if (parts.Length < 2 || (verb != "click" && verb != "set" && verb != "tick" && verb != "choose"))
			{
				return kUsage;
			}

			GameObject go = scene.Find(parts[1]);
			UIWidget widget = go != null ? go.GetComponent<UIWidget>() : null;
			if (widget == null || !widget.isVisible)
			{
				return parts[1] + " is not on screen.";
			}
			string argument = parts.Length > 2 ? parts[2] : "";

			switch (verb)
			{
				case "click":
					if (go.GetComponent<UIButton>() == null)
					{
						return go.name + " is not a button.";
					}
					Click(go);
					return null;
				case "set":
					UIInput input = go.GetComponent<UIInput>();
					if (input == null)
					{
						return go.name + " is not an input.";
					}
					input.value = argument;
					return null;
				case "tick":
					UIToggle toggle = go.GetComponent<UIToggle>();
					if (toggle == null || (argument != "on" && argument != "off"))
					{
						return toggle == null ? go.name + " is not a checkbox." : kUsage;
					}
					bool on = argument == "on";
					if (toggle.value != on)
					{
						Click(go);
					}
					return toggle.value == on ? null : go.name + " did not change (disabled).";
				default:
					UIPopupList popup = go.GetComponent<UIPopupList>();
					if (popup == null)
					{
						return go.name + " is not a popup.";
					}
					string item = popup.items.Find(s => string.Equals(s, argument, StringComparison.OrdinalIgnoreCase));
					if (item == null)
					{
						return "No item \"" + argument + "\" in " + go.name + ": " + string.Join(" | ", popup.items.ToArray());
					}
					popup.value = item;
					return null;
			}
		}

		/// <summary>
		/// A mouse click as NGUI delivers it: press, release, click.
		/// </summary>
		private static void Click(GameObject go)
		{
			UICamera.Notify(go, "OnPress", true);
			UICamera.Notify(go, "OnPress", false);
			UICamera.Notify(go, "OnClick", null);
		}
	}
}
