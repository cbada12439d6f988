/*
 * Builds the rest of the menu canvas. Each Build method makes a tree of UI objects with MenuParts,
 * adds the component that drives it, hands that component its parts by field name through
 * SceneFields.Set and returns it. Leaderboard, SkullTrophies and ControlsSlider go through
 * PageWidget, so they are placed from the top centre of their page. The prompt panels and the
 * unlock popup are returned already inactive, and templates such as the histogram bar and the
 * skull are made without a parent. BuildSaveSlots returns nothing: it fills the given page and
 * links its back button to the SubMenu it receives.
 */
using Butcher.Game;
using Butcher.Game.UI.Menu;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Menu;

namespace Butcher.Start
{
	/// <summary>
	/// The menu canvas's children besides the level browser: save slots, leaderboard, skull
	/// trophies, controls help, FPS warning and the prompt panels.
	/// </summary>
	public static class MenuPanels
	{
		/// <summary>
		/// Height of one save slot; it also spaces the slots and places the back button below them.
		/// </summary>
		private const float slotHeight = 30f;
		/// <summary>
		/// Number of friend rows, and so the length of the FriendConfig array.
		/// </summary>
		private const int friendRows = 3;

		/// <summary>
		/// A widget that the menu script shows inside a page: placed from the top of the page, which
		/// grows downwards as entries are added.
		/// </summary>
		private static GameObject PageWidget(Transform parent, string name, Vector2 size, Vector2 position)
		{
			GameObject go = MenuParts.Child(parent, name, size, Vector2.zero);
			RectTransform rect = (RectTransform)go.transform;
			// With both anchors at the parent's top centre, the anchored position counts from that
			// edge. For example, the Leaderboard's (80, −70) puts its centre 80 right of the
			// middle and 70 below the top.
			rect.anchorMin = new Vector2(0.5f, 1f);
			rect.anchorMax = new Vector2(0.5f, 1f);
			rect.anchoredPosition = position;
			return go;
		}

		/// <summary>
		/// One SaveButton per save slot, and a back button that goes back from the page.
		/// </summary>
		public static void BuildSaveSlots(Transform page, SubMenu top)
		{
			// Slot indices start at 0 while object names start at Save1, so slot 0 is named Save1.
			for (int slot = 0; slot < SaveGame.MaxSaves; slot++)
			{
				// The y offset −30 × (slot + 0.5) centres each slot half a height down. Slot 0
				// sits at −15 and slot 1 at −45, so the 30-high slots touch without a gap.
				GameObject go = MenuParts.Child(page, "Save" + (slot + 1), new Vector2(200f, slotHeight), new Vector2(0f, -slotHeight * (slot + 0.5f)));
				ExposedButton button = MenuParts.MakeButton(go, string.Empty);
				Text saveName = button.GetComponentInChildren<Text>(true);
				// The save name moves 8 up, above the Empty and Loaded lines set 4 below the
				// centre.
				saveName.rectTransform.anchoredPosition = new Vector2(0f, 8f);
				GameObject empty = MenuParts.AddText(go.transform, "Empty", "EMPTY", new Vector2(200f, 10f), new Vector2(0f, -4f)).gameObject;
				GameObject loaded = MenuParts.Child(go.transform, "Loaded", new Vector2(200f, 10f), new Vector2(0f, -4f));
				Text completed = MenuParts.AddText(loaded.transform, "Completed", string.Empty, new Vector2(60f, 10f), new Vector2(-70f, 0f));
				Text difficulty = MenuParts.AddText(loaded.transform, "Difficulty", string.Empty, new Vector2(80f, 10f), Vector2.zero);
				Text skulls = MenuParts.AddText(loaded.transform, "Skulls", string.Empty, new Vector2(60f, 10f), new Vector2(70f, 0f));
				// Added last and as large as the slot, so it draws over every other part of the
				// slot.
				GameObject selected = MenuParts.AddImage(go.transform, "Selected", new Vector2(200f, slotHeight), Vector2.zero).gameObject;

				SaveButton saveButton = go.AddComponent<SaveButton>();
				// The slot index is a public field and is set directly; the other references go by
				// name.
				saveButton.slot = slot;
				SceneFields.Set(saveButton, "empty", empty);
				SceneFields.Set(saveButton, "loaded", loaded);
				SceneFields.Set(saveButton, "selected", selected);
				SceneFields.Set(saveButton, "completed", completed);
				SceneFields.Set(saveButton, "difficulty", difficulty);
				SceneFields.Set(saveButton, "skulls", skulls);
				SceneFields.Set(saveButton, "saveName", saveName);
			}
			// Placed 10 below the last slot's bottom edge: with 3 slots that is −30 × 3 − 10 =
			// −100.
			ExposedButton back = MenuParts.AddButton(page, "Back", "BACK", new Vector2(200f, 12f), new Vector2(0f, -slotHeight * SaveGame.MaxSaves - 10f));
			back.onClick.AddListener(top.Back);
		}

