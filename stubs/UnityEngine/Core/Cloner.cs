// Stand-in for Unity's Instantiate copy (Unity is not available here): copies a hierarchy with the fields Unity serializes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const int MaxDepth = 10;
		private static readonly Assembly standInAssembly = typeof(Object).Assembly;
		private static readonly string[] engineDataClasses = { "GUIStyle", "GUIStyleState", "GUIContent", "RectOffset", "AnimationCurve", "Gradient" };
		private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		public static Object Clone(Object original, Transform parent, bool worldPositionStays, bool place, Vector3 position, Quaternion rotation)
		{
			if (ReferenceEquals(original, null) || original.isDestroyed)
			{
				throw new ArgumentException("Instantiate: original is null.");
			}
			GameObject srcRoot = original as GameObject;
			Component srcComponent = original as Component;
			if (srcComponent != null)
			{
				srcRoot = srcComponent.gameObject;
			}
			if (srcRoot == null)
			{
				return CloneAsset(original);
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject dstRoot = CloneTree(srcRoot, map, pairs);
			dstRoot.SetActiveSelfSilently(false);
			dstRoot.name = srcRoot.name + "(Clone)";
			for (int i = 0; i < pairs.Count; i++)
			{
				CopyComponent(pairs[i].Key, pairs[i].Value, map);
			}

			Transform t = dstRoot.transform;
			if (srcRoot.transform.parent != null && parent == null)
			{
				t.position = srcRoot.transform.position;
				t.rotation = srcRoot.transform.rotation;
			}
			if (parent != null)
			{
				t.SetParent(parent, place || worldPositionStays);
			}
			if (place)
			{
				t.rotation = rotation;
				t.position = position;
			}
			dstRoot.SetActiveSelfSilently(srcRoot.activeSelf);
			if (dstRoot.activeInHierarchy)
			{
				Lifecycle.ActivateTree(dstRoot);
			}
			return srcComponent != null ? map[srcComponent] : dstRoot;
		}

		private static Object CloneAsset(Object original)
		{
			// No constructor runs on this copy, so fields that are not copied keep zero or null
			// instead of their initializers. Unity runs the default constructor of a
			// script-defined asset type such as a ScriptableObject when it makes the copy.
			Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			copy.InitIdentity();
			CopyFields(original, copy, null, 0);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name);
			dst.isPrefabAsset = false;
			dst.SetActiveSelfSilently(src.activeSelf);
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.isStatic = src.isStatic;
			map[src] = dst;
			for (int i = 0; i < src.components.Count; i++)
			{
				Component sc = src.components[i];
				if (sc.isDestroyed)
				{
					continue;
				}
				Component dc;
				if (sc is Transform)
				{
					if (sc is RectTransform)
					{
						dst.AddComponent(sc.GetType());
					}
					dc = dst.transform;
				}
				else
				{
					dc = (Component)Activator.CreateInstance(sc.GetType(), true);
					dst.AttachComponent(dc);
				}
				map[sc] = dc;
				pairs.Add(new KeyValuePair<Component, Component>(sc, dc));
			}
			Transform[] kids = src.transform.children.ToArray();
			for (int i = 0; i < kids.Length; i++)
			{
				GameObject child = CloneTree(kids[i].gameObject, map, pairs);
				child.transform.parentRef = dst.transform;
				dst.transform.children.Add(child.transform);
			}
			return dst;
		}

		private static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
		{
			Transform st = src as Transform;
			if (st != null)
			{
				Transform dt = (Transform)dst;
				RectTransform srt = st as RectTransform;
				if (srt != null)
				{
					((RectTransform)dt).CopyRectFrom(srt);
				}
				else
				{
					dt.localPosition = st.localPosition;
				}
				dt.localRotation = st.localRotation;
				dt.localScale = st.localScale;
				return;
			}
			Behaviour sb = src as Behaviour;
			if (sb != null)
			{
				((Behaviour)dst).SetEnabledSilently(sb.enabled);
			}
			ISerializationCallbackReceiver receiver = src as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnBeforeSerialize();
			}
			CopyFields(src, dst, map, 0);
			receiver = dst as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnAfterDeserialize();
			}
		}

		/// <summary>
		/// The fields copied for a type: for the game's types those Unity serializes (public or [SerializeField],
		/// not static, readonly, const or [NonSerialized]); for the stand-ins' own types every instance field of
		/// state (IsStandInState) not marked [NonSerialized], as Unity copies all of a built-in component. Core bookkeeping
		/// (declared on Object, Component, Behaviour, MonoBehaviour, Transform) is handled separately.
		/// </summary>
		private static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] result;
			if (fieldCache.TryGetValue(type, out result))
			{
				return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject))
				{
					continue;
				}
				bool standIn = t.Assembly == standInAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized)
					{
						continue;
					}
					if (standIn)
					{
						if (!IsStandInState(f.FieldType))
						{
							continue;
						}
					}
					else if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(f.FieldType, 0))
					{
						continue;
					}
					list.Add(f);
				}
			}
			result = list.ToArray();
			fieldCache[type] = result;
			return result;
		}

		/// <summary>
		/// State of a stand-in's own type that a copy takes: values, strings, Object references, arrays, Lists and
		/// Dictionaries of those, [Serializable] classes. Not delegates, coroutines or other runtime objects.
		/// </summary>
		private static bool IsStandInState(Type t)
		{
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(t))
			{
				return false;
			}
			if (t.IsArray)
			{
				return IsStandInState(t.GetElementType());
			}
			if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				foreach (Type a in t.GetGenericArguments())
				{
					if (!IsStandInState(a))
					{
						return false;
					}
				}
				return true;
			}
			return IsSerializableClass(t);
		}

		/// <summary>[Serializable] classes of the game, and the engine's own data classes (GUIStyle and the like), which Unity serializes.</summary>
		private static bool IsSerializableClass(Type t)
		{
			if (t.Assembly == standInAssembly && t.Namespace == "UnityEngine")
			{
				return Array.IndexOf(engineDataClasses, t.Name) >= 0;
			}
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		private static bool IsSerializable(Type t, int nesting)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
			{
				return true;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return nesting == 0 && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), 1);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return nesting == 0 && IsSerializable(t.GetGenericArguments()[0], 1);
			}
			if (t.IsAbstract || t.IsInterface || t.IsGenericType || t.IsPointer)
			{
				return false;
			}
			if (t.Assembly == standInAssembly && t.IsValueType)
			{
				return true;
			}
			return IsSerializableClass(t);
		}

		private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			FieldInfo[] fields = FieldsOf(src.GetType());
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo f = fields[i];
				f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			Object o = value as Object;
			if (o != null)
			{
				Object mapped;
				if (map != null && map.TryGetValue(o, out mapped))
				{
					return mapped;
				}
				return o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || t.IsPointer)
			{
				return value;
			}
			if (depth >= MaxDepth)
			{
				return null;
			}
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
				{
					return array.Clone();
				}
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				if (t.GetGenericTypeDefinition() == typeof(List<>))
				{
					IList list = (IList)Activator.CreateInstance(t);
					foreach (object item in (IList)value)
					{
						list.Add(CopyValue(item, map, depth + 1));
					}
					return list;
				}
				IDictionary dict = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					dict[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
				}
				return dict;
			}
			if (t.Assembly == typeof(object).Assembly || (t.Assembly == standInAssembly && t.IsValueType))
			{
				return value;
			}
			if (!t.IsValueType && !IsSerializableClass(t))
			{
				return value;
			}
			ISerializationCallbackReceiver receiver = value as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnBeforeSerialize();
			}
			object result = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : CreatePlain(t);
			CopyFields(value, result, map, depth + 1);
			receiver = result as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnAfterDeserialize();
			}
			return result;
		}

		private static object CreatePlain(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
