using System;
using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// Does what the Unity player and the game's scene would do: the project settings, the assets,
	/// the main scene, then frames while it reads typed commands from standard input; at the end
	/// the scripts hear that the application quits.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			MainScene.Load();
			new TypedCommands(Console.Out).Run(Console.In);
			EngineLoop.SendApplicationQuit();
		}
	}
}
