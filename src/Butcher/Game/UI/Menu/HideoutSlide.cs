/*
 * Builds and maintains one hideout's column of level buttons in the level browser. Setup creates a
 * button per configured level and wires click and submit to the browser's onLevelChoose. Each
 * enable recomputes completion from the save data. For a Steam Workshop hideout, it also polls
 * once per second, locking the buttons and showing subscription or download progress until the
 * item is usable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SteamworksWrapper;
using static SteamworksWrapper.Steam;
using System.Collections;
using UnityEngine.EventSystems;
using System;
using UnityShared.Menu;
using Butcher.Game;
using Butcher.Game.Level;

namespace Butcher.Game.UI.Menu
{
	public class HideoutSlide : MonoBehaviour
	{
		[SerializeField]
		Selectable hideoutNameButton;
		[SerializeField]
		Text hideoutNameText;
		[SerializeField]
		LevelButton levelButtonPrefab;
		[SerializeField]
		Transform buttonContainer;
		[SerializeField]
		GameObject inactiveLevel;
		[SerializeField]
		GameObject itemUnsubscribed;
		[SerializeField]
		GameObject itemDownloading;
		[SerializeField]
		RectTransform progressBar;
		[SerializeField]
		RectTransform progressBarParent;
		[SerializeField]
		Text fileIDLabel;

		[SerializeField]
		int distanceBetweenButtons = 34;

		WorkshopItem connectedItem;
		Coroutine workshopCoroutine;
		LevelBrowser parent;
		LevelButton lastSelected;
		CanvasGroup buttonContainerGroup;

		string key = string.Empty;
		string displayName = string.Empty;
		IGamePackage package = GamePackage.baseGame;
		bool alwaysCompleted;
		/// <summary>
		/// Set when the connected Workshop item was not installed at setup, so the poll can ask the
		/// browser to reload the item once it installs.
		/// </summary>
		bool needsLevelBrowserUpdate;

		Dictionary<string, LevelButton> levelNameToButton = new Dictionary<string, LevelButton>();
		LevelBrowser.LevelDisplayParameters[] savedParameters;

		public string HideoutName
		{
			get
			{
				return key;
			}
		}

		public string HideoutDisplayName
		{
			get
			{
				return displayName;
			}
		}

		public IGamePackage Package
		{
			get
			{
				return package;
			}
		}

		public WorkshopItem ConnectedItem
		{
			get
			{
				return connectedItem;
			}
		}

		public LevelBrowser.LevelDisplayParameters[] Levels
		{
			get
			{
				return savedParameters;
			}
		}


		public void Setup(LevelBrowser parent, LevelBrowser.HideoutConfig config)
		{
			buttonContainerGroup = buttonContainer.GetComponent<CanvasGroup>();

			displayName = hideoutNameText.text = config.hideoutDisplayName;
			key = config.hideoutName;
			package = config.package;
			alwaysCompleted = config.alwaysCompleted;
			if (Steam.IsInitialized)
			{
				connectedItem = config.connectedItem;
				if (connectedItem != null && (connectedItem.GetState() & WorkshopItemState.Installed) == 0)
				{
					needsLevelBrowserUpdate = true;
				}
			}
			this.parent = parent;
			parent.AttachStandardEvents(hideoutNameButton);

			// Buttons stack downward from the container origin: with the default spacing of 34,
			// the third button sits at y = -68.
			Vector2 position = Vector2.zero;

			savedParameters = config.levels;
			for (int i = 0; i < config.levels.Length; i++)
			{
				var levelParameters = config.levels[i];
				string levelName = levelParameters.levelName;
				string levelCaption = levelParameters.levelCaption;
				bool canSpeedrun = levelParameters.canSpeedrun;

				var obj = Instantiate(levelButtonPrefab);
				obj.transform.SetParent(buttonContainer, false);
				obj.transform.localPosition = position;

				obj.levelName = levelName;
				obj.package = package;
				obj.LoadThumbnail(levelName);
				obj.completedColor = config.completedColor;
				obj.SetCaption(levelCaption);
				parent.AttachStandardEvents(obj.GetComponent<ExposedButton>());

				// Only completed levels that the package actually has can be chosen, and choosing
				// records the button so SelectFirstButton can restore focus. Uncompleted levels
				// instead flash the inactive notice at the button's height.
				Action<BaseEventData> onClick = delegate(BaseEventData data)
				{
					if (obj.IsCompleted)
					{
						if (package.LevelExists(levelName))
						{
							if (parent.onLevelChoose != null)
							{
								lastSelected = obj;
								parent.onLevelChoose(package, key, levelName, canSpeedrun);
							}
						}
						else
						{
							Debug.LogError("Level doesn't exist: " + levelName);
						}
					}
					else
					{
						PlayInactive(obj.transform.localPosition);
					}
				};
				var triggers = obj.GetComponent<MenuEventTriggers>();
				triggers.onSubmit += onClick;
				triggers.onPointerClick += onClick;
				
				position.y -= distanceBetweenButtons;
				// A repeated level name overwrites the earlier entry, so only the last such button
				// is refreshed and looked up.
				levelNameToButton[levelName] = obj;
			}
		}


		public void PlayInactive(Vector3 position)
		{
			var localPosition = inactiveLevel.transform.localPosition;
			localPosition.y = position.y;
			inactiveLevel.transform.localPosition = localPosition;
			inactiveLevel.SetActive(true);
			// Cancelling first restarts the three-second hide timer when clicks come in quick
			// succession.
			CancelInvoke("HideInactive");
			Invoke("HideInactive", 3f);
		}


		void HideInactive()
		{
			inactiveLevel.SetActive(false);
		}


		void OnEnable()
		{
			inactiveLevel.SetActive(false);

			foreach (var levelButton in levelNameToButton)
			{
				var levelStats = SaveGame.saveData.GetLevelStats(package, levelButton.Key);
				// A level counts as completed when the hideout is always-completed, the whole game
				// is completed, or the save marks that level completed.
				levelButton.Value.IsCompleted = alwaysCompleted || SaveGame.saveData.isGameCompleted || levelStats.completed;
			}
			if (Steam.IsInitialized && connectedItem != null)
			{
				workshopCoroutine = StartCoroutine(ItemStatusRefresh());
			}
		}


		void OnDisable()
		{
			if (workshopCoroutine != null)
			{
				StopCoroutine(workshopCoroutine);
			}
		}


		IEnumerator ItemStatusRefresh()
		{
			var wait = new WaitForSeconds(1f);
			while (Steam.IsInitialized && connectedItem != null)
			{
				var state = connectedItem.GetState();
				UpdateItemDownloadState(state);
				yield return wait;
			}
		}


		void UpdateItemDownloadState(WorkshopItemState state)
		{
			// An unsubscribed item locks the buttons and shows the unsubscribed notice.
			if ((state & WorkshopItemState.Subscribed) == 0)
			{
				buttonContainerGroup.interactable = false;
				itemUnsubscribed.SetActive(true);
			}
			else
			{
				itemUnsubscribed.SetActive(false);
				if ((state & WorkshopItemState.NeedsUpdate) > 0)
				{
					connectedItem.Download();
				}
				// While downloading or pending, the bar width is the downloaded fraction of the
				// parent's width: 30 of 120 units over a 200-wide parent gives 50. Unreadable
				// progress uses 0 of 1, an empty bar.
				if ((state & WorkshopItemState.Downloading) > 0 || (state & WorkshopItemState.DownloadPending) > 0)
				{
					buttonContainerGroup.interactable = false;
					itemDownloading.SetActive(true);
					fileIDLabel.text = connectedItem.GetFileID().ToString();
					ulong downloaded, total;
					if (!connectedItem.TrackDownloadProgress(out downloaded, out total))
					{
						downloaded = 0;
						total = 1;
					}
					float fullWidth = progressBarParent.sizeDelta.x;
					progressBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fullWidth * (float)(downloaded / (double)total));
				}
				else
				{
					buttonContainerGroup.interactable = true;
					itemDownloading.SetActive(false);
				}
				// The browser reload runs once, on the first poll that sees the item installed
				// after it was missing at setup.
				if ((state & WorkshopItemState.Installed) > 0 && needsLevelBrowserUpdate)
				{
					parent.UpdateSteamWorkshopItem(connectedItem);
					needsLevelBrowserUpdate = false;
				}
			}
		}


		public bool ContainsLevel(string name)
		{
			return levelNameToButton.ContainsKey(name);
		}


		/// <summary>
		/// Marks every level not completed, then starts the blink on the named level if this
		/// hideout has it.
		/// </summary>
		public void BlinkLevel(string name)
		{
			LevelButton lb;
			foreach (var pair in levelNameToButton)
			{
				pair.Value.IsCompleted = false;
			}
			if (levelNameToButton.TryGetValue(name, out lb))
			{
				lb.BlinkNextLevel();
			}
		}


		/// <summary>
		/// Returns focus to the last chosen level once, falling back to the hideout name button.
		/// </summary>
		public void SelectFirstButton()
		{
			if (lastSelected != null)
			{
				lastSelected.Select();
				lastSelected = null;
			}
			else
			{
				hideoutNameButton.Select();
			}
		}
	}
}
