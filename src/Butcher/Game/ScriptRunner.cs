using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using UnityShared.IO;

namespace Butcher.Game {

	/// <summary>
	/// Runs level scripts, either from a compiled script assembly or from IronPython source files.
	/// </summary>
	public class ScriptRunner {

		private static ScriptEngine python = null;

		private Assembly scriptAssembly;
		private DateTime lastScriptWriteTime = DateTime.MinValue;

		public static string GetScriptName(string name) {
			return name + "_script";
		}

		/// Runs the static Run method of the named script from the script assembly.
		/// The assembly is reloaded when the file on disk is newer than the loaded one.
		public bool RunDLLScript(string scriptPath, string name, params object[] parameters) {
			// The unusual extension keeps Unity from importing the DLL as a plugin.
			string dllPath = Path.Combine(scriptPath, "Scripts.dll_hide_from_unity");
			if(!File.Exists(dllPath))
				return false;

			DateTime writeTime = File.GetLastWriteTime(dllPath);
			// Loading from bytes makes each newer file a separate assembly in the domain; earlier
			// ones are never unloaded.
			if(writeTime > lastScriptWriteTime)
				ReloadAssembly(dllPath, writeTime);

			// The type name gets a "_script" suffix, e.g. "gate1" looks for "gate1_script".
			Type scriptType = scriptAssembly.GetType(GetScriptName(name));
			if(scriptType == null) {
				Debug.LogWarning("Script not found: " + name);
				return false;
			}

			MethodInfo runMethod = scriptType.GetMethod("Run", BindingFlags.Static | BindingFlags.Public);
			if(runMethod == null) {
				Debug.LogWarning("Static method in " + name + " script not found: Run");
				return false;
			}

			// The parameters must match the Run signature, or Invoke throws.
			runMethod.Invoke(null, parameters);
			return true;
		}

		/// Executes the Python file of the level with the engine and game classes imported.
		public bool RunIronPython(string levelPath, params object[] parameters) {
			string fileName = levelPath + ".py";
			if(!File.Exists(fileName)) {
				Debug.LogWarning("File not found: " + fileName);
				return false;
			}

			// A single engine is shared by all runners, created on first use.
			if(python == null) {
				Dictionary<string, object> options = new Dictionary<string, object>();
				options.Add("debug", true);
				python = Python.CreateEngine(options);
				Debug.Log("Initialized IronPython, language version: " + python.LanguageVersion);
			}

			// Each run gets a fresh scope with every public Unity and game type imported, so
			// scripts share no variables.
			ScriptScope scope = python.CreateScope();
			Assembly unityAssembly = typeof(UnityEngine.Object).Assembly;
			Assembly gameAssembly = Assembly.GetExecutingAssembly();
			ImportClassesToPython(unityAssembly, python, scope);
			ImportClassesToPython(gameAssembly, python, scope);

			scope.SetVariable("args", parameters);
			python.ExecuteFile(fileName, scope);
			Debug.Log("Total assemblies loaded: " + AppDomain.CurrentDomain.GetAssemblies().Length);
			return true;
		}

		private void ReloadAssembly(string fileName, DateTime scriptWriteTime) {
			Assembly assembly = AppDomain.CurrentDomain.Load(ResourcesExt.LoadBin(fileName));
			Debug.Log("Loaded new assembly version: " + assembly);
			scriptAssembly = assembly;
			lastScriptWriteTime = scriptWriteTime;
			Debug.Log("Total assemblies loaded: " + AppDomain.CurrentDomain.GetAssemblies().Length);

			// AppDomain.Load throws instead of returning null, so this check is never reached;
			// lastScriptWriteTime is updated only after a load succeeds.
			if(scriptAssembly == null)
				throw new Exception("Script assembly can't be loaded.");
		}

		/// Makes every public non-generic type of the assembly available in the scope by its short name.
		private static void ImportClassesToPython(Assembly assembly, ScriptEngine engine, ScriptScope scope) {
			engine.Runtime.LoadAssembly(assembly);
			Type[] types = assembly.GetTypes();
			StringBuilder imports = new StringBuilder();
			foreach(Type type in types) {
				// Generic types are skipped; nested public types are excluded because IsPublic is
				// false for them.
				if(type.IsPublic && !type.IsGenericType) {
					if(type.Namespace != null)
						imports.AppendLine("import " + type.Namespace + "." + type.Name + " as " + type.Name);
					else
						imports.AppendLine("import " + type.Name);
				}
			}

			ScriptSource source = engine.CreateScriptSourceFromString(imports.ToString());
			source.Execute(scope);
		}
	}
}
