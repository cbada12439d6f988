// Stand-in for UnityEngine's script attributes and ISerializationCallbackReceiver (Unity is not available here).
using System;

namespace UnityEngine
{
	/// <summary>Marks a non-public field that Unity serializes (Instantiate copies it).</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public sealed class HideInInspector : Attribute
	{
	}

	/// <summary>AddComponent adds these component types first when the object lacks them.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type requiredType;

		public RequireComponent(Type requiredComponent)
		{
			requiredType = requiredComponent;
		}
	}

	/// <summary>Editor-only in Unity; the player ignores it.</summary>
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	/// <summary>Editor-only in Unity; the player ignores it.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;

		public ContextMenu(string itemName)
		{
			menuItem = itemName;
		}
	}

	/// <summary>Editor-only in Unity; the player ignores it.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class ContextMenuItemAttribute : Attribute
	{
		public readonly string name;
		public readonly string function;

		public ContextMenuItemAttribute(string name, string function)
		{
			this.name = name;
			this.function = function;
		}
	}

	/// <summary>Instantiate calls OnBeforeSerialize on the original and OnAfterDeserialize on the copy.</summary>
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
