using System.Collections.Generic;
using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.Cutscenes;
using Butcher.Game.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Sound;

using static Butcher.Start.SceneObjects;

namespace Butcher.Start
{
	/// <summary>
	/// The game's own scene objects: GameManager with its camera prefab (the pixelation camera and
	/// the HUD), the cutscene prefabs, the debug overlay, ConstSettingsManager and MusicSystem.
	/// </summary>
	public static class CoreScene
	{
		/// <summary>
		/// The DES key of the base levels (LevelIO.InitCrypto reads it from GameManager).
		/// </summary>
		public const string LevelKey = "Blv8Key!";

		public static void RegisterAssets()
		{
		}

		public static List<GameObject> Build(GameObject gameMenu)
		{
			GameObject settings = Inactive("ConstSettingsManager");
			settings.AddComponent<ConstSettingsManager>();

			GameObject music = Inactive("MusicSystem");
			music.AddComponent<MusicSystem>();

			// The camera rig is instantiated at GameManager's position, so this puts it in front of
			// the level plane.
			GameObject manager = Inactive("GameManager");
			manager.transform.position = new Vector3(0, 0, -10);
			GameManager game = manager.AddComponent<GameManager>();
			SceneFields.Set(game, "levelKey", LevelKey);
			SceneFields.Set(game, "introCutscenePrefab", CutscenePrefab<BloodTitle>("IntroCutscene"));
			SceneFields.Set(game, "gameIntroCutscenePrefab", CutscenePrefab<GameIntro>("GameIntroCutscene"));
			SceneFields.Set(game, "outroCutscenePrefab", CutscenePrefab<OutroCredits>("OutroCutscene"));
			SceneFields.Set(game, "menuCursor", new Texture2D(8, 8));
			SceneFields.Set(game, "gameCamera", CameraPrefab());
			game.oneShotSounds = Child(manager, "OneShotSounds").transform;
			SceneFields.Set(game, "explosionSounds", Sound(manager, "ExplosionSounds", "event:/explosion"));
			SceneFields.Set(game, "waveSounds", Sound(manager, "WaveSounds", "event:/wave"));
			SceneFields.Set(game, "gameMenu", gameMenu.GetComponent<UnityShared.Menu.GameMenu>());
			SceneFields.Set(game, "debugMenu", DebugMenu(manager));
			SceneFields.Set(game, "skullsUnlockPopup", gameMenu.transform.Find("SkullsUnlockPopup").gameObject);
			game.palettes = new Texture[] { new Texture2D(16, 1) };

			// GameManager wakes first: its Awake hooks the settings handlers that ConstSettingsManager's
			// load then fires.
			return new List<GameObject> { manager, settings, music, EditorScene.Build() };
		}

		private static Text Label(GameObject parent, string name)
		{
			Text text = Child(parent, name).AddComponent<Text>();
			text.text = string.Empty;
			return text;
		}

		/// <summary>
		/// The debug overlay (DebugInfo), off until Config.debugInfo turns it on.
		/// </summary>
		private static GameObject DebugMenu(GameObject parent)
		{
			GameObject debug = Child(parent, "DebugMenu");
			debug.AddComponent<Canvas>();
			DebugInfo info = debug.AddComponent<DebugInfo>();
			foreach (string field in new[] { "fps", "memAllocated", "memReserved", "hardwareCursor", "canSave", "levelTime", "gameTime", "circuitCalls" })
			{
				SceneFields.Set(info, field, Label(debug, field));
			}
			debug.SetActive(false);
			return debug;
		}