		public static Leaderboard BuildLeaderboard(Transform parent)
		{
			// Placed 80 right of the page's middle and 70 below its top.
			GameObject go = PageWidget(parent, "Leaderboard", new Vector2(160f, 120f), new Vector2(80f, -70f));
			// At y 55 within the 120-high board, the 10-high line ends right at the board's top
			// edge at 60.
			Text levelText = MenuParts.AddText(go.transform, "Level", string.Empty, new Vector2(160f, 10f), new Vector2(0f, 55f));
			// Loading, Error and Normal overlap at the centre, and the component is given all
			// three.
			GameObject loading = MenuParts.AddText(go.transform, "Loading", "LOADING", new Vector2(160f, 10f), Vector2.zero).gameObject;
			GameObject error = MenuParts.Child(go.transform, "Error", new Vector2(160f, 10f), Vector2.zero);
			Text errorText = MenuParts.AddText(error.transform, "Message", string.Empty, new Vector2(160f, 10f), Vector2.zero);
			GameObject normal = MenuParts.Child(go.transform, "Normal", new Vector2(160f, 100f), new Vector2(0f, -5f));

			GameObject scorePresent = MenuParts.Child(normal.transform, "ScorePresent", new Vector2(160f, 20f), new Vector2(0f, 38f));
			Text percentile = MenuParts.AddText(scorePresent.transform, "Percentile", string.Empty, new Vector2(60f, 10f), new Vector2(-40f, 0f));
			Text ownScore = MenuParts.AddText(scorePresent.transform, "OwnScore", string.Empty, new Vector2(60f, 10f), new Vector2(40f, 0f));
			// Four rank images sit at one spot left of the score. Each later one draws over the
			// ones before, and they are handed over as rank0 to rank3.
			GameObject[] ranks = new GameObject[4];
			for (int i = 0; i < ranks.Length; i++)
			{
				ranks[i] = MenuParts.AddImage(scorePresent.transform, "Rank" + i, new Vector2(10f, 10f), new Vector2(-70f, 0f)).gameObject;
			}
			GameObject noScoreYet = MenuParts.AddText(normal.transform, "NoScoreYet", "NO SCORE YET", new Vector2(160f, 10f), new Vector2(0f, 38f)).gameObject;

			GameObject distributionScreen = MenuParts.Child(normal.transform, "DistributionScreen", new Vector2(160f, 70f), new Vector2(0f, -10f));
			GameObject distribution = MenuParts.Child(distributionScreen.transform, "Distribution", new Vector2(150f, 60f), Vector2.zero);
			RectTransform histogram = (RectTransform)MenuParts.Child(distribution.transform, "Histogram", new Vector2(150f, 40f), Vector2.zero).transform;
			// Four one-wide markers 40 high, the histogram's full height, all starting at the
			// distribution's centre.
			Transform youLine = MenuParts.AddImage(distribution.transform, "YouLine", new Vector2(1f, 40f), Vector2.zero).transform;
			Transform lowLine = MenuParts.AddImage(distribution.transform, "LowLine", new Vector2(1f, 40f), Vector2.zero).transform;
			Transform midLine = MenuParts.AddImage(distribution.transform, "MidLine", new Vector2(1f, 40f), Vector2.zero).transform;
			Transform highLine = MenuParts.AddImage(distribution.transform, "HighLine", new Vector2(1f, 40f), Vector2.zero).transform;
			// Each label sits 24 below its line's centre. The 40-high line reaches 20 down and the
			// label is 8 high, so the label's top lands 20 down, touching the line's end.
			Text lowLabel = MenuParts.AddText(lowLine, "Label", "50%", new Vector2(20f, 8f), new Vector2(0f, -24f));
			Text midLabel = MenuParts.AddText(midLine, "Label", "70%", new Vector2(20f, 8f), new Vector2(0f, -24f));
			Text highLabel = MenuParts.AddText(highLine, "Label", "90%", new Vector2(20f, 8f), new Vector2(0f, -24f));
			GameObject notEnoughData = MenuParts.AddText(distributionScreen.transform, "NotEnoughData", "NOT ENOUGH DATA", new Vector2(160f, 10f), Vector2.zero).gameObject;

			// The bar template has no parent and is 2 wide and 0 high; the leaderboard gets its
			// Image, not the object.
			GameObject barPrefab = new GameObject("HistogramBar");
			barPrefab.MarkAsPrefabStandIn();
			barPrefab.AddComponent<RectTransform>().sizeDelta = new Vector2(2f, 0f);
			Image bar = barPrefab.AddComponent<Image>();

			GameObject friendsScreen = MenuParts.Child(normal.transform, "FriendHighScores", new Vector2(160f, 70f), new Vector2(0f, -10f));
			Leaderboard.FriendConfig[] friends = new Leaderboard.FriendConfig[friendRows];
			for (int i = 0; i < friendRows; i++)
			{
				// Rows step 12 down from y 20, giving 20, 8 and −4 for three rows and leaving 2
				// between the 10-high lines.
				GameObject row = MenuParts.Child(friendsScreen.transform, "Friend" + i, new Vector2(160f, 10f), new Vector2(0f, 20f - 12f * i));
				// Each FriendConfig holds the three texts of one row.
				friends[i] = new Leaderboard.FriendConfig
				{
					steamId = MenuParts.AddText(row.transform, "SteamId", string.Empty, new Vector2(40f, 10f), new Vector2(-60f, 0f)),
					nickname = MenuParts.AddText(row.transform, "Nickname", string.Empty, new Vector2(70f, 10f), Vector2.zero),
					timeMs = MenuParts.AddText(row.transform, "Time", string.Empty, new Vector2(40f, 10f), new Vector2(60f, 0f)),
				};
			}

			// The Leaderboard component is added only after all its parts exist.
			Leaderboard leaderboard = go.AddComponent<Leaderboard>();
			SceneFields.Set(leaderboard, "defaultNickname", string.Empty);
			SceneFields.Set(leaderboard, "defaultTime", "-");
			SceneFields.Set(leaderboard, "defaultPlace", "-");
			SceneFields.Set(leaderboard, "errorText", errorText);
			SceneFields.Set(leaderboard, "loading", loading);
			SceneFields.Set(leaderboard, "normal", normal);
			SceneFields.Set(leaderboard, "error", error);
			SceneFields.Set(leaderboard, "scorePresent", scorePresent);
			SceneFields.Set(leaderboard, "noScoreYet", noScoreYet);
			SceneFields.Set(leaderboard, "percentile", percentile);
			SceneFields.Set(leaderboard, "ownScore", ownScore);
			SceneFields.Set(leaderboard, "levelText", levelText);
			SceneFields.Set(leaderboard, "lowLabel", lowLabel);
			SceneFields.Set(leaderboard, "midLabel", midLabel);
			SceneFields.Set(leaderboard, "highLabel", highLabel);
			SceneFields.Set(leaderboard, "youLine", youLine);
			SceneFields.Set(leaderboard, "lowLine", lowLine);
			SceneFields.Set(leaderboard, "midLine", midLine);
			SceneFields.Set(leaderboard, "highLine", highLine);
			SceneFields.Set(leaderboard, "histogramContainer", histogram);
			SceneFields.Set(leaderboard, "histogramBar", bar);
			// Color32 converts to Color by dividing each channel by 255, so this red is about
			// (0.78, 0.16, 0.16, 1).
			SceneFields.Set(leaderboard, "highColor", (Color)new Color32(200, 40, 40, 255));
			// Indices 0 to 3 match the four rank images made above.
			SceneFields.Set(leaderboard, "rank0", ranks[0]);
			SceneFields.Set(leaderboard, "rank1", ranks[1]);
			SceneFields.Set(leaderboard, "rank2", ranks[2]);
			SceneFields.Set(leaderboard, "rank3", ranks[3]);
			SceneFields.Set(leaderboard, "distribution", distribution);
			SceneFields.Set(leaderboard, "notEnoughData", notEnoughData);
			SceneFields.Set(leaderboard, "distributionScreen", distributionScreen);
			SceneFields.Set(leaderboard, "friendHighScoresScreen", friendsScreen);
			SceneFields.Set(leaderboard, "friends", friends);
			return leaderboard;
		}

