using System.Collections.Generic;
using Butcher.Game.UI.Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Menu;

namespace Butcher.Start
{
	/// <summary>
	/// The menu side of the scene: the menu element prefabs under Prefabs/Menu, and the GameMenu
	/// canvas with its runner, top SubMenu, level browser, save slots and panels. The menu pages
	/// themselves are built by the menu script (Game/Levels/menu.py).
	/// </summary>
	public static class MenuScene
	{
		private const string menuPath = "Prefabs/Menu/";
		private static readonly Vector2 itemSize = new Vector2(200f, 12f);

		private static HideoutSlide slidePrefab;

		public static void RegisterAssets()
		{
			RegisterButtonLike("Button", false, false);
			RegisterButtonLike("GamepadSetting", false, true);
			RegisterButtonLike("ValueSetting", false, true);
			RegisterButtonLike("Checkbox", true, false);
			RegisterButtonLike("RadioButton", true, false);
			RegisterRadioGroup();
			RegisterLabel();
			RegisterSeparator();
			RegisterPanel();
			Resources.RegisterStandIn("Textures/LevelButtons/default", MenuParts.BlankSprite(64, 30));
			slidePrefab = MenuLevelBrowser.BuildSlidePrefab();
		}

		/// <summary>
		/// A button with its caption; with a toggle child for checkboxes and radio buttons, with a
		/// value child (ValueElement) for settings that show a value.
		/// </summary>
		private static void RegisterButtonLike(string name, bool withToggle, bool withValue)
		{
			GameObject go = new GameObject(name);
			Resources.RegisterStandIn(menuPath + name, go);
			ItemRect(go, itemSize);
			MenuParts.MakeButton(go, string.Empty);
			if (withToggle)
			{
				// Not navigable by itself: the entry is the button, the toggle only shows the state.
				Toggle toggle = MenuParts.Child(go.transform, "Toggle", new Vector2(8f, 8f), new Vector2(-itemSize.x * 0.5f - 6f, 0f)).AddComponent<Toggle>();
				toggle.interactable = false;
			}
			if (withValue)
			{
				Text value = MenuParts.AddText(go.transform, "Value", string.Empty, new Vector2(60f, itemSize.y), new Vector2(itemSize.x * 0.5f + 32f, 0f));
				SceneFields.Set(value.gameObject.AddComponent<ValueElement>(), "valueField", value);
			}
		}

		/// <summary>
		/// Items hang from the top of their page, so they stay put while the page grows downwards.
		/// </summary>
		private static void ItemRect(GameObject go, Vector2 size)
		{
			RectTransform rect = go.AddComponent<RectTransform>();
			rect.anchorMin = new Vector2(0.5f, 1f);
			rect.anchorMax = new Vector2(0.5f, 1f);
			rect.sizeDelta = size;
		}

		private static void RegisterRadioGroup()
		{
			GameObject go = new GameObject("RadioGroup");
			Resources.RegisterStandIn(menuPath + "RadioGroup", go);
			ItemRect(go, itemSize);
			go.AddComponent<ToggleGroup>();
		}

		private static void RegisterLabel()
		{
			GameObject go = new GameObject("Label");
			Resources.RegisterStandIn(menuPath + "Label", go);
			ItemRect(go, itemSize);
			go.AddComponent<Image>().raycastTarget = false;
			MenuParts.AddText(go.transform, "Text", string.Empty, itemSize, Vector2.zero).raycastTarget = false;
		}

		private static void RegisterSeparator()
		{
			GameObject go = new GameObject("Separator");
			Resources.RegisterStandIn(menuPath + "Separator", go);
			ItemRect(go, new Vector2(itemSize.x, 4f));
			go.AddComponent<Image>().raycastTarget = false;
		}

