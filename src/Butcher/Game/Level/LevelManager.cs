/*
 * Holds the running level as a scene-wide singleton. It keeps a registry of spawners, indexed both
 * by list order and by Guid, plus a container for spawned objects, a container of 2D lights, the
 * foreground and background tile layers and two parallax layers. Awake must run before anything
 * reads Instance, because it sets the static field and builds the objects container. Lookups match
 * a regular expression against GameObject names. The render methods briefly retarget the game view
 * camera and flatten parallax to draw the level into a texture. Play, RunDemo, PrepareForRestart
 * and CleanUp reset pooled objects, paint, particles and scripts in fixed orders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.Environment;
using Butcher.Game.Particles;
using System.Xml.Serialization;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Butcher.Game.Level
{
	public class LevelManager : MonoBehaviour
	{
		private LevelManager()
		{
		}

		public static string LevelDir = "Levels";
		private const string scriptPath = "Scripts/";
		/// <summary>
		/// Assigned in Awake, so Instance stays null until the first LevelManager has woken.
		/// </summary>
		private static LevelManager instance;

	    public static LevelManager Instance
	    {
	        get { return instance; }
	    }

		public Color ambientLight;

		private Transform objectsContainer;

		/// <summary>
		/// Ordered registry that the name lookups and edit-mode toggling walk. RemoveSpawner and
		/// RemoveAllSpawners change only this list, while uniqueSpawnerMap is emptied only by
		/// PrepareForLoad and CleanUp.
		/// </summary>
		private List<Spawner> spawners = new List<Spawner>();
		private Dictionary<Guid, Spawner> uniqueSpawnerMap = new Dictionary<Guid, Spawner>();
		/// <summary>
		/// Static, so the prefab is loaded from Resources on the first AddNewSpawner and then
		/// shared by every later call.
		/// </summary>
		private static Spawner spawnerPrefab;
		public Spawner[] Spawners
		{
			// Returns a copy, so callers can add or remove spawners while looping over it;
			// SpawnerList below hands out the live list instead.
			get { return spawners.ToArray(); }
		}
        public List<Spawner> SpawnerList
        {
            get { return spawners; }
        }
		/// <summary>
		/// Applied to every spawner created afterwards in AddNewSpawner, as well as to the existing
		/// ones in SetSpawnersEditMode.
		/// </summary>
		private bool spawnersEditMode;
		private bool lightingOn = true;

        [SerializeField]
        private Light2D lightPrefab;
	    [SerializeField] private tk2dTileMap tileMap;

        [SerializeField]
        private LevelLayer fgLayer;
        [SerializeField]
        private LevelLayer bgLayer;
        [SerializeField]
        public Parallax parallax1;
        [SerializeField]
        public Parallax parallax2;
        [SerializeField]
        private Transform lightsContainer;
        public int palette = 0;

        public bool isGate;
        public bool isFirst = false;

		public string levelScript = String.Empty;
		/// <summary>
		/// Set by Play and cleared by RunDemo and Save, so Save writes at most once after each Play
		/// and never after a demo.
		/// </summary>
		private bool mustSave = false;

	    public Transform ObjectsContainer
	    {
	        get { return objectsContainer; }
	    }

	    public void InitStaticSpawns ()
		{
			// Iterates the singleton's spawners rather than this instance's, through a copied
			// array.
			foreach(Spawner spawner in Instance.Spawners)
			{
				spawner.InitStatic();
			}
		}

		public Spawner FindSpawnerByGuid(Guid guid)
		{
			Spawner spawner;
			if (uniqueSpawnerMap.TryGetValue(guid, out spawner))
			{
				return spawner;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the first match in registry order, or null when no spawner name matches.
		/// </summary>
		public Spawner FindSpawner(Regex pattern)
		{
			var spawners = FindAllSpawners(pattern);
			return spawners.Length > 0 ? spawners[0] : null;
		}

		public Spawner[] FindAllSpawners(Regex pattern)
		{
			var spawners = new List<Spawner>();
			foreach(var s in this.spawners)
			{
				if (pattern.IsMatch(s.name)) spawners.Add(s);
			}
			return spawners.ToArray();
		}

		public Spawn FindSpawn(Regex pattern)
		{
			var spawns = FindAllSpawns(pattern);
			return spawns.Length > 0 ? spawns[0] : null;
		}

		public Spawn[] FindAllSpawns(Regex pattern)
		{
			// Only direct children of the current objects container are searched; PrepareForLoad
			// swaps that container for a new one.
			return FindInContainer<Spawn>(objectsContainer, pattern);
		}

		public Light2D FindLight(Regex pattern)
		{
			var lights = FindAllLights(pattern);
			return lights.Length > 0 ? lights[0] : null;
		}

		public Light2D[] FindAllLights(Regex pattern)
		{
			return FindInContainer<Light2D>(lightsContainer, pattern);
		}

	    public void RemoveAllLights()
	    {
	        UnityShared.Common.Utils.DeleteAllFromContainer(lightsContainer);
	    }

        public Light2D[] Lights
        {
            get
            {
                return GetAllInContainer<Light2D>(lightsContainer);
            }
        }

		/// <summary>
		/// The parameter hides the field of the same name. Only direct children are tested, and a
		/// child whose name matches but has no T component still adds an entry, so the result can
		/// hold nulls.
		/// </summary>
		private T[] FindInContainer<T>(Transform objectsContainer, Regex pattern) where T : Object
		{
			var count = objectsContainer.childCount;
			var tList = new List<T>();
			for (var i=0; i < count; ++i)
			{
				var container = objectsContainer.GetChild(i);
				if (pattern.IsMatch(container.name))
				{
					var sp = container.GetComponent<T>();
					tList.Add(sp);
				}
			}
			return tList.ToArray();
		}

        /// <summary>
        /// Adds one entry per direct child in child order, with the same null-entry behaviour as
        /// FindInContainer.
        /// </summary>
        private T[] GetAllInContainer<T>(Transform objectsContainer) where T : Object
        {
            var count = objectsContainer.childCount;
            var tList = new List<T>();
            for (var i = 0; i < count; ++i)
            {
                var container = objectsContainer.GetChild(i);
                tList.Add(container.GetComponent<T>());
            }
            return tList.ToArray();
        }

        public void DisableGame()
        {
            gameObject.SetActive(false);
        }

        public void DestroyGame()
        {
            // Clears level state before the camera background is reset to black and the object is
            // deactivated.
            CleanUp();
            Camera.main.backgroundColor = Color.black;
            gameObject.SetActive(false);
        }

        public void EnableGame()
        {
            gameObject.SetActive(true);
        }

        public void GenerateArena()
        {
            ProceduralGenerator generator = GetComponent<ProceduralGenerator>();
            generator.GenerateArena(this);
        }



        public LevelLayer Foreground
        {
            get { return fgLayer; }
        }

        public LevelLayer Background
        {
            get { return bgLayer; }
        }

        public tk2dTileMap TileMap
        {
            get { return tileMap; }
        }

        public Color SkyColor
        {
            get { return Camera.main.backgroundColor; }
            set { Camera.main.backgroundColor = value; }
        }

	    

		public bool Light2DingOn {
			set { 
				// Only a real change does any work, so setting the current value again does not
				// rescan the scene.
				if(value != lightingOn) {
					lightingOn = value;
					if(lightingOn)  {
						SetAllLight2DEnabled(true);
					} else {
						SetAllLight2DEnabled(false);
					}
					UpdateAmbient();
				}
			}
			get { return lightingOn; }
		}

        public void UpdateAmbient()
        {
            if (lightingOn)
            {
                RenderSettings.ambientLight = ambientLight;
            }
            else
            {
                RenderSettings.ambientLight = Color.white;
            }
            RenderSettings.ambientLight = Color.white;
        }

        private void SetAllLight2DEnabled(bool enabled)
        {
            // Searches the whole scene, so lights outside lightsContainer are switched too.
            var found = FindObjectsOfType<Light2D>();
            foreach(var light in found)
            {
                light.enabled = enabled;
            }
        }

        private TileSprite[] tileSprites;
        public TileSprite[] TileSprites { get { return tileSprites; } }

        public void SaveLevelToPNG()
        {
            // The level is rendered into a temporary 2048×2048 target and read back through
            // RenderTexture.active, because ReadPixels copies from the active render texture.
            var tempTex = RenderTexture.GetTemporary(2048, 2048, 24, RenderTextureFormat.ARGB32);
            RenderLevelToTexture(tempTex);

            RenderTexture.active = tempTex;
            var tex = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);
            tex.ReadPixels(new Rect(0f, 0f, 2048f, 2048f), 0, 0);
            
            // With an empty level name the file is saved as "unknown.png" under Levels in the
            // package path.
            var fileName = "Levels/" + (LevelIO.LevelName != String.Empty ? LevelIO.LevelName : "unknown");
            File.WriteAllBytes(LevelIO.Package.GetPackagePath(fileName + ".png"), tex.EncodeToPNG());
            Object.Destroy(tex);
            RenderTexture.ReleaseTemporary(tempTex);
        }

        /// <summary>
        /// Renders only the view at the camera's current position into targetTex, at the matching
        /// pixel spot. Parallax multipliers are forced to 1 and LateUpdate is sent by hand so the
        /// layers line up with the world before rendering; the multipliers are restored afterwards.
        /// </summary>
        public void RenderLevelToTexturePartially(RenderTexture targetTex)
        {
            var game = Pixelation.Instance.GameViewCamera;
            var origTex = game.targetTexture;

            var windowDistanceTexture = RenderTexture.GetTemporary(origTex.width, origTex.height);
            game.targetTexture = windowDistanceTexture;
            var trans = game.transform;

            var shads = Pixelation.Instance.ShadowMapCamera;
            var lutMat = Pixelation.Instance.LutMaterial;

            var para1 = parallax1.MovementMultiplier;
            var para2 = parallax2.MovementMultiplier;
            parallax1.MovementMultiplier = 1;
            parallax2.MovementMultiplier = 1;
            if (parallax1.gameObject.activeSelf)
                parallax1.SendMessage("LateUpdate");
            if (parallax2.gameObject.activeSelf)
                parallax2.SendMessage("LateUpdate");
            // The shadow map camera renders first, so the game view camera uses this frame's
            // shadows.
            shads.Render();
            game.Render();

            RenderTexture.active = targetTex;
            GL.PushMatrix();
            // Sets y = 0 at the top, which is why world y is negated. For example, a camera at
            // (320, -180) with a 640×360 view draws at pixel rect (0, 0, 640, 360).
            GL.LoadPixelMatrix(0f, targetTex.width, targetTex.height, 0f);
            Graphics.DrawTexture(
                new Rect(trans.position.x - origTex.width / 2, -trans.position.y - origTex.height / 2, origTex.width,
                         origTex.height), windowDistanceTexture, lutMat);
            GL.PopMatrix();
            RenderTexture.active = null;

            game.targetTexture = origTex;
            parallax1.MovementMultiplier = para1;
            parallax2.MovementMultiplier = para2;
            RenderTexture.ReleaseTemporary(windowDistanceTexture);
        }

        /// <summary>
        /// Tiles the whole level into targetTex one view at a time, moving the camera between tiles
        /// and copying each view through the LUT material. The camera position, render target and
        /// parallax multipliers are restored at the end.
        /// </summary>
        public void RenderLevelToTexture(RenderTexture targetTex)
        {
            var game = Pixelation.Instance.GameViewCamera;
            var origTex = game.targetTexture;
            
            var windowDistanceTexture = RenderTexture.GetTemporary(origTex.width, origTex.height);
            game.targetTexture = windowDistanceTexture;

            // Both operands are ints, so the division truncates before CeilToInt. For a 2048
            // target and a 640 view this gives 3, and the inclusive loops below then draw columns
            // at 0, 640, 1280 and 1920.
            var repeatX = Mathf.CeilToInt(targetTex.width / origTex.width);
            var repeatY = Mathf.CeilToInt(targetTex.height / origTex.height);

            var trans = game.transform;

	        var shadsMapCamera = Pixelation.Instance.ShadowMapCamera;
            var lutMat = Pixelation.Instance.LutMaterial;

            var vec = trans.localPosition;
            var para1 = parallax1.MovementMultiplier;
            var para2 = parallax2.MovementMultiplier;
            parallax1.MovementMultiplier = 1;
            parallax2.MovementMultiplier = 1;

            for(var y=0; y <= repeatY; ++y)
            for(var x=0; x <= repeatX; ++x)
            {
                // Centres the camera on tile (x, y): tile (0, 0) puts it at (w/2, -h/2), which
                // covers world x 0..w and y 0..-h, and the view is drawn at pixel (w·x, h·y).
                trans.position = new Vector3(origTex.width * (x + 0.5f), -origTex.height * (y + 0.5f), trans.position.z);
                if(parallax1.gameObject.activeSelf) parallax1.SendMessage("LateUpdate");
                if(parallax2.gameObject.activeSelf) parallax2.SendMessage("LateUpdate");
                shadsMapCamera.Render();
                game.Render();
                
                RenderTexture.active = targetTex;
                GL.PushMatrix();
                GL.LoadPixelMatrix(0f, targetTex.width, targetTex.height, 0f);
                var xpos = origTex.width * x;
                var ypos = origTex.height * y;
                Graphics.DrawTexture(new Rect(xpos, ypos, origTex.width, origTex.height), windowDistanceTexture, lutMat);
                GL.PopMatrix();
            }

            RenderTexture.active = null;

            game.targetTexture = origTex;
            parallax1.MovementMultiplier = para1;
            parallax2.MovementMultiplier = para2;
            RenderTexture.ReleaseTemporary(windowDistanceTexture);

            trans.localPosition = vec;
        }

        public void PrepareForLoad()
        {
            uniqueSpawnerMap.Clear();
            // Unity's Destroy is deferred, but a fresh container is created at once, so
            // objectsContainer already points at the new one when this returns.
            Destroy(objectsContainer.gameObject);
            CreateObjectsContainer();
        }

        public Light2D CreateEmptyLight()
        {
            var light = UnityShared.Common.Utils.Create<Light2D>(lightPrefab, lightsContainer);
            // Marked static and placed at the main camera's x and y with z = 0, so a new light
            // shows up in the current view.
            light.gameObject.isStatic = true;
            light.transform.position = new Vector3(Camera.main.transform.position.x,
                                                   Camera.main.transform.position.y,
                                                   0);
            return light;
        }

        void Awake()
        {
           instance = this;
            CreateObjectsContainer();
		   UpdateAmbient();
        }

        void CreateObjectsContainer()
        {
            var objes = new GameObject("ObjectsContainer");
            objectsContainer = objes.transform;
            // Parented to this object's parent, which makes it a sibling rather than a child, so
            // deactivating this GameObject does not deactivate it.
            objectsContainer.parent = transform.parent;
        }

        public void InitializeLayers()
        {
            // Tile sprites are taken from the tile map only once and cached for later calls.
            if(tileSprites == null)
            {
                tileSprites = TileSprite.ExtractFromTileMap(tileMap);
            }
            // The foreground draws tile map layers 0 and 1, and the background draws layer 2.
            fgLayer.PrepareForMap(tileMap, new[] {0, 1});
            bgLayer.PrepareForMap(tileMap, new[] {2});
        }
    
        public void RefreshLayers()
        {
            fgLayer.RefreshTiles();
            bgLayer.RefreshTiles();
        }

        public Spawner AddNewSpawner()
        {
            Guid id;
            // Draws new Guids until one is not in the map, so the new spawner gets an unused key.
            do
            {
                id = Guid.NewGuid();
            } while (uniqueSpawnerMap.ContainsKey(id));
            return AddNewSpawner(id);
        }

        public Spawner AddNewSpawner(Guid guid)
        {
			if (spawnerPrefab == null)
			{
				spawnerPrefab = Resources.Load<Spawner>("Prefabs/Levels/Spawner");
			}

            var spawner = UnityShared.Common.Utils.Create(spawnerPrefab, this.transform);
            spawner.gameObject.name = "New spawner";
            spawner.SetEditorMode(spawnersEditMode);
            spawner.spawnerGuid = guid;
            // A Guid that is already mapped is overwritten here. The older spawner stays in the
            // list but can no longer be found by Guid.
            uniqueSpawnerMap[guid] = spawner; 
            spawners.Add(spawner);
            return spawner;
        }

        public void RemoveSpawner(Spawner sp)
        {
            var index = spawners.IndexOf(sp);
            // A spawner that is not in the list is ignored. Its Guid entry, if any, stays in
            // uniqueSpawnerMap.
            if (index >= 0)
            {
                spawners.RemoveAt(index);
                Destroy(sp.gameObject);
            }
        }

        public void RemoveAllSpawners()
        {
            UnityShared.Common.Utils.DeleteAll(spawners.ToArray());
            spawners.Clear();
        }

	    public void RunDemo()
	    {
			mustSave = false;
			PrepareToPlay();
			ScriptEnvironment.Instance.RunMenuDemoScript();
	    }

        public void Play()
        {
            // Records the current level and package in the save data before any script runs, so
            // that a later Save persists them.
            SaveGame.saveData.currentLevel = LevelIO.LevelName;
            SaveGame.saveData.currentPackage = LevelIO.Package.Name;
			mustSave = true;
			PrepareToPlay();
			ScriptEnvironment.Instance.FirstRunLevelScript();
        }

		private void PrepareToPlay()
		{
			// Shared by Play and RunDemo: deactivates pooled objects and clears paint and shared
			// particles before a script starts.
			ObjectPool.DeactivateAll();
			PaintSystem.Current.RemoveAllPaint();
			SharedParticleSystem.ClearAll();
		}

		public void Save()
		{
			if (mustSave)
			{
				SaveGame.Save();
				mustSave = false;
			}
		}

        public void PrepareForRestart()
        {
            // Unlike PrepareToPlay and CleanUp, this leaves paint in place.
            Spawner.RemoveAllSpawns();
            Spawner.RestartAllSpawners();
            ObjectPool.DeactivateAll();
			SharedParticleSystem.ClearAll();
        }

        public void CleanUp()
        {
            // Clears the Guid index and LevelIO state, removes spawns, deactivates pooled objects,
            // clears paint, stops all scripts and clears particles, in that order.
            uniqueSpawnerMap.Clear();
            LevelIO.Reset();
            Spawner.RemoveAllSpawns();
            ObjectPool.DeactivateAll();
			PaintSystem.Current.RemoveAllPaint();
            ScriptEnvironment.Instance.StopAllScripts();
			SharedParticleSystem.ClearAll();
		}


		public void SetSpawnersEditMode(bool mode)
		{
			// A repeated call with the same mode is a no-op.
			if (spawnersEditMode != mode)
			{
				spawnersEditMode = mode;
				foreach (var spawner in spawners)
					spawner.SetEditorMode(mode);
			}
		}

		private class LuaDebug
		{
			/// <summary>
			/// Wraps Debug.Log in a delegate field named Log.
			/// </summary>
			public Action<string> Log = ((Action<string> )(Debug.Log));
		}
	}
}