		/// <summary>
		/// Two chains of skull images, for skulls 0-17 and 18-34.
		/// </summary>
		public static SkullTrophies BuildSkullTrophies(Transform parent)
		{
			// 320 by 180, with its centre 78 below the page's top.
			GameObject go = PageWidget(parent, "SkullTrophies", new Vector2(320f, 180f), new Vector2(0f, -78f));
			GameObject skullPrefab = new GameObject("Skull");
			skullPrefab.MarkAsPrefabStandIn();
			skullPrefab.AddComponent<RectTransform>().sizeDelta = new Vector2(16f, 16f);
			Image skullImage = skullPrefab.AddComponent<Image>();
			Sprite skullSprite = MenuParts.BlankSprite(16, 16);

			// Integer division rounds up for an odd count, so the first chain takes the extra
			// skull. With 35 skulls, half is 18: chain 0 gets from 0 and to 18, and chain 1 gets
			// from 18 and to 35.
			int half = (SkullTrophies.maxSkulls + 1) / 2;
			SkullChain[] chains = new SkullChain[2];
			for (int i = 0; i < chains.Length; i++)
			{
				// The two chains stand mirrored, 140 on either side of the centre.
				GameObject chainObject = MenuParts.Child(go.transform, "Chain" + i, new Vector2(32f, 180f), new Vector2(i == 0 ? -140f : 140f, -90f));
				// The 4 by 16 chain image matches the initialHeight of 16 given below.
				RectTransform chain = (RectTransform)MenuParts.AddImage(chainObject.transform, "Chain", new Vector2(4f, 16f), Vector2.zero).transform;
				GameObject skulls = MenuParts.Child(chainObject.transform, "Skulls", new Vector2(32f, 180f), Vector2.zero);
				SkullChain skullChain = chainObject.AddComponent<SkullChain>();
				SceneFields.Set(skullChain, "from", i * half);
				SceneFields.Set(skullChain, "to", i == 0 ? half : SkullTrophies.maxSkulls);
				SceneFields.Set(skullChain, "initialHeight", 16);
				SceneFields.Set(skullChain, "chain", chain);
				// The template's Image is passed, not its GameObject.
				SceneFields.Set(skullChain, "skullPrefab", skullImage);
				SceneFields.Set(skullChain, "skullContainer", skulls.transform);
				// There is a single variant, so every skull uses the same blank sprite.
				SceneFields.Set(skullChain, "skullVariants", new Sprite[] { skullSprite });
				chains[i] = skullChain;
			}
			SkullTrophies trophies = go.AddComponent<SkullTrophies>();
			SceneFields.Set(trophies, "chains", chains);
			return trophies;
		}