		private static Cutscene CutscenePrefab<T>(string name) where T : MonoBehaviour
		{
			GameObject prefab = Prefab(name);
			Cutscene cutscene = prefab.AddComponent<Cutscene>();
			T sequence = prefab.AddComponent<T>();
			if (sequence is BloodTitle)
			{
				GameObject logo = Child(prefab, "Logo");
				SceneFields.Set(sequence, "melrilixLogo", logo);
				SceneFields.Set(sequence, "melrilixLogoImage", logo.AddComponent<Image>());
				SceneFields.Set(sequence, "burningTitlePart", Child(prefab, "BurningTitle"));
				SceneFields.Set(sequence, "bloodTitlePart", Child(prefab, "BloodTitle"));
				GameObject moving = Child(prefab, "MovingTitle");
				SceneFields.Set(sequence, "movingTitlePart", moving);
				SceneFields.Set(sequence, "movingButcherTitle", Child(moving, "Title").AddComponent<Image>());
				SceneFields.Set(sequence, "burningTitlePaletteAnimation", Child(prefab, "BurningPalette").AddComponent<SpriteRenderer>());
				SceneFields.Set(sequence, "bloodCurtainPaletteAnimation", Child(prefab, "BloodCurtain").AddComponent<SpriteRenderer>());
				GameObject flash = Child(prefab, "LightningFlash");
				SceneFields.Set(sequence, "lightningFlash", flash.AddComponent<SpriteRenderer>());
				flash.SetActive(false);
				SceneFields.Set(sequence, "rain", Sound(prefab, "Rain", "event:/menu/rain"));
				SceneFields.Set(sequence, "thunder", Sound(prefab, "Thunder", "event:/menu/thunder"));
				SceneFields.Set(sequence, "flameParticles", Child(prefab, "Flames").AddComponent<ParticleSystem>());
				GameObject bodyParts = Child(prefab, "BodyParts");
				SceneFields.Set(sequence, "bodyPartsParticles", bodyParts.AddComponent<ParticleSystem>());
				bodyParts.SetActive(false);
			}
			else if (sequence is OutroCredits)
			{
				SceneFields.Set(sequence, "part1", Child(prefab, "Part1"));
				// The credits part: a placeholder credits text that rolls up through the view over
				// the part's 80 s. Inactive until shown, so the scroll starts where the text stands then.
				GameObject part2 = Child(prefab, "Part2");
				part2.SetActive(false);
				part2.AddComponent<Canvas>();
				Text credits = Child(part2, "Credits").AddComponent<Text>();
				credits.text = "CREDITS\nTHANK YOU FOR PLAYING";
				credits.transform.localPosition = new Vector3(0, -100, 0);
				CreditsScroll scroll = part2.AddComponent<CreditsScroll>();
				scroll.target = credits.transform;
				scroll.distance = 200;
				scroll.frames = 80 * 60;
				SceneFields.Set(sequence, "part2", part2);
			}
			return cutscene;
		}

		/// <summary>
		/// The camera rig that GameManager instantiates: the main camera with SideScroller and
		/// Pixelation, the game view, and the pixel camera that renders the level, with the HUD.
		/// </summary>
		private static GameObject CameraPrefab()
		{
			GameObject rig = Prefab("GameCamera");
			rig.tag = "MainCamera";
			Camera mainCamera = rig.AddComponent<Camera>();
			mainCamera.orthographic = true;
			SideScroller scroller = rig.AddComponent<SideScroller>();
			GameObject gameView = Child(rig, "GameView");
			SceneFields.Set(scroller, "gameView", gameView.transform);

			GameObject pixelCamera = Child(gameView, "PixelCamera");
			Camera gameCamera = pixelCamera.AddComponent<Camera>();
			gameCamera.orthographic = true;
			DoomEffect doom = pixelCamera.AddComponent<DoomEffect>();
			SceneFields.Set(doom, "material", new Material(Shader.Find("Hidden/DoomEffect")));
			doom.screenshot = new RenderTexture(320, 180, 0);

			Pixelation pixelation = rig.AddComponent<Pixelation>();
			SceneFields.Set(pixelation, "gameCamera", gameCamera);
			SceneFields.Set(pixelation, "gameViewCamera", gameCamera);
			SceneFields.Set(pixelation, "lookupMaterial", new Material(Shader.Find("Hidden/PaletteLookup")));
			SceneFields.Set(pixelation, "crtMaterial", new Material(Shader.Find("Hidden/CRT")));
			SceneFields.Set(pixelation, "neutralLight", Child(gameView, "NeutralLight"));
			GameObject shadowCamera = Child(gameView, "ShadowCamera");
			shadowCamera.AddComponent<Camera>().orthographic = true;
			SceneFields.Set(pixelation, "shadowCamera", shadowCamera);
			SceneFields.Set(pixelation, "hudsPrefab", new HUD[] { CoreHud.Prefab() });
			return rig;
		}
	}
}
