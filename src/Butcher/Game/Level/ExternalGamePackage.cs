/*
 * Describes a level package stored in any folder given at construction, not under the game
 * directory. Level files resolve to Levels/<name>.blv inside that folder. Scripts are looked up
 * there through GamePackage.RunPackageScript, first as a compiled script and then as IronPython.
 */
using System.IO;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Level
{
	/// <summary>
	/// Represents a game package outside of the Game folder
	/// </summary>
public class ExternalGamePackage : IGamePackage
{
	private string name;
	private string externalPath;
	private string id;

	private ScriptRunner scriptRunner;

	public ExternalGamePackage(string name, string id, string externalPath)
	{
		this.id = id;
		this.name = name;
		this.externalPath = Utils.PathAddBackslash(externalPath);
		scriptRunner = new ScriptRunner();
	}

	public string Name => name;
	public string Id => id;

	/// <summary>
	/// LevelIO treats packages under this category as unencrypted when loading and saving.
	/// </summary>
	public GamePackageCategory Parent => GamePackageCategory.external;

	public string GetPackagePath(string path) => Path.Combine(externalPath, path);

	public string GetLevelPath(string name) => GetPackagePath(GamePackage.levelPath + name + ".blv");

	public bool LevelExists(string name) => File.Exists(GetLevelPath(name));

	public void RunScript(string name, params object[] parameters)
	{
		GamePackage.RunPackageScript(scriptRunner, this, name, parameters, externalPath);
	}
}
}
