/*
 * Attributes that mark fields and properties as spawner settings and attach metadata to them: a
 * default value, read-only status, former names, a converter method, a file drop-down and a custom
 * editor type. SpawnerCustomEditor is the base for those editors. Its SetData receives the stored
 * value, DrawEditor reports edits through a ref flag, and GetData returns the result.
 */
using System;
using UnityEngine;

namespace Butcher.Game.Level
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SpawnerAttribute : Attribute
	{
		public object defaultValue;
		/// <summary>
		/// Lets a default of null be told apart from having no default; the parameterless
		/// constructor leaves this false.
		/// </summary>
		public bool hasDefault;

		public SpawnerAttribute(){}
		
		public SpawnerAttribute(object defaultValue)
		{
			this.defaultValue = defaultValue;
			this.hasDefault = true;
		}
	}

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ReadOnlyAttribute : Attribute{}
	
	/// <summary>
	/// Multiple instances are allowed, so one member can list several former names, as
	/// AmbientSound.width does.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class SpawnerOldNameAttribute : Attribute
	{
		public string oldName;
		
		public SpawnerOldNameAttribute(string oldName)
		{
			this.oldName = oldName;
		}
	}
	
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SpawnerConverterAttribute : Attribute
	{
		public string converterFunction;
		public string newPropertyName;
		
		public SpawnerConverterAttribute(string converterFunction, string newPropertyName)
		{
			this.converterFunction = converterFunction;
			this.newPropertyName = newPropertyName;
		}
		
		public bool Convert(object obj, object value, out object value2)
		{
			// The method is looked up by name among public methods. It must take (value, out
			// result) and return bool, or the cast below throws.
			System.Reflection.MethodInfo converterFuncInfo = obj.GetType().GetMethod(this.converterFunction);
			
			if (converterFuncInfo == null)
			{
				throw new Exception("No converter found: " + this.converterFunction + " in type " + obj.GetType());
			}
			
			object[] parameters = new object[2] { value, null };
			
			bool result = (bool)converterFuncInfo.Invoke(obj, parameters);
			
			// Reflection writes the out argument back into the parameters array, so the converted
			// value is read from slot 1. AmbientSound.TypeToSoundFileName, for instance, turns
			// RAIN into "rain".
			value2 = (object)parameters[1];
			
			return result;
		}
	}
	
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SpawnerFileDropDownAttribute : Attribute
	{
		public string directory;
		public Type type;
		
		public SpawnerFileDropDownAttribute(string dir, Type type)
		{
			this.directory = dir;
			this.type = type;
		}
	}
	
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SpawnerCustomEditorAttribute : Attribute
	{
		public Type editor;
		
		public SpawnerCustomEditorAttribute(Type editor)
		{
			this.editor = editor;
		}
	}

	public abstract class SpawnerCustomEditor
	{
		public string propertyName;
		public Spawner spawner;
		public UnityShared.Common.ISettableMemberInfo property;
		
		public abstract void SetData(object data);
		public abstract void DrawEditor(ref Boolean changed);
		public abstract void DrawGizmos();
		public abstract object GetData();
	}
	
	public class SpawnerEditorInfo : MonoBehaviour
	{
		
	}
}
