/*
 * Keeps a static registry of package categories keyed by folder name, and for each category a map
 * from subfolder name to GamePackage. The four built-in categories are created by static
 * initializers. Their constructor scans the disk at once, so the categories dictionary must be
 * initialized before them. Full package names take the form category/package and are resolved
 * through FindPackageAndCategory, where the empty name means the base game. The base category
 * holds only the base package. The external category never scans, resolves no path and holds no
 * packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using IronPython.Runtime;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Level
{
	/// <summary>
	///   <para>Class that holds a list of GamePackages.</para>
	/// </summary>
	public class GamePackageCategory
	{
		/// <summary>
		/// When set, full names and paths come back empty and RefreshPackages returns without doing
		/// anything.
		/// </summary>
		private bool isExternal;

		private string displayedName = string.Empty;

		private string categoryName = string.Empty;

		/// <summary>
		/// Keyed by category name; Dictionary.Add throws on a repeated key, so each name can be
		/// registered only once.
		/// </summary>
		private static Dictionary<string, GamePackageCategory> categories = new Dictionary<string, GamePackageCategory>();

		///<summary>The category for the Base Game.</summary>
		public static readonly GamePackageCategory baseCategory = Add(string.Empty, "Base Game", false);

		///<summary>The category for the DLCs.</summary>
		public static readonly GamePackageCategory dlcs = Add("DLC", "DLC", false);

		///<summary>The category for User Content.</summary>
		public static readonly GamePackageCategory userContent = Add("UserContent", "User Content", false);

		///<summary>The category for External packages.</summary>
		public static readonly GamePackageCategory external = Add("external", "External", true);

		///<summary>Gets the displated (useful ) name for this category package</summary>
		public string DisplayedName => displayedName;

		/// <summary>
		/// Keys are package folder names, not full names; for non-base categories RefreshPackages
		/// swaps in a new dictionary.
		/// </summary>
		private Dictionary<string, GamePackage> packages = new Dictionary<string, GamePackage>();

		private GamePackageCategory(string categoryName, string displayedName, bool isExternal)
		{
			// The pattern allows only letters, digits, underscore and hyphen, and it also matches
			// the empty string used by the base category; a name such as "a/b" throws here.
			if (!ValidateName(categoryName))
			{
				throw new Exception("GamePackageCategory: invalid category name.");
			}

			this.categoryName = categoryName;
			this.displayedName = displayedName;
			this.isExternal = isExternal;
			// This runs during static initialization, so an exception from
			// Directory.GetDirectories surfaces as a TypeInitializationException for the class.
			RefreshPackages();
		}

		public override string ToString() => displayedName;

		private static bool ValidateName(string name) => Regex.IsMatch(name, "^[a-zA-Z0-9_-]*$");

		private static GamePackageCategory Add(string category, string displayedName, bool isExternal)
		{
			GamePackageCategory gamePackageCategory = new GamePackageCategory(category, displayedName, isExternal);
			categories.Add(category, gamePackageCategory);
			return gamePackageCategory;
		}

		/// <summary>
		///   <para>Returns the category for the given name.</para>
		/// </summary>
		public static GamePackageCategory FindCategory(string categoryName)
		{
			if (categories.TryGetValue(categoryName, out var value))
			{
				return value;
			}

			// Unknown names are logged and yield null rather than throwing.
			Debug.LogError("Game package category not found: " + categoryName);
			return null;
		}

		/// <summary>
		///   <para>Returns the package and category for the given full name, i.e. user/package.</para>
		/// </summary>
		public static void FindPackageAndCategory(string fullPackageName, out GamePackageCategory category, out GamePackage package)
		{
			if (fullPackageName.Length == 0)
			{
				package = GamePackage.baseGame;
				category = baseCategory;
				return;
			}

			// Example: "DLC/Pack1" splits into category "DLC" and package "Pack1". "Pack1" or
			// "a/b/c" do not give exactly two parts and fail. "/" gives two empty parts, which
			// find the base category and, through GetPackage, the base package.
			string[] array = fullPackageName.Split('/');
			if (array.Length != 2)
			{
				package = null;
				category = null;
				Debug.LogError("Package not found: " + fullPackageName);
				return;
			}

			string text = array[0];
			string packageName = array[1];
			// Both outs are reset to null below when either the category or the package is
			// missing, so checking package alone is enough for callers.
			if (categories.TryGetValue(text, out category))
			{
				package = category.GetPackage(packageName);
				if (package != null)
				{
					return;
				}
			}

			package = null;
			category = null;
			Debug.LogError("Package not found: " + fullPackageName);
		}

		/// <summary>
		///   <para>Returns the package for the given full name, i.e. user/package.</para>
		/// </summary>
		public static GamePackage FindPackage(string fullPackageName)
		{
			FindPackageAndCategory(fullPackageName, out var _, out var package);
			return package;
		}

		/// <summary>
		/// For a regular category this is the category folder itself: GetFullPackageName("") yields
		/// "DLC/" for the DLC category and "" for the base one.
		/// </summary>
		public string GetCategoryPath() => GetPackagePath(string.Empty);

		private string GetFullPackageName(string packageName)
		{
			if (isExternal)
			{
				return string.Empty;
			}

			if (this == baseCategory)
			{
				return packageName;
			}

			// Example: category "UserContent" with package "Map1" gives "UserContent/Map1", which
			// RefreshPackages also stores as the package's Name and Id.
			return categoryName + "/" + packageName;
		}

		//
		// Returns the absolute path to the package root.
		//
		private string GetPackagePath(string packageName)
		{
			if (isExternal)
			{
				return string.Empty;
			}

			// The full name is resolved against the game folder by Utils.GetAbsoluteGamePath.
			return Utils.GetAbsoluteGamePath(GetFullPackageName(packageName));
		}

		/// <summary>
		/// Only sees packages found by the last RefreshPackages call, looked up by folder name.
		/// </summary>
		public bool PackageExists(string packageName) => packages.ContainsKey(packageName);

		/// <summary>
		///   <para>Returns the package with the given name.</para>
		/// </summary>
		public GamePackage GetPackage(string packageName)
		{
			// The base category keeps the base package under the empty key, so an empty name here
			// returns it directly.
			if (categoryName.Length == 0 && packageName.Length == 0)
			{
				return GamePackage.baseGame;
			}

			if (packages.TryGetValue(packageName, out var value))
			{
				return value;
			}

			return null;
		}

		/// <summary>
		///   <para>Returns all available packages in this category.</para>
		/// </summary>
		public GamePackage[] GetPackages()
		{
			// Copies into a new array; the order follows the dictionary's enumeration.
			GamePackage[] array = new GamePackage[packages.Count];
			packages.Values.CopyTo(array, 0);
			return array;
		}

		public void RefreshPackages()
		{
			if (isExternal)
			{
				return;
			}

			// The base category never scans the disk; it registers the base package once and
			// points that package's Parent at itself.
			if (categoryName.Length == 0)
			{
				if (!packages.ContainsKey(GamePackage.baseGame.Name))
				{
					GamePackage.baseGame.Parent = this;
					packages.Add(GamePackage.baseGame.Name, GamePackage.baseGame);
				}
			} else
			{
				// The scan fills a fresh map and swaps it in at the end, so folders that vanished
				// drop out. Because packages is cleared first, every subfolder found gets a newly
				// built GamePackage.
				Dictionary<string, GamePackage> dictionary = new Dictionary<string, GamePackage>();
				packages.Clear();
				// Only direct subfolders of the category folder count as packages; plain files
				// there are ignored.
				string[] directories = Directory.GetDirectories(GetCategoryPath());
				Debug.Log($"Game package category: {categoryName}, packages found:");
				for (int i = 0; i < directories.Length; i++)
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(directories[i]);
					if (!packages.TryGetValue(directoryInfo.Name, out var value))
					{
						value = new GamePackage(this, GetFullPackageName(directoryInfo.Name), directoryInfo.Name);
					}

					Debug.Log(directoryInfo.Name);
					dictionary.Add(directoryInfo.Name, value);
				}

				packages = dictionary;
			}
		}
	}
}
