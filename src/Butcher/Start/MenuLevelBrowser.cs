/*
 * Builds the menu's level browser and the two templates it copies. BuildSlidePrefab makes a 240 by
 * 150 slide that holds its own level button template from BuildLevelButtonPrefab. Build places the
 * browser under a page and takes that slide, so the slide must be built first. Every part is made
 * with MenuParts at a fixed size and offset, and status parts start inactive. Each reference goes
 * into its component by field name through SceneFields.Set, and the browser's previous, next and
 * back buttons are wired to it in code.
 */
using Butcher.Game.UI.Menu;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Menu;

namespace Butcher.Start
{
	/// <summary>
	/// The level browser of the menu, with its hideout slide and level button prefabs.
	/// </summary>
	public static class MenuLevelBrowser
	{
		/// <summary>
		/// Number of skull slots on each level button; it sizes both image arrays and the Skulls
		/// container.
		/// </summary>
		private const int skullSlots = 3;

		/// <summary>
		/// The slide prefab (a prefab asset by reference only; no code loads it by path), holding a
		/// reference to the level button prefab.
		/// </summary>
		public static HideoutSlide BuildSlidePrefab()
		{
			GameObject go = new GameObject("HideoutSlide");
			go.MarkAsPrefabStandIn();
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(240f, 150f);
			HideoutSlide slide = go.AddComponent<HideoutSlide>();

			ExposedButton nameButton = MenuParts.AddButton(go.transform, "HideoutName", string.Empty, new Vector2(160f, 12f), new Vector2(0f, 60f));
			GameObject levels = MenuParts.Child(go.transform, "Levels", new Vector2(64f, 120f), new Vector2(0f, 36f));
			levels.AddComponent<CanvasGroup>();
			GameObject inactiveLevel = MenuParts.AddText(go.transform, "InactiveLevel", "LOCKED", new Vector2(64f, 12f), new Vector2(60f, 0f)).gameObject;
			inactiveLevel.SetActive(false);
			GameObject unsubscribed = MenuParts.AddText(go.transform, "ItemUnsubscribed", "UNSUBSCRIBED", new Vector2(160f, 12f), new Vector2(0f, 0f)).gameObject;
			unsubscribed.SetActive(false);
			GameObject downloading = MenuParts.Child(go.transform, "ItemDownloading", new Vector2(160f, 40f), Vector2.zero);
			MenuParts.AddText(downloading.transform, "Caption", "DOWNLOADING", new Vector2(160f, 12f), new Vector2(0f, 12f));
			Text fileID = MenuParts.AddText(downloading.transform, "FileID", string.Empty, new Vector2(160f, 12f), Vector2.zero);
			GameObject barParent = MenuParts.Child(downloading.transform, "ProgressBarParent", new Vector2(100f, 4f), new Vector2(0f, -12f));
			// The bar starts at zero width inside its 100-wide parent, and both are handed to the
			// slide.
			Image bar = MenuParts.AddImage(barParent.transform, "ProgressBar", new Vector2(0f, 4f), Vector2.zero);
			downloading.SetActive(false);

			SceneFields.Set(slide, "hideoutNameButton", nameButton);
			// Passing true also finds the button's label if its object is inactive.
			SceneFields.Set(slide, "hideoutNameText", nameButton.GetComponentInChildren<Text>(true));
			// Every slide built gets its own newly made level button template.
			SceneFields.Set(slide, "levelButtonPrefab", BuildLevelButtonPrefab());
			SceneFields.Set(slide, "buttonContainer", levels.transform);
			SceneFields.Set(slide, "inactiveLevel", inactiveLevel);
			SceneFields.Set(slide, "itemUnsubscribed", unsubscribed);
			SceneFields.Set(slide, "itemDownloading", downloading);
			SceneFields.Set(slide, "progressBar", bar.rectTransform);
			// The cast throws InvalidCastException unless MenuParts.Child has given the object a
			// RectTransform.
			SceneFields.Set(slide, "progressBarParent", (RectTransform)barParent.transform);
			SceneFields.Set(slide, "fileIDLabel", fileID);
			return slide;
		}