		/// <summary>
		/// The controls help pictures: keyboard and gamepad.
		/// </summary>
		public static ControlsSlider BuildControlsSlider(Transform parent)
		{
			// Placed 100 right of the page's middle and 60 below its top.
			GameObject go = PageWidget(parent, "ControlsSlider", new Vector2(120f, 80f), new Vector2(100f, -60f));
			GameObject keyboard = MenuParts.AddImage(go.transform, "Keyboard", new Vector2(120f, 80f), Vector2.zero).gameObject;
			// Both pages start active; as the later sibling, Gamepad draws over Keyboard at the
			// same place.
			GameObject gamepad = MenuParts.AddImage(go.transform, "Gamepad", new Vector2(120f, 80f), Vector2.zero).gameObject;
			ControlsSlider slider = go.AddComponent<ControlsSlider>();
			SceneFields.Set(slider, "pages", new GameObject[] { keyboard, gamepad });
			return slider;
		}

		/// <summary>
		/// Shown by itself (Image enabled) when the frame rate stays low; always in the menu.
		/// </summary>
		public static LowFPSWarning BuildLowFPSWarning(Transform parent)
		{
			GameObject go = MenuParts.Child(parent, "LowFPSWarning", new Vector2(80f, 12f), new Vector2(110f, 80f));
			Image image = go.AddComponent<Image>();
			// The image starts disabled and the message inactive, and the warning is given both.
			image.enabled = false;
			GameObject message = MenuParts.AddText(go.transform, "Message", "LOW FPS", new Vector2(80f, 12f), Vector2.zero).gameObject;
			message.SetActive(false);
			LowFPSWarning warning = go.AddComponent<LowFPSWarning>();
			SceneFields.Set(warning, "messageText", message);
			SceneFields.Set(warning, "ownImage", image);
			return warning;
		}

