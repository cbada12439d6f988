using System;
using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
	/// <summary>
	/// Starts the game as the README's start command does, in its own process (the game keeps
	/// static state, as a Unity player does), with the test's folders, and feeds it typed commands.
	/// </summary>
	public static class GameProcess
	{
		public static string Run(TestFolders folders, params string[] commands)
		{
			string gameDll = Path.Combine(AppContext.BaseDirectory, "Game.dll");
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + gameDll + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				WorkingDirectory = folders.Root,
			};
			start.Environment["GAME_STREAMING_ASSETS"] = folders.StreamingAssets;
			start.Environment["GAME_PERSISTENT_DATA"] = folders.PersistentData;
			using (Process game = Process.Start(start))
			{
				var error = game.StandardError.ReadToEndAsync();
				var output = game.StandardOutput.ReadToEndAsync();
				game.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
				game.StandardInput.Close();
				if (!game.WaitForExit(300000))
				{
					game.Kill();
					throw new TimeoutException("the game did not end");
				}
				return output.Result + error.Result;
			}
		}
	}
}