		/// <summary>
		/// A menu page: the Image that Resources loads, with a SubMenu whose items go into its own
		/// rect, which hangs from the top of the page.
		/// </summary>
		private static void RegisterPanel()
		{
			GameObject go = new GameObject("Panel");
			Resources.RegisterStandIn(menuPath + "Panel", go);
			RectTransform rect = TopAnchored(go.AddComponent<RectTransform>());
			go.AddComponent<Image>().raycastTarget = false;
			SubMenu page = go.AddComponent<SubMenu>();
			SceneFields.Set(page, "insideTransform", rect);
		}

		private static RectTransform TopAnchored(RectTransform rect)
		{
			rect.anchorMin = new Vector2(0.5f, 1f);
			rect.anchorMax = new Vector2(0.5f, 1f);
			rect.pivot = new Vector2(0.5f, 1f);
			rect.sizeDelta = new Vector2(320f, 0f);
			return rect;
		}

		/// <summary>
		/// The GameMenu canvas, built inactive as the scene has it (its runner needs the camera that
		/// GameManager.Awake makes; GameManager shows it). The EventSystem is a root of its own and
		/// is active when this returns.
		/// </summary>
		public static GameObject Build()
		{
			GameObject root = new GameObject("GameMenu");
			root.SetActive(false);
			root.layer = 5;
			RectTransform rootRect = root.AddComponent<RectTransform>();
			rootRect.sizeDelta = new Vector2(320f, 180f);
			Canvas canvas = root.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			root.AddComponent<GraphicRaycaster>();

			SubMenu.Style style = new SubMenu.Style();
			GameObject inside = MenuParts.Child(root.transform, "Inside", Vector2.zero, new Vector2(0f, -12f));
			RectTransform insideRect = TopAnchored((RectTransform)inside.transform);

			// The top menu wakes before the runner, whose Awake runs the menu script.
			SubMenu top = root.AddComponent<SubMenu>();
			SceneFields.Set(top, "isTop", true);
			SceneFields.Set(top, "style", style);
			SceneFields.Set(top, "insideTransform", insideRect);
			GameMenu gameMenu = root.AddComponent<GameMenu>();
			ButcherMenuRunner runner = root.AddComponent<ButcherMenuRunner>();

			SubMenu browserPage = Page(inside.transform, "LevelBrowserPage", style);
			MenuLevelBrowser.Build(browserPage.transform, slidePrefab);
			SubMenu savesPage = Page(inside.transform, "SaveSlotsPage", style);
			MenuPanels.BuildSaveSlots(savesPage.transform, top);

			MenuPanels.BuildLeaderboard(root.transform).gameObject.SetActive(false);
			MenuPanels.BuildSkullTrophies(root.transform).gameObject.SetActive(false);
			MenuPanels.BuildControlsSlider(root.transform).gameObject.SetActive(false);
			MenuPanels.BuildLowFPSWarning(root.transform);
			ProbeKeyPanel probeKey = MenuPanels.BuildProbeKeyPanel(root.transform);
			JoystickDetectPanel joystickPanel = MenuPanels.BuildJoystickDetectPanel(root.transform);
			MenuPanels.BuildSkullsUnlockPopup(root.transform);

			SceneFields.Set(gameMenu, "menuRunner", runner);
			SceneFields.Set(gameMenu, "probeKey", probeKey);
			SceneFields.Set(gameMenu, "ignoreInputWindow", joystickPanel);

			GameObject eventSystem = new GameObject("EventSystem");
			eventSystem.SetActive(false);
			eventSystem.AddComponent<EventSystem>();
			eventSystem.SetActive(true);
			return root;
		}

		/// <summary>
		/// A page of the scene (not made by the script): a SubMenu whose items go into its own rect.
		/// </summary>
		private static SubMenu Page(Transform parent, string name, SubMenu.Style style)
		{
			GameObject go = MenuParts.Child(parent, name, Vector2.zero, Vector2.zero);
			RectTransform rect = TopAnchored((RectTransform)go.transform);
			SubMenu page = go.AddComponent<SubMenu>();
			SceneFields.Set(page, "style", style);
			SceneFields.Set(page, "insideTransform", rect);
			return page;
		}
	}
}