		/// <summary>
		/// One level tile: the button itself, thumbnail, frame, caption with its shadow, the blinking
		/// next-level marker and the skull slots.
		/// </summary>
		private static LevelButton BuildLevelButtonPrefab()
		{
			GameObject go = new GameObject("LevelButton");
			go.MarkAsPrefabStandIn();
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(64f, 30f);
			go.AddComponent<MenuEventTriggers>();
			go.AddComponent<ExposedButton>();
			LevelButton button = go.AddComponent<LevelButton>();

			Image background = MenuParts.AddImage(go.transform, "Background", new Vector2(64f, 30f), Vector2.zero);
			// UI siblings draw in order, so Frame covers Background, and the caption, added after
			// NameShadow, draws over it.
			Image frame = MenuParts.AddImage(go.transform, "Frame", new Vector2(64f, 30f), Vector2.zero);
			Image shadow = MenuParts.AddImage(go.transform, "NameShadow", new Vector2(64f, 10f), new Vector2(0f, -10f));
			Text caption = MenuParts.AddText(go.transform, "Caption", string.Empty, new Vector2(64f, 10f), new Vector2(0f, -10f));
			// Offset 40 left of the centre, past the 64-wide button's left edge at -32, and it
			// starts hidden.
			GameObject nextLevel = MenuParts.AddImage(go.transform, "NextLevel", new Vector2(8f, 8f), new Vector2(-40f, 0f)).gameObject;
			nextLevel.SetActive(false);
			// 48 wide, which is three 16-pixel slots side by side, and 8 above the button's
			// centre.
			GameObject skulls = MenuParts.Child(go.transform, "Skulls", new Vector2(16f * skullSlots, 16f), new Vector2(0f, 8f));
			// One blank sprite is shared by all six skull images.
			Sprite skullSprite = MenuParts.BlankSprite(16, 16);
			Image[] skullBgs = new Image[skullSlots];
			Image[] skullIcons = new Image[skullSlots];
			for (int i = 0; i < skullSlots; i++)
			{
				// Centres the row on the container: with 3 slots the offset is 16 × (i − 1),
				// giving x = −16, 0 and 16.
				Vector2 position = new Vector2(16f * (i - (skullSlots - 1) * 0.5f), 0f);
				skullBgs[i] = MenuParts.AddImage(skulls.transform, "SkullSlot" + i, new Vector2(16f, 16f), position);
				skullBgs[i].sprite = skullSprite;
				// Added after its background at the same position, so the icon draws on top.
				skullIcons[i] = MenuParts.AddImage(skulls.transform, "Skull" + i, new Vector2(16f, 16f), position);
				skullIcons[i].sprite = skullSprite;
			}

			SceneFields.Set(button, "levelBackground", background);
			SceneFields.Set(button, "caption", caption);
			SceneFields.Set(button, "nextLevel", nextLevel);
			SceneFields.Set(button, "frame", frame);
			SceneFields.Set(button, "levelNameShadow", shadow);
			SceneFields.Set(button, "notCompletedColor", new Color(0.5f, 0.5f, 0.5f));
			SceneFields.Set(button, "skullContainer", skulls);
			SceneFields.Set(button, "skullRect", (RectTransform)skulls.transform);
			SceneFields.Set(button, "skullBgs", skullBgs);
			SceneFields.Set(button, "skullIcons", skullIcons);
			return button;
		}

		/// <summary>
		/// The browser with its slide container, skull count and previous, next and back buttons,
		/// whose clicks call the browser as the scene's button events do.
		/// </summary>
		public static LevelBrowser Build(Transform page, HideoutSlide slidePrefab)
		{
			// The 150-high browser is offset 75 down, half its height.
			GameObject go = MenuParts.Child(page, "LevelBrowser", new Vector2(320f, 150f), new Vector2(0f, -75f));
			LevelBrowser browser = go.AddComponent<LevelBrowser>();
			Text skulls = MenuParts.AddText(go.transform, "Skulls", string.Empty, new Vector2(120f, 10f), new Vector2(0f, 70f));
			// The slide area matches the slide template's 240 by 150 size.
			GameObject slides = MenuParts.Child(go.transform, "Slides", new Vector2(240f, 150f), Vector2.zero);
			ExposedButton prev = MenuParts.AddButton(go.transform, "Prev", "<", new Vector2(12f, 12f), new Vector2(-140f, 0f));
			ExposedButton next = MenuParts.AddButton(go.transform, "Next", ">", new Vector2(12f, 12f), new Vector2(140f, 0f));
			ExposedButton exit = MenuParts.AddButton(go.transform, "Exit", "BACK", new Vector2(60f, 12f), new Vector2(0f, -70f));
			// Listeners are added at run time rather than stored in the scene, so they don't
			// appear among the button's persistent calls.
			prev.onClick.AddListener(browser.Prev);
			next.onClick.AddListener(browser.Next);
			exit.onClick.AddListener(browser.Back);

			SceneFields.Set(browser, "slideContainer", slides.transform);
			SceneFields.Set(browser, "slidePrefab", slidePrefab);
			SceneFields.Set(browser, "nextButton", next);
			SceneFields.Set(browser, "prevButton", prev);
			SceneFields.Set(browser, "exitButton", exit);
			SceneFields.Set(browser, "skulls", skulls);
			return browser;
		}
	}
}