		public static ProbeKeyPanel BuildProbeKeyPanel(Transform parent)
		{
			GameObject go = MenuParts.Child(parent, "ProbeKeyPanel", new Vector2(200f, 60f), Vector2.zero);
			go.AddComponent<Image>();
			Text actionName = MenuParts.AddText(go.transform, "Action", string.Empty, new Vector2(200f, 12f), new Vector2(0f, 12f));
			Text combination = MenuParts.AddText(go.transform, "Combination", string.Empty, new Vector2(200f, 12f), new Vector2(0f, -12f));
			ProbeKeyPanel panel = go.AddComponent<ProbeKeyPanel>();
			SceneFields.Set(panel, "actionName", actionName);
			SceneFields.Set(panel, "combinationText", combination);
			// Deactivated only after its component and references are set.
			go.SetActive(false);
			return panel;
		}

		public static JoystickDetectPanel BuildJoystickDetectPanel(Transform parent)
		{
			GameObject go = MenuParts.Child(parent, "JoystickDetectPanel", new Vector2(200f, 60f), Vector2.zero);
			go.AddComponent<Image>();
			Text joystickName = MenuParts.AddText(go.transform, "Joystick", string.Empty, new Vector2(200f, 12f), new Vector2(0f, 12f));
			// The confirmation text is fixed, unlike the joystick name, which starts empty.
			Text confirmation = MenuParts.AddText(go.transform, "Confirmation", "PRESS RETURN TO CONFIRM", new Vector2(200f, 12f), new Vector2(0f, -12f));
			JoystickDetectPanel panel = go.AddComponent<JoystickDetectPanel>();
			SceneFields.Set(panel, "joystickName", joystickName);
			SceneFields.Set(panel, "confirmation", confirmation);
			go.SetActive(false);
			return panel;
		}

		/// <summary>
		/// The popup GameManager shows once 20 skulls unlock the secret difficulty
		/// (GameManager.skullsUnlockPopup).
		/// </summary>
		public static GameObject BuildSkullsUnlockPopup(Transform parent)
		{
			// Unlike the other methods, this returns the popup's GameObject, which has no
			// component beyond its Image.
			GameObject go = MenuParts.Child(parent, "SkullsUnlockPopup", new Vector2(200f, 60f), Vector2.zero);
			go.AddComponent<Image>();
			MenuParts.AddText(go.transform, "Message", "IMPOSSIBLE DIFFICULTY UNLOCKED", new Vector2(200f, 12f), Vector2.zero);
			go.SetActive(false);
			return go;
		}
	}
}
