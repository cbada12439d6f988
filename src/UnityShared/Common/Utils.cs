/*
 * Static helpers shared across the game: array growth, packing pixel coordinates into colors,
 * software sprite rasterization through a pixel callback, physics proximity and line-of-sight
 * tests, spark and gore effects, time formatting, a threshold binary search, dictionary conversion
 * for serialization, StreamingAssets path building, reflection lookups, message fan-out,
 * shuffling, and a cache of resource names. The methods are independent of each other; only
 * GetAssetsInDirectory keeps state across calls, in assetDirectoryCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Input;


namespace UnityShared.Common
{
	public class Utils
	{
		private static string gameDirectory = "Game";
		private static string musicDirectory = "Music";

		/// <summary>
		/// Returns how many elements were already present, so the caller fills only the new tail: a
		/// null array is allocated and gives 0, and a length-3 array resized to 5 gives 3.
		/// Shrinking drops trailing elements and still returns the old length.
		/// </summary>
		public static int InitializeAutoResize<T>(ref T[] array, int expectedSize)
		{
			if (array == null) {
				array = new T[expectedSize];
				return 0;
			}
			int oldSize = array.Length;
			Array.Resize(ref array, expectedSize);

			return oldSize;
		}

		/// <summary>
		/// Packs a pixel coordinate into a color: r and g hold the low 8 bits of x and y, and b
		/// holds bits 8–11 of x in its low nibble and y &gt;&gt; 8 in its high nibble. Example:
		/// (300, 20) gives r 44, g 20, b 1. Coordinates from 0 to 4095 round-trip through
		/// DecodePosition.
		/// </summary>
		public static Color32 EncodePosition(int x, int y)
		{
			int screenSectorX = x >> 8;
			int screenSectorY = y >> 8;

			return new Color32((byte) (x & 0xff), (byte) (y & 0xff),
			                   (byte) ((screenSectorX & 15) + (screenSectorY << 4)), 255);
		}

		/// <summary>
		/// Inverse of EncodePosition: (44, 20, 1) gives x = 44 + 1·256 = 300 and y = 20.
		/// </summary>
		public static void DecodePosition(Color32 col, out int x, out int y)
		{
			x = col.r;
			y = col.g;
			byte b = col.b;

			x += ((b & 15) << 8);
			y += ((b >> 4) << 8);
		}

		/// <summary>
		/// Loads only while the reference is null, so callers can call this on every use without
		/// reloading.
		/// </summary>
		public static void LoadLevelTextures(ref Texture mainTex)
		{
			if (mainTex == null) {
				mainTex = Resources.Load<Texture>("Textures/LevelTextures");
			}
		}

		private static int ObjectComparison(Component a, Component b)
		{
			return a.name.CompareTo(b.name);
		}

		/// <summary>
		/// Sorts the given array in place, using culture-sensitive string comparison, and returns
		/// that same array.
		/// </summary>
		public static Component[] SortByName(Component[] arr)
		{
			Array.Sort(arr, ObjectComparison);
			return arr;
		}

		/// <summary>
		/// Rasterizes a sprite one pixel at a time through putPixel(targetX, targetY, atlasX,
		/// atlasY), skipping pixels with zero alpha. colors must hold the sprite's pixels row by
		/// row, indexed x + y * spriteWidth, and totalTargetHeight is added to every target y.
		/// </summary>
		public static void DrawSpriteAlgorithm(
			int totalTargetHeight,
			Sprite sprite,
			Color32[] colors,
			Vector2 position,
			float rotation,
			Action<int, int, int, int> putPixel)
		{
			// original sprite size
			int spriteWidth = (int) sprite.textureRect.width;
			int spriteHeight = (int) sprite.textureRect.height;

			// where is the sprite positioned inside sprite atlas
			int spriteLocalX = (int) sprite.textureRect.x;
			int spriteLocalY = (int) sprite.textureRect.y;

			float convertedRotation = rotation;

			// Integer division: a width of 5 gives a center offset of 2.
			Vector2 correction = new Vector2(spriteWidth / 2, spriteHeight / 2);

			// A nonzero rotation, in radians, turns each pixel center about the sprite center
			// before the result is offset by position.
			if (convertedRotation != 0) {
				float s = Mathf.Sin(convertedRotation);
				float c = Mathf.Cos(convertedRotation);

				Vector2 currPixel = Vector2.zero;
				Vector2 localPixel = Vector2.zero;

				for (int x = 0; x < spriteWidth; x++) {
					for (int y = 0; y < spriteHeight; y++) {
						localPixel.x = x - correction.x + 0.5f;
						localPixel.y = y - correction.y + 0.5f;

						if (colors[x + y * spriteWidth].a <= 0) {
							continue;
						}

						currPixel.x = position.x + (localPixel.x * c - localPixel.y * s);
						currPixel.y = position.y + (localPixel.y * c + localPixel.x * s);

						float astalavistaBaby = currPixel.y + totalTargetHeight;
						int roundX = Mathf.RoundToInt(currPixel.x);
						int floorY = (int) astalavistaBaby;
						int roundY = Mathf.RoundToInt(astalavistaBaby);

						// When the rotated y lies between two rows, the pixel is written to both
						// so rotation leaves no gaps, with the nearer row put last: y = 10.7 puts
						// row 10, then row 11.
						if (floorY != roundY) {
							float distFloorY = Mathf.Abs(roundY - astalavistaBaby);
							float distRoundY = Mathf.Abs(floorY - astalavistaBaby);

							if (distFloorY < distRoundY) {
								putPixel(roundX, floorY, spriteLocalX + x, spriteLocalY + y);
								putPixel(roundX, roundY, spriteLocalX + x, spriteLocalY + y);
							}
							else {
								putPixel(roundX, roundY, spriteLocalX + x, spriteLocalY + y);
								putPixel(roundX, floorY, spriteLocalX + x, spriteLocalY + y);
							}
						}
						else {
							putPixel(roundX, floorY, spriteLocalX + x, spriteLocalY + y);
						}
					}
				}
			}
			else {
				// Unrotated sprites map each pixel by whole-pixel offsets from position minus the
				// center offset, truncating the result.
				Vector2 pixelInWorld = position - correction;

				for (int x = 0; x < spriteWidth; x++) {
					for (int y = 0; y < spriteHeight; y++) {
						if (colors[x + y * spriteWidth].a <= 0) {
							continue;
						}

						putPixel((int) (x + pixelInWorld.x), (int) (y + pixelInWorld.y + totalTargetHeight), spriteLocalX + x,
						         spriteLocalY + y);
					}
				}
			}
		}


		/// <summary>
		/// Gathers 3D colliders within radius on hostileLayer, skips any that a non-null sieveTest
		/// rejects, and stops at the first one for which onCollision returns true; onCollision
		/// receives Vector2.zero as its first argument.
		/// </summary>
		public static void TestProximity(Vector2 position, float radius, LayerMask hostileLayer, Func<Collider, bool> sieveTest, Func<Vector2, Vector2, Collider, bool> onCollision)
		{
			Collider[] hostileAreas = Physics.OverlapSphere(position, radius, hostileLayer);

			foreach (Collider collider in hostileAreas) {
				if (sieveTest != null && !sieveTest(collider)) {
					continue;
				}

				if (onCollision(Vector2.zero, position, collider)) {
					return;
				}
			}
		}

		public static string FormatSecrets(int secrets, int max)
		{
			return secrets + "/" + max;
		}

		/// <summary>
		/// Draws a box of the given world size centered on position with immediate-mode GUI, so it
		/// belongs in OnGUI; culled boxes are skipped, and GUI.color is restored afterwards.
		/// </summary>
		public static void DrawAreaGizmo(Vector2 position, Vector2 size, Color color)
		{
			if (Pixelation.Instance.IsBoxCulled(position, size)) {
				return;
			}

			float scale = Pixelation.Instance.Scale;

			Vector2 positionScreenSpace = Pixelation.Instance.GameWorldToScreen(position);

			size *= scale;

			Color crg = GUI.color;

			GUI.color = color;

			GUI.Box(
			        new Rect(-size.x / 2f + positionScreenSpace.x, -size.y / 2f + positionScreenSpace.y, size.x, size.y),
			        string.Empty);

			GUI.color = crg;
		}


		/// <summary>
		/// Emits 16 sparks in random unit directions; dividing by deltaTime makes each spark cover
		/// 0.1 to 3 units in one frame at the current frame time.
		/// </summary>
		public static void SparksExplosion(Vector2 position)
		{
			ParticleSystemData particleSys = SharedParticleSystem.GetParticleSystem("ExplosionSpark");
			for (int i = 0; i < 16; i++) {
				Vector2 velocity = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
				
				SharedParticleSystem.Emit(particleSys, 1, position, (velocity * UnityEngine.Random.Range(0.1f, 3)) / UnityEngine.Time.deltaTime, 5.0f, UnityEngine.Random.Range(5f, 10f));
			}
		}


		/// <summary>
		/// Sprays blood paint drops and, when gibParticle is non-null, gibs taken from the object
		/// pool, each with a random direction plus the given velocity; blood and gibs set the
		/// counts and may be 0.
		/// </summary>
		public static void GoreExplosion(Vector2 position, Vector2 velocity, PersistentShit gibParticle, int blood = 70, int gibs = 10)
		{
			for (int i = 0; i < blood; i++) {
				float a = UnityEngine.Random.Range(0, 360);

				PaintSystem.Current.Spawn(
					position,
					new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(1.5f, 4) + velocity,
					UnityEngine.Random.Range(50, 70),
					true,
					ConstSettingsManager.GetBloodColor(),
					0,
					UnityEngine.Random.value > 0.7f
					);
			}

			if (gibParticle != null) {
				for (int i = 0; i < gibs; i++) {
					float a = UnityEngine.Random.Range(0, 360);

					PersistentShit par = ObjectPool.Next(gibParticle);

					par.unityPhysical.RealPosition = position;
					par.unityPhysical.Velocity = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(1.5f, 2.3f) + velocity;
					par.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));

					ObjectPool.Done(par);
				}
			}
		}

		/// <summary>
		/// Waits up to sec seconds and ends early on a submit press. If submit is already held at
		/// the start, it must be seen released first, so a press carried over from the previous
		/// screen cannot skip this wait.
		/// </summary>
		public static IEnumerator WaitForSecondsOrKey(float sec)
		{
			float start = UnityEngine.Time.time;
			bool canInterrupt = !UnityShared.Input.GameInput.IsGroupPressed(GameInput.menuSubmit, 0.2f);

			while (UnityEngine.Time.time - start < sec) {
				bool interrupt = UnityShared.Input.GameInput.IsGroupPressed(GameInput.menuSubmit, 0.2f);
				
				if (canInterrupt && interrupt) {
					yield break;
				}

				if (!interrupt) {
					canInterrupt = true;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Formats milliseconds as mm:ss.fff, so 83456 gives "01:23.456"; 10 minutes or more
		/// returns "&gt; 10m".
		/// </summary>
		public static string FormatTimeScore(long time)
		{
			if (float.IsInfinity(time)) {
				return "?";
			}

			long totalSeconds = time / 1000;

			int msec = (int) (time % 1000);

			int seconds = (int) (totalSeconds % 60);
			int minutes = (int) ((totalSeconds / 60) % 60);

			if (time >= 60 * 10 * 1000) {
				return "> 10m";
			}

			return string.Format("{0:00}:{1:00}.{2:000}", minutes, seconds, msec);
		}
		/// <summary>
		/// Expects arr ordered so the predicate holds for a leading run and fails after it, and
		/// returns the last element of that run through item. Example: [0, 10, 20] with "element
		/// &lt;= value" and value 15 yields 10. On an empty array or no match it returns false and
		/// leaves item unchanged.
		/// </summary>
		public static bool BinarySearchThreshold<T, U>(T[] arr, U value, Func<T, U, bool> doesSatisfyThreshold, ref T item)
		{
			int l = 0, r = arr.Length - 1;

			bool containsKey = false;

			while (r >= l) {
				int m = (l + r) >> 1;
				
				if (doesSatisfyThreshold(arr[m], value)) {
					item = arr[m];

					// preserve the highest value
					containsKey = true;
					l = m + 1;
				}
				else {
					r = m - 1;
				}
			}

			return containsKey;
		}

		/// <summary>
		/// A dictionary entry that XmlSerializer writes and reads back; it skips KeyValuePair's
		/// read-only Key and Value on .NET.
		/// </summary>
		public struct SerializablePair<T, K> { public T Key; public K Value; }

		public static List<SerializablePair<T, K>> DictionaryToList<T, K>(Dictionary<T, K> dict)
		{
			List<SerializablePair<T, K>> list = new List<SerializablePair<T, K>>();

			foreach (KeyValuePair<T, K> kvp in dict) {
				list.Add(new SerializablePair<T, K> { Key = kvp.Key, Value = kvp.Value });
			}

			return list;
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so the list must hold unique keys.
		/// </summary>
		public static Dictionary<T, K> ListToDictionary<T, K>(List<SerializablePair<T, K>> list)
		{
			Dictionary<T, K> dict = new Dictionary<T, K>();

			foreach (SerializablePair<T, K> kvp in list) {
				dict.Add(kvp.Key, kvp.Value);
			}

			return dict;
		}

		/// <summary>
		/// Each child is detached before Destroy because Destroy only takes effect at the end of
		/// the frame; without the detach, childCount would never fall and the loop would not end.
		/// </summary>
		public static void DeleteAllFromContainer(Transform container)
		{
			while (container.childCount > 0) {
				Transform child = container.GetChild(0);
				child.transform.SetParent(null);
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// Instantiates at the parent's position with no rotation, then parents the result while
		/// keeping that world position. Only Component and GameObject results get a parent; other
		/// object types are returned unparented.
		/// </summary>
		public static T Create<T>(T prefab, Transform parent) where T : UnityEngine.Object
		{
			T obj = UnityEngine.Object.Instantiate(prefab, parent.position, Quaternion.identity);

			Component component = obj as Component;
			GameObject go = obj as GameObject;
			if (component != null) {
				component.transform.SetParent(parent, true);
			}

			if (go != null) {
				go.transform.SetParent(parent, true);
			}

			return obj;
		}

		/// <summary>
		/// Config paths sit under persistentDataPath; the GetAbsolute helpers below resolve under
		/// streamingAssetsPath, inside the Game or Music subfolder for the game and music variants.
		/// </summary>
		public static string GetConfigPath(string path)
		{
			return Path.Combine(UnityEngine.Application.persistentDataPath, path);
		}

		public static string GetGamePath(string path)
		{
			return Path.Combine(gameDirectory, path);
		}

		public static string GetMusicPath(string path)
		{
			return Path.Combine(musicDirectory, path);
		}

		public static string GetAbsolutePath(string path)
		{
			return Path.Combine(UnityEngine.Application.streamingAssetsPath, path);
		}

		public static string GetAbsoluteGamePath(string path)
		{
			string modifiedPath = GetGamePath(path);
			return Path.Combine(UnityEngine.Application.streamingAssetsPath, modifiedPath);
		}

		public static string GetAbsoluteMusicPath(string path)
		{
			string modifiedPath = GetMusicPath(path);
			return Path.Combine(UnityEngine.Application.streamingAssetsPath, modifiedPath);
		}

		/// <summary>
		/// Example where the separator is a backslash: a\b becomes a\b\ and a/b becomes a/b/.
		/// </summary>
		public static string PathAddBackslash(string path)
		{
			// They're always one character but EndsWith is shorter than
			// writing EndsWith(multiplechars)
			string separatorStr;
			char c1 = Path.DirectorySeparatorChar;
			separatorStr = c1.ToString();
			string altSeparatorStr;
			char c2 = Path.AltDirectorySeparatorChar;
			altSeparatorStr = c2.ToString();

			// If it already ends with DirSep or AltDirSep, don't bother.
			if (path.EndsWith(separatorStr) || path.EndsWith(altSeparatorStr)) {
				return path;
			}

			// If it contains a \, we'll use that
			if (path.Contains(separatorStr)) {
				return path + separatorStr;
			}

			// Otherwise, go with /
			return path + altSeparatorStr;
		}

		/// <summary>
		/// Deactivates first so the objects disappear this frame, since Destroy waits until the
		/// frame ends.
		/// </summary>
		public static void DeleteAll<T>(T[] objs) where T : Component
		{
			foreach (T o in objs) {
				o.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(o.gameObject);
			}
		}


		public static void DeleteAll(GameObject[] objs)
		{
			foreach (GameObject o in objs) {
				o.SetActive(false);
				UnityEngine.Object.Destroy(o);
			}
		}

		/// <summary>
		/// Returns the zero value of a value type, an empty string for string, and null for every
		/// other reference type.
		/// </summary>
		public static object GetDefault(Type type)
		{
			if (type == typeof(string)) {
				return string.Empty;
			}

			if (type.IsValueType) {
				return Activator.CreateInstance(type);
			}

			return null;
		}

		/*
		 * Regexp attributes:
		 * - i: ignore case
		 * - m: multiline regular expression
		 */
		public static Regex Regex(string regex, string attr)
		{
			// Letters other than 'i' and 'm' are ignored, so an empty attr gives default options.
			RegexOptions rop = RegexOptions.None;
			for (int i = 0; i < attr.Length; i++) {
				switch (attr[i]) {
				case 'm':
					rop |= RegexOptions.Multiline;
					break;
				case 'i':
					rop |= RegexOptions.IgnoreCase;
					break;
				}
			}
			return new Regex(regex, rop);
		}

		/// <summary>
		/// Collects public and non-public instance members that carry attribType directly, with
		/// inherited attributes not checked, and wraps properties and fields in their wrapper
		/// types; any other member kind with the attribute adds a null entry.
		/// </summary>
		public static ISettableMemberInfo[] GetSettableMembersWithAttribute(object obj, Type attribType)
		{
			System.Reflection.MemberInfo[] minfo = obj.GetType().GetMembers(
				System.Reflection.BindingFlags.Public |
				System.Reflection.BindingFlags.NonPublic |
				System.Reflection.BindingFlags.Instance);

			List<ISettableMemberInfo> settable = new List<ISettableMemberInfo>();

			for (int i = 0; i < minfo.Length; i++) {
				object[] atributes = minfo[i].GetCustomAttributes(attribType, false);

				bool has = (atributes.Length > 0);

				if (has) {
					var info = minfo[i];

					ISettableMemberInfo settableMemberInfo = null;
					if (info is System.Reflection.PropertyInfo) {
						settableMemberInfo = new PropertyInfoWrapper(info as System.Reflection.PropertyInfo);
					}
					else if (info is System.Reflection.FieldInfo) {
						settableMemberInfo = new FieldInfoWrapper(info as System.Reflection.FieldInfo);
					}

					settable.Add(settableMemberInfo);
				}
			}

			return settable.ToArray();
		}

		/// <summary>
		/// Includes inherited attributes and returns the first match, or default(T) when none is
		/// found.
		/// </summary>
		public static T GetAttribute<T>(System.Reflection.ICustomAttributeProvider attrProvider)
		{
			object[] attribs = attrProvider.GetCustomAttributes(typeof (T), true);

			if (attribs.Length > 0) {
				return (T) attribs[0];
			}

			return default(T);
		}

		public static T[] GetAttributes<T>(System.Reflection.ICustomAttributeProvider attrProvider)
		{
			object[] attribs = attrProvider.GetCustomAttributes(typeof (T), true);

			T[] arr = new T[attribs.Length];

			for (int i = 0; i < arr.Length; i++) {
				arr[i] = (T) attribs[i];
			}

			return arr;
		}

		/// <summary>
		/// FindObjectsOfType returns only active objects, so inactive ones get no message;
		/// receivers are optional.
		/// </summary>
		public static void SendMessageToAll(string msg, object data = null)
		{
			GameObject[] arr = UnityEngine.Object.FindObjectsOfType<GameObject>();

			SendMessageTo(arr, msg, data);
		}

		public static void SendMessageTo(GameObject[] objects, string msg, object data = null)
		{
			foreach (GameObject go in objects) {
				go.SendMessage(msg, data, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Unlike SendMessageTo, this also reaches every child of each object.
		/// </summary>
		public static void BroadcastMessageTo(GameObject[] objects, string msg, object data = null)
		{
			foreach (GameObject go in objects) {
				go.BroadcastMessage(msg, data, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Keeps objects whose name the regex matches anywhere, in input order.
		/// </summary>
		public static T[] Filter<T>(T[] input, Regex expression) where T : UnityEngine.Object
		{
			List<T> output = new List<T>();

			for (int i = 0; i < input.Length; i++)
			{
				T currResult = input[i];
				if (expression.IsMatch(currResult.name))
				{
					output.Add(currResult);
				}
			}

			return output.ToArray();
		}

		/// <summary>
		/// The int overload of Range excludes the upper bound, so any index can be drawn; an empty
		/// array throws.
		/// </summary>
		public static T RandomItem<T>(T[] items)
		{
			return items[UnityEngine.Random.Range(0, items.Length)];
		}

		public static T[] LoadResourcesFiltered<T>(string path, string expression) where T : UnityEngine.Object
		{
			return Filter(Resources.LoadAll<T>(path), new Regex(expression));
		}

		/// <summary>
		/// In-place Fisher–Yates: each position i swaps with a random index from i to the end, and
		/// the same array is returned.
		/// </summary>
		public static Array Shuffle(Array arr)
		{
			for (int i = 0; i < arr.Length - 1; i++) {
				int k = UnityEngine.Random.Range(i, arr.Length);
				object backup = arr.GetValue(i);
				arr.SetValue(arr.GetValue(k), i);
				arr.SetValue(backup, k);
			}

			return arr;
		}

		public static List<T> Shuffle<T>(List<T> arr)
		{
			int n = arr.Count;
			for (int i = 0; i < n - 1; i++) {
				int k = UnityEngine.Random.Range(i, n);
				T backup = arr[i];

				arr[i] = arr[k];
				arr[k] = backup;
			}

			return arr;
		}

		public static bool IsVisible(Vector2 positionA, Vector2 positionB, LayerMask levelLayerMask)
		{
			Vector2 direction = positionB - positionA;
			float distance = direction.magnitude;

			return IsVisible(positionA, direction, distance, levelLayerMask);
		}

		/// <summary>
		/// True when no collider on levelLayerMask lies along the ray within distance; this uses 3D
		/// physics.
		/// </summary>
		public static bool IsVisible(Vector2 position, Vector2 direction, float distance, LayerMask levelLayerMask)
		{
			return !Physics.Raycast(new Ray(position, direction), distance, levelLayerMask);
		}

		/// <summary>
		/// Cache key; default struct equality compares both type and query.
		/// </summary>
		private struct FileListEntry
		{
			public Type type;
			public string query;
		}

		/// <summary>
		/// Never cleared, so each directory and type pair is loaded from Resources only once per
		/// run, and later calls return the same list instance.
		/// </summary>
		private static Dictionary<FileListEntry, List<string>> assetDirectoryCache =
			new Dictionary<FileListEntry, List<string>>();

		public static List<string> GetAssetsInDirectory<T>(string dir) where T : UnityEngine.Object
		{
			return GetAssetsInDirectory(dir, typeof (T));
		}

		public static List<string> GetAssetsInDirectory(string dir, Type type)
		{
			List<string> resources = null;

			FileListEntry entry = new FileListEntry()
			{
				type = type,
				query = dir,
			};

			if (!assetDirectoryCache.TryGetValue(entry, out resources)) {
				UnityEngine.Object[] objs = UnityEngine.Resources.LoadAll(dir, type);
				resources = new List<string>();
				
				for (int i = 0; i < objs.Length; i++) {
					resources.Add(objs[i].name);
				}

				assetDirectoryCache[entry] = resources;

				// Asks Unity to unload assets that nothing references, once only their names have
				// been kept.
				UnityEngine.Resources.UnloadUnusedAssets();
			}

			return resources;
		}

		/// <summary>
		/// Truncates seconds to mm:ss with minutes wrapping at 60, so 3725.9 gives "02:05".
		/// </summary>
		public static string FormatShortTime(float time)
		{
			if (float.IsInfinity(time)) {
				return "?";
			}
			
			int intTime = (int) time;
			
			int seconds = intTime % 60;
			int minutes = (intTime / 60) % 60;

			return string.Format("{0:00}:{1:00}", minutes, seconds);
		}

		/// <summary>
		/// Like FormatShortTime but with unbounded hours, so 3725 gives "01:02:05".
		/// </summary>
		public static string FormatTime(float time)
		{
			if (float.IsInfinity(time)) {
				return "?";
			}

			int intTime = (int) time;

			int seconds = intTime % 60;
			int minutes = (intTime / 60) % 60;
			int hours = (intTime / 3600);

			return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
		}

		/// <summary>
		/// Visits public fields only; null values and values that are not of type T are skipped.
		/// </summary>
		public static void IterateOverFields<T>(object obj, Action<T> fieldReader)
		{
			var fields = obj.GetType().GetFields();
			foreach (var fi in fields) {
				var item = fi.GetValue(obj);
				if (item is T) {
					fieldReader((T) item);
				}
			}
		}

		/// <summary>
		/// Returns the public fields of B whose declared type is exactly T; fields of derived or
		/// interface types are not matched.
		/// </summary>
		public static System.Reflection.FieldInfo[] GetFields<B, T>()
		{
			System.Reflection.FieldInfo[] fields = typeof (B).GetFields();

			List<System.Reflection.FieldInfo> fi = new List<System.Reflection.FieldInfo>();

			Type typeCache = typeof (T);

			for (int i = 0; i < fields.Length; i++)
			{
				var field = fields[i];
				if (field.FieldType == typeCache)
				{
					fi.Add(field);
				}
			}

			return fi.ToArray();
		}

		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}
	}
}
