using System;
using System.IO;
using Butcher.Game;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Level
{
	/// <summary>
	///   <para>Class that represents a user generated package for the game.</para>
	///   <para>Allows specifying sets of extra levels and more customization to levels.</para>
	/// </summary>
	[Serializable]
public class GamePackage : IGamePackage
{
/// <summary>
/// Level names are appended to this prefix. RunPackageScript also uses it to locate IronPython
/// scripts, so scripts live beside the levels.
/// </summary>
public const string levelPath = "Levels/";

private GamePackageCategory parentCategory;

private ScriptRunner scriptRunner;

private string packageName;

private string displayName;

/// <summary>
///   <para>Unique name for the package (package group)</para>
/// </summary>
public string Name => packageName;

/// <summary>
///   <para>Represents the displayed name</para>
/// </summary>
public override string ToString() => displayName;

/// <summary>
/// Id of the package
/// </summary>
public string Id => packageName;

/// <summary>
///   <para>Base Game package</para>
/// </summary>
public static readonly GamePackage baseGame = new GamePackage(null, string.Empty, "Base Package");

/// <summary>
/// subPath becomes both Name and Id. Categories pass the full "category/folder" name, and the base
/// game passes an empty string.
/// </summary>
internal GamePackage(GamePackageCategory parentCategory, string subPath, string displayName)
{
	this.parentCategory = parentCategory;
	packageName = subPath;
	scriptRunner = new ScriptRunner();
	this.displayName = displayName;
}

/// <summary>
///   <para>Gets the parent category</para>
/// </summary>
public GamePackageCategory Parent
{
	get
	{
		return parentCategory;
	}
	// The setter is internal so the base category can claim baseGame, whose parent starts as null.
	internal set
	{
		parentCategory = value;
	}
}

/// <summary>
///   <para>Gets a path for a file inside this package. The path is relative to the package's folder, e.g. "Levels/" points to the package's Levels subfolder.</para>
/// </summary>
/// <param name="path"></param>
public string GetPackagePath(string path) => Utils.GetAbsoluteGamePath(((this != baseGame) ? packageName : ".") + "/" + path);

/// <summary>
///   <para>Returns true if a level name exists</para>
/// </summary>
/// <param name="name">Level name, without extension.</param>
public bool LevelExists(string name) => File.Exists(GetLevelPath(name));

/// <summary>
///   <para>Returns path of a level</para>
/// </summary>
/// <param name="name">Level name, without extension</param>
public string GetLevelPath(string name) => GetPackagePath(GamePackage.levelPath + name + ".blv");

/// <summary>
///   <para>Executes a scripting function with the given name</para>
/// </summary>
/// <param name="name">Function name to execute</param>
/// <param name="parameters">Parameters to pass</param>
public void RunScript(string name, params object[] parameters)
{
	string path = string.Empty;
	// The base game keeps the empty path, so its DLL scripts resolve from the absolute root. Other
	// packages resolve from "Game/<packageName>".
	if (this != baseGame)
	{
		path = Path.Combine("Game", packageName);
	}

	RunPackageScript(scriptRunner, this, name, parameters, path);
}

/// <summary>
/// A compiled DLL script is tried first. Only if that returns false is an IronPython file at
/// Levels/&lt;name&gt; inside the package tried. A warning is logged only when both fail.
/// </summary>
internal static void RunPackageScript(ScriptRunner runner, IGamePackage package, string name, object[] parameters, string path)
{
	if (!runner.RunDLLScript(Utils.GetAbsolutePath(path), name, parameters))
	{
		string packagePath = package.GetPackagePath(levelPath + name);
		if (!runner.RunIronPython(packagePath, parameters))
		{
			Debug.LogWarning("Scripts for " + name + " not found (tried " + packagePath + ").");
		}
	}
}
}
}
