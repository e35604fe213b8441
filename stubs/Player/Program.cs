// Stand-in for the Unity player executable of the launcher: builds the scene, shows it as text and takes typed commands until the application quits.
using System;
using UnityEngine;

namespace LauncherHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			LauncherScene scene = LauncherScene.Build();
			TextRenderer renderer = new TextRenderer(scene.Root);
			Player.FrameEnded += renderer.OnFrameEnded;
			ConsoleInput.Start(scene, Console.In);
			Player.Run();
			// The player process ends with the application, whatever threads are left.
			Environment.Exit(0);
			return 0;
		}
	}
}
