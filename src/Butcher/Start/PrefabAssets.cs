using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Butcher.Core;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Start
{
	/// <summary>
	/// The prefabs the level code spawns: one Spawn prefab for every placeable object under
	/// "Prefabs/Spawns/", the weapons under WeaponManager.prefabPath, and the pooled projectiles
	/// and debris under "Prefabs/Particles/" (PoolTypes lists them for the scene's ObjectPool).
	/// Each is built in code with the components, children and fields its classes look up, and
	/// blank art. A Spawn's guid is derived from its prefab name, so it is the same on every run.
	/// </summary>
	public static class PrefabAssets
	{
		public const string SpawnsPath = "Prefabs/Spawns/";
		public const string ParticlesPath = "Prefabs/Particles/";

		private static readonly List<ObjectPool.TypeCount> poolTypes = new List<ObjectPool.TypeCount>();
		private static readonly List<GameObject> prefabs = new List<GameObject>();

		/// <summary>
		/// The pooled prefabs with their counts, for the scene's ObjectPool "types" field.
		/// </summary>
		public static ObjectPool.TypeCount[] PoolTypes
		{
			get { return poolTypes.ToArray(); }
		}

		/// <summary>
		/// Registers the prefabs, unless they are registered already (a new run after
		/// EngineLoop.Reset registers them anew).
		/// </summary>
		public static void Register()
		{
			if (Resources.Load<Spawn>(SpawnsPath + "Player") != null)
			{
				return;
			}
			poolTypes.Clear();
			prefabs.Clear();
			PrefabsParticles.Register();
			PrefabsWeapons.Register();
			PrefabsActors.Register();
			PrefabsObjects.Register();
			foreach (GameObject prefab in prefabs)
			{
				foreach (MonoBehaviour behaviour in prefab.GetComponentsInChildren<MonoBehaviour>(true))
				{
					Serialized(behaviour);
				}
			}
		}

		/// <summary>
		/// What Unity's serializer leaves in a prefab's fields that the code left null: an empty
		/// string, an empty array or list, a new instance of a [Serializable] class.
		/// </summary>
		private static void Serialized(MonoBehaviour behaviour)
		{
			for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour) && type.Assembly == typeof(PrefabAssets).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsNotSerialized || field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.GetValue(behaviour) != null)
					{
						continue;
					}
					Type t = field.FieldType;
					if (t == typeof(string))
					{
						field.SetValue(behaviour, string.Empty);
					}
					else if (t.IsArray && t.GetArrayRank() == 1)
					{
						field.SetValue(behaviour, Array.CreateInstance(t.GetElementType(), 0));
					}
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					{
						field.SetValue(behaviour, Activator.CreateInstance(t));
					}
					else if (t.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(PrefabAssets).Assembly && t.GetConstructor(Type.EmptyTypes) != null)
					{
						field.SetValue(behaviour, Activator.CreateInstance(t));
					}
				}
			}
		}

		/// <summary>
		/// The stable guid of a spawn prefab: an MD5-based GUID of its name.
		/// </summary>
		public static string GuidFor(string name)
		{
			using (MD5 md5 = MD5.Create())
			{
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("Butcher.Start.Prefabs/" + name))).ToString();
			}
		}

		internal static GameObject NewPrefab(string path, string name)
		{
			GameObject go = new GameObject(name);
			Resources.RegisterStandIn(path + name, go);
			prefabs.Add(go);
			return go;
		}

		/// <summary>
		/// A prefab that only other prefabs reference (sound sets, spawn effects, HUDs).
		/// </summary>
		internal static GameObject Asset(string name)
		{
			GameObject go = new GameObject(name);
			go.MarkAsPrefabStandIn();
			prefabs.Add(go);
			return go;
		}

		internal static Spawn NewSpawn(string name, string category, bool defaultStatic)
		{
			GameObject go = NewPrefab(SpawnsPath, name);
			Spawn spawn = go.AddComponent<Spawn>();
			spawn.guid = GuidFor(name);
			spawn.spawnCategory = category;
			spawn.defaultStatic = defaultStatic;
			spawn.defaultSettings = new Spawn.DefaultSettings();
			return spawn;
		}

		internal static void Pool(GameObject prefab, int amount)
		{
			poolTypes.Add(new ObjectPool.TypeCount { obj = prefab, amount = amount });
		}

		internal static GameObject Child(GameObject parent, string name, Vector2 localPosition)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			child.transform.localPosition = localPosition;
			return child;
		}

		/// <summary>
		/// A blank sprite of w x h pixels (one unit a pixel) with the pivot at (px, py) of its size.
		/// </summary>
		internal static Sprite Blank(int w, int h, float px = 0.5f, float py = 0.5f)
		{
			return Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(px, py), 1f);
		}

		internal static Sprite[] Blanks(int count, int w, int h, float px = 0.5f, float py = 0.5f)
		{
			Sprite[] sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
			{
				sprites[i] = Blank(w, h, px, py);
			}
			return sprites;
		}

		internal static SpriteRenderer Art(GameObject go, int w, int h, float px = 0.5f, float py = 0.5f)
		{
			SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
			renderer.sprite = Blank(w, h, px, py);
			return renderer;
		}

		internal static BoxCollider Box(GameObject go, Vector2 size, Vector2 center, bool trigger)
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(size.x, size.y, 16f);
			box.center = center;
			box.isTrigger = trigger;
			return box;
		}

		internal static Rigidbody Body(GameObject go, bool kinematic)
		{
			Rigidbody body = go.GetComponent<Rigidbody>() ?? go.AddComponent<Rigidbody>();
			body.isKinematic = kinematic;
			body.useGravity = !kinematic;
			return body;
		}

		internal static int Layer(string name)
		{
			int layer = LayerMask.NameToLayer(name);
			if (layer < 0)
			{
				throw new InvalidOperationException("Layer " + name + " is not set; ProjectSettings.Apply must run first.");
			}
			return layer;
		}

		internal static LayerMask Mask(params string[] names)
		{
			return LayerMask.GetMask(names);
		}

		internal static FMODAudioSource Sound(GameObject parent, string name, string eventPath)
		{
			GameObject child = Child(parent, name, Vector2.zero);
			FMODAudioSource source = child.AddComponent<FMODAudioSource>();
			SceneFields.Set(source, "path", eventPath);
			return source;
		}

		/// <summary>
		/// A MultipleAudioClipSet prefab with one sound child per name.
		/// </summary>
		internal static MultipleAudioClipSet SoundSet(string name, string eventFolder, params string[] names)
		{
			GameObject go = Asset(name);
			foreach (string clip in names)
			{
				Sound(go, clip, eventFolder + clip.ToLowerInvariant());
			}
			return go.AddComponent<MultipleAudioClipSet>();
		}
	}
}
