/*
 * Drives the main menu by running the base game's "menu" script against this SubMenu, which fills
 * a ScriptCallbacks object with handlers that the runner then invokes. Awake also ties menu sound
 * volume to the audio setting, then calls the generate and DLC-loading handlers once. OnShow
 * reruns the script and passes the show data to its show handler.
 */
using UnityShared.Menu;
using UnityEngine;
using UnityShared;
using Butcher.Game.Level;

namespace Butcher.Game.UI.Menu
{
	public class ButcherMenuRunner : MenuRunner
	{
		public class DLCConfigData
		{
			public LevelBrowser levelBrowser;
			public SubMenu mainMenu;
			public DLCMenuApi api;
		}

		public class DLCMenuApi
		{
			public System.Action<string, SubMenu, System.Action<Difficulty>, System.Action> CreateDifficultySelect;
		}

		public class ScriptCallbacks
		{
			public System.Action<GamePackage[]> onLoadDLC;
			public System.Action<object> onShowMenu;
			public System.Action onGenerateMenu;
		}

		static ScriptCallbacks callbacks = new ScriptCallbacks();


		void Awake()
		{
			GetComponent<Canvas>().worldCamera = CameraUtils.SideScroller.Instance.attachedCamera;
			SubMenu.menuSoundsVolume = Config.audioVolume.Value;
			Config.audioVolume.onChange += delegate(object value)
			{
				SubMenu.menuSoundsVolume = (float)value;
			};
			PreGenerateMenu();
		}


		void PreGenerateMenu()
		{
			// A fresh callbacks object per run keeps handlers from an earlier script run from
			// firing, and it is dropped once used.
			callbacks = new ScriptCallbacks();
			GamePackage.baseGame.RunScript("menu", GetComponent<SubMenu>(), callbacks);
			if (callbacks.onGenerateMenu != null)
			{
				callbacks.onGenerateMenu();
			}
			if (callbacks.onLoadDLC != null)
			{
				callbacks.onLoadDLC(GamePackageCategory.dlcs.GetPackages());
			}
			callbacks = null;
		}


		public override void OnShow(SubMenu topLevel, object data)
		{
			callbacks = new ScriptCallbacks();
			GamePackage.baseGame.RunScript("menu", GetComponent<SubMenu>(), callbacks);
			if (callbacks.onShowMenu != null)
			{
				callbacks.onShowMenu(data);
			}
		}


		public override void OnHide()
		{
			callbacks = null;
		}
	}
}
