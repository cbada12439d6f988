/*
 * Builds and drives a nested runtime menu out of instantiated UI prefabs. One menu marked as top
 * holds every submenu under its inner transform, and static fields track that top menu and the one
 * on screen, so only one menu tree works at a time. Add* calls instantiate an item, set its
 * caption, hook its navigation events and stack it down the column. Activate hides the shown menu
 * and shows this one, and the next Update auto-selects a control and broadcasts OnMenuShow. Back,
 * called on the top menu, returns to the shown menu's parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using UnityShared.Input;
using UnityShared.Sound;

namespace UnityShared.Menu
{

	public class SubMenu : MonoBehaviour
	{
		/// <summary>
		/// Resources folder that every prefab in Awake and every name passed to LoadElement is
		/// resolved against.
		/// </summary>
		static string uiPrefabsPath = "Prefabs/Menu";

		/// <summary>
		/// Shared prefabs, loaded once by the first SubMenu to wake and reused by every menu after
		/// that.
		/// </summary>
		public static ExposedButton buttonPrefab = null;
		public static ExposedButton gamepadPrefab = null;
		public static ExposedButton checkboxPrefab = null;
		public static ExposedButton radioButtonPrefab = null;
		public static ToggleGroup radioGroupPrefab = null;
		public static Image labelPrefab = null;
		public static Image separatorPrefab = null;
		public static Image panelPrefab = null;
		public static ExposedButton valueSettingPrefab = null;

		/// <summary>
		/// When false, no menu reacts to the cancel input in Update.
		/// </summary>
		public static bool allowBackWithKey = true;

		/// <summary>
		/// Set by whichever SubMenu with isTop wakes last; Back and submenu parenting go through
		/// it.
		/// </summary>
		static SubMenu topLevel = null;
		/// <summary>
		/// The menu being shown; it is null until the first Activate.
		/// </summary>
		static SubMenu current = null;

		[Serializable]
		public class Style
		{
			public FMODAudioSource hoverSound;
			public FMODAudioSource actionSound;
			public bool captionsToUpper = true;
			public float space = 4.0f;

			/// <summary>
			/// Returns the text in upper case when captionsToUpper is set, otherwise unchanged.
			/// </summary>
			public string StylizeText(string text)
			{			
				return (captionsToUpper ? text.ToUpper() : text);
			}
		}

		[SerializeField]
		bool isTop;
		SubMenu higherLevel;
		public bool autoSelect = true;
		[SerializeField]
		Vector2 autoPositionPivot = new Vector2(0.5f, 1.0f);

		[SerializeField]
		Style style;
		[SerializeField]
		RectTransform insideTransform;

		ScrollRect scrollRect;

		Dictionary<string, Action> actions = new Dictionary<string, Action>();
		List<UIBehaviour> positionedElements = new List<UIBehaviour>();
		RectTransform lastAdded = null;
		Selectable lastSelected = null;

		const float soundsDelay = 0.05f;
		static float lastSoundTime = float.NegativeInfinity;
		public static float menuSoundsVolume = 1.0f;
		bool isPointerEvent = false;
		static Dictionary<string, SubMenu> submenus = new Dictionary<string, SubMenu>();
		[HideInInspector]
		public bool alwaysAutoSelectControl = false;

		public Style CurrentStyle
		{
			get
			{
				return this.style;
			}
		}
		
		void Awake()
		{
			if (buttonPrefab == null)
			{
				buttonPrefab = Resources.Load<ExposedButton>(uiPrefabsPath + "/Button");
				gamepadPrefab = Resources.Load<ExposedButton>(uiPrefabsPath + "/GamepadSetting");
				checkboxPrefab = Resources.Load<ExposedButton>(uiPrefabsPath + "/Checkbox");
				radioButtonPrefab = Resources.Load<ExposedButton>(uiPrefabsPath + "/RadioButton");
				radioGroupPrefab = Resources.Load<ToggleGroup>(uiPrefabsPath + "/RadioGroup");
				labelPrefab = Resources.Load<Image>(uiPrefabsPath + "/Label");
				panelPrefab = Resources.Load<Image>(uiPrefabsPath + "/Panel");
				valueSettingPrefab = Resources.Load<ExposedButton>(uiPrefabsPath + "/ValueSetting");
				separatorPrefab = Resources.Load<Image>(uiPrefabsPath + "/Separator");
			}

			scrollRect = GetComponent<ScrollRect>();
			if (isTop)
			{
				topLevel = this;
			}

			// Registered here so an action named "back" exists for the cancel key;
			// SetAction("back", ...) replaces it.
			actions["back"] = DefaultBackAction;
		}

		/// <summary>
		/// Goes back only when this menu's parent is set and is not the top menu, so a first-level
		/// submenu ignores the cancel key here.
		/// </summary>
		void DefaultBackAction()
		{
			if (higherLevel != topLevel && higherLevel != null)
			{
				topLevel.Back();
			}
		}

		public void SetParent(SubMenu parent)
		{
			higherLevel = parent;
		}

		/// <summary>
		/// On the first activation nothing is shown yet, so every SubMenu under the top menu's
		/// inner transform is hidden before this one is shown. Later activations hide only the menu
		/// that was current.
		/// </summary>
		public void Activate()
		{
			if (current != null)
			{
				current.gameObject.SetActive(false);
			}
			else
			{
				SubMenu[] submenus = topLevel.insideTransform.GetComponentsInChildren<SubMenu>();
				foreach (SubMenu submenu in submenus)
				{
					submenu.gameObject.SetActive(false);
				}
			}
			current = this;
			current.higherLevel = higherLevel;
			this.gameObject.SetActive(true);
			// Clearing the remembered control makes AutoSelectButton pick the first usable one
			// again instead of restoring the last choice.
			if (alwaysAutoSelectControl)
			{
				lastSelected = null;
				AutoSelectButton();
			}
			if (lastSelected != null)
			{
				lastSelected.SendMessage("ReselectFix", SendMessageOptions.DontRequireReceiver);
			}

			// Defers auto-selection and the OnMenuShow broadcast to the next Update.
			menuStartMessage = true;
		}

		/// <summary>
		/// Must be called on the top menu, or ValidateTop throws. When the shown menu has no
		/// parent, nothing happens.
		/// </summary>
		public void Back()
		{
			ValidateTop();
			if (current.higherLevel != null)
			{
				SubMenu tmp = current.higherLevel;
				tmp.Activate();
			}
		}

		bool menuStartMessage = false;

		void OnEnable()
		{
			menuStartMessage = true;
		}

		/// <summary>
		/// Restores the shown menu's remembered control if there is one. Otherwise it takes the
		/// first Selectable, in hierarchy order, whose own GameObject is active and which is
		/// interactable. If no control qualifies, nothing is selected.
		/// </summary>
		static void AutoSelectButton()
		{
			if (current.lastSelected == null)
			{
				Selectable[] elements = current.GetComponentsInChildren<Selectable>();
				current.lastSelected = null;
				for (int i = 0; i < elements.Length; ++i)
				{
					Selectable element = elements[i];
					if (element.gameObject.activeSelf && element.interactable)
					{
						current.lastSelected = element;
						break;
					}
				}
			}
			if (current.lastSelected != null)
			{
				current.lastSelected.Select();
			}
		}

		public Image AddSeparator(string text)
		{
			var separator = AddMenuItem(new MenuItemInfo()
			{
				element = labelPrefab,
				caption = text
			});
			return separator as Image;
		}

		public Image AddLabel(string text)
		{
			var separator = AddMenuItem(new MenuItemInfo()
			{
				element = labelPrefab,
				caption = text
			});
			return separator as Image;
		}

		/// <summary>
		/// Adds a separator with no caption, stacked like any other item.
		/// </summary>
		public UIBehaviour AddSeparator()
		{
			var separator = AddMenuItem(new MenuItemInfo()
			{
				element = separatorPrefab
			});
			return separator;
		}

		/// <summary>
		/// Loads a prefab by name from the menu folder, logging an error and returning null when it
		/// is missing.
		/// </summary>
		public static UIBehaviour LoadElement(string name)
		{
			var element = Resources.Load<UIBehaviour>(uiPrefabsPath + "/" + name);
			if (element == null)
			{
				Debug.LogError(name + " is null.");
				return null;
			}
			return element;
		}

		public ExposedButton AddButton(string caption, IMenuActionHandler actionHandler)
		{
			return AddButtonLike(null, buttonPrefab, caption, actionHandler);
		}

		/// <summary>
		/// The action is looked up when the button is created, so SetAction for that name must run
		/// first; an unknown name gives the callback a null action.
		/// </summary>
		public ExposedButton AddButton(string caption, string action)
		{
			return AddButton(caption, new MenuCallback(GetAction(action)));
		}

		public ExposedButton AddValueSetting(string caption, IMenuActionHandler actionHandler)
		{
			return AddButtonLike(null, valueSettingPrefab, caption, actionHandler);
		}

		public ExposedButton AddCheckbox(string caption, IMenuActionHandler actionHandler)
		{
			return AddButtonLike(null, checkboxPrefab, caption, actionHandler);
		}

		public ExposedButton AddCheckbox(string caption, string action)
		{
			return AddButtonLike(null, checkboxPrefab, caption, new MenuCallback(GetAction(action)));
		}

		public ExposedButton AddGamepadSetting(string caption, IMenuActionHandler actionHandler)
		{
			return AddButtonLike(null, gamepadPrefab, caption, actionHandler);
		}

		public ExposedButton AddGamepadSetting(string caption, string action)
		{
			return AddButtonLike(null, gamepadPrefab, caption, new MenuCallback(GetAction(action)));
		}

		public ExposedButton AddRadio(string caption, IMenuActionHandler actionHandler)
		{
			return AddButtonLike(null, radioButtonPrefab, caption, actionHandler);
		}

		public ExposedButton AddRadio(string caption, string action)
		{
			return AddButtonLike(null, radioButtonPrefab, caption, new MenuCallback(GetAction(action)));
		}

		/// <summary>
		/// A radio group is positioned at the origin and takes no vertical space. Its radio buttons
		/// are meant to be added with the group as their parent.
		/// </summary>
		public ToggleGroup AddRadioGroup()
		{
			return AddMenuItem(new MenuItemInfo()
			{
				element = radioGroupPrefab,
			}) as ToggleGroup;
		}

		ExposedButton AddButtonLike(UIBehaviour parent, ExposedButton prefab, string caption, IMenuActionHandler actionHandler)
		{
			var button = AddMenuItem(new MenuItemInfo()
			{
				element = prefab,
				caption = caption,
				actionHandler = actionHandler,
				parent = parent
			});
			return button as ExposedButton;
		}

		public SubMenu AddSubMenu(string name)
		{
			return AddSubMenu(name, new MenuItemInfo()
			{
				element = panelPrefab
			});
		}

		public SubMenu AddSubMenu(string name, Action<MenuItemInfo> setter)
		{
			var submenuInfo = new MenuItemInfo();
			setter(submenuInfo);
			return AddSubMenu(name, submenuInfo);
		}

		/// <summary>
		/// A submenu is not stacked. It is placed at the origin, shares this menu's Style object,
		/// and is reparented under the top menu's inner transform, so all submenus are siblings.
		/// Adding a second submenu with a name already registered destroys the earlier one.
		/// </summary>
		public SubMenu AddSubMenu(string name, MenuItemInfo menuItemInfo)
		{
			menuItemInfo.autoPosition = false;
			var subMenuUI = AddMenuItem(menuItemInfo);
			subMenuUI.transform.localPosition = Vector3.zero;

			SubMenu subMenu = subMenuUI.GetComponent<SubMenu>();
			subMenu.higherLevel = this;
			subMenu.style = style;
			subMenu.name = name;
			subMenu.transform.SetParent(topLevel.insideTransform, false);

			if (submenus.ContainsKey(name) && submenus[name] != null)
			{
				Destroy(submenus[name].gameObject);
			}
			submenus[name] = subMenu;

			return subMenu;
		}

		public UIBehaviour AddMenuItem(Action<MenuItemInfo> setter)
		{
			MenuItemInfo menuItemInfo = new MenuItemInfo();
			setter(menuItemInfo);
			return AddMenuItem(menuItemInfo);
		}

		public UIBehaviour AddMenuItem(MenuItemInfo menuItemInfo)
		{
			if (menuItemInfo.element == null)
			{
				Debug.LogError(this.name + ": '" + menuItemInfo.caption + "' is null");
			}

			// Items without a parent go under this menu's inner transform. SetParent with false
			// keeps the prefab's local position, rotation and scale.
			var element = Instantiate(menuItemInfo.element);

			if (menuItemInfo.parent == null)
			{
				element.transform.SetParent(insideTransform, false);
			}
			else
			{
				element.transform.SetParent(menuItemInfo.parent.transform, false);
			}

			// Only the first Text found under the item gets the styled caption; an item without a
			// Text keeps its prefab text.
			if (menuItemInfo.autoChangeText)
			{
				var captionText = element.GetComponentInChildren<Text>();
				if (captionText != null)
				{
					var caption = menuItemInfo.caption;
					captionText.text = style.StylizeText(caption);
				}
			}

			MenuEventTriggers eventTrigger = element.GetComponent<MenuEventTriggers>();

			// The handler is bound to the new element, and a MenuActionHandlerEvents component is
			// added that holds the same handler.
			if (menuItemInfo.actionHandler != null)
			{
				menuItemInfo.actionHandler.AttachTo(element);
				var actionHandlerEvents = element.gameObject.AddComponent<MenuActionHandlerEvents>();
				actionHandlerEvents.SetHandler(menuItemInfo.actionHandler);
			}

			// Selectable prefabs need a MenuEventTriggers component. Submit and pointer click both
			// run StandardOnSubmit, which plays the action sound and remembers the item.
			if (element is Selectable)
			{
				Selectable menuItem = element as Selectable;

				eventTrigger.onSubmit += AttachEvent(menuItem, StandardOnSubmit);
				eventTrigger.onPointerClick += AttachEvent(menuItem, StandardOnSubmit);
				eventTrigger.onSelect += AttachEvent(menuItem, StandardOnSelect);
				eventTrigger.onPointerEnter += AttachEvent(menuItem, StandardOnPointerEnter);
			}

			// Stacked items are also recorded so that RepositionAll can lay them out again later.
			if (menuItemInfo.autoPosition)
			{
				positionedElements.Add(element);
				PositionElements(element);
			}

			element.name = menuItemInfo.caption;

			return element;
		}

		public static void PlayActionSound()
		{
			PlayMenuSound(current.style.actionSound);
		}

		public void SetAction(string name, Action actionHandler)
		{
			actions[name] = actionHandler;
		}

		/// <summary>
		/// Returns null for a name that was never set.
		/// </summary>
		public Action GetAction(string name)
		{
			Action result;
			if (actions.TryGetValue(name, out result))
			{
				return result;
			}
			return null;
		}

		void StandardOnPointerClick(Selectable item, BaseEventData eventData)
		{
			PointerEventData pointerEventData = eventData as PointerEventData;
			if (pointerEventData.button == PointerEventData.InputButton.Left
				|| pointerEventData.button == PointerEventData.InputButton.Right)
			{
				StandardOnSubmit(item, eventData);
			}
		}

		void StandardOnSubmit(Selectable item, BaseEventData eventData)
		{
			PlayActionSound();
			lastSelected = item;
		}

		/// <summary>
		/// The flag is raised only while Select runs, so the select event it fires keeps the hover
		/// sound but skips the scroll used for keyboard or gamepad navigation.
		/// </summary>
		void StandardOnPointerEnter(Selectable item, BaseEventData eventData)
		{
			isPointerEvent = true;
			item.Select();
			isPointerEvent = false;
			lastSelected = item;
		}

		/// <summary>
		/// Scrolls so the selected item sits near the vertical middle of the screen. For example,
		/// with 3000 of content and a 1000 pixel screen, totalHeight is 2000. An item at y = -1500
		/// gives (2000 - 1500 + 500) / 2000 = 0.5, and an item at y = -500 gives 1, the top.
		/// </summary>
		void StandardOnSelect(Selectable item, BaseEventData eventData)
		{
			PlayMenuSound(current.style.hoverSound);

			if (!isPointerEvent && scrollRect != null)
			{
				float y = item.transform.localPosition.y;

				float height = Camera.main.pixelHeight;
				float totalHeight = GetTotalHeight();
				scrollRect.verticalNormalizedPosition = Mathf.Clamp01((totalHeight + y + height * 0.5f) / totalHeight);
			}
		}

		/// <summary>
		/// Wraps a per-item callback so the event trigger, which passes only the event data, also
		/// hands over the item it belongs to.
		/// </summary>
		Action<BaseEventData> AttachEvent<T>(T menuItem, Action<T, BaseEventData> callback) where T : UIBehaviour
		{
			return eventData => {
				callback(menuItem, eventData);
			};
		}

		/// <summary>
		/// Restarts stacking from the top. Inactive items are skipped: they keep their old position
		/// and take no space, so the active ones close the gap.
		/// </summary>
		public void RepositionAll()
		{
			lastAdded = null;

			for (int i = 0; i < positionedElements.Count; ++i)
			{
				UIBehaviour uiElement = positionedElements[i];
				if (uiElement.gameObject.activeSelf)
				{
					PositionElements(uiElement);
				}
			}
		}

		/// <summary>
		/// Places the item right under the previous stacked one, then grows the inner transform to
		/// fit it. For example, with the previous item at y = -40, 30 high and a space of 4, the
		/// new item goes to y = -74. The content height then becomes 74 plus the new item's height.
		/// </summary>
		void PositionElements(UIBehaviour uiElement)
		{
			RectTransform rt = uiElement.GetComponent<RectTransform>();
			rt.pivot = autoPositionPivot;

			// A radio group returns early, so it neither becomes the previous item nor changes the
			// content height.
			bool isGroup = uiElement is ToggleGroup;
			if (isGroup)
			{
				rt.localPosition = Vector3.zero;
				return;
			}
			else if (lastAdded != null)
			{
				rt.localPosition = lastAdded.localPosition + Vector3.down * (lastAdded.rect.height + style.space);
			}
			else
			{
				rt.localPosition = Vector3.zero;
			}
			lastAdded = rt;

			insideTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, -rt.localPosition.y + lastAdded.rect.height);
		}

		void Update()
		{
			if (menuStartMessage)
			{
				if (current != null)
				{
					if (current.autoSelect)
					{
						AutoSelectButton();
					}

					current.BroadcastMessage("OnMenuShow", SendMessageOptions.DontRequireReceiver);
				}
				menuStartMessage = false;
			}
			// Every active SubMenu checks the key in its own Update and runs its own "back"
			// action.
			if (allowBackWithKey)
			{
				if (GameInput.IsGroupDown(GameInput.menuCancel))
				{
					var backAction = GetAction("back");
					if (backAction != null)
					{
						backAction();
					}
				}
			}
		}

		/// <summary>
		/// The delay is static and uses unscaled time, so any two menu sounds, from any menu, play
		/// at least 0.05 s apart, even when the game is paused. A null or inactive source is
		/// ignored.
		/// </summary>
		public static void PlayMenuSound(FMODAudioSource sound)
		{
			if (sound != null && Time.unscaledTime > lastSoundTime + soundsDelay && sound.isActiveAndEnabled)
			{
				sound.PlayOneShot();
				lastSoundTime = Time.unscaledTime;
			}
		}

		/// <summary>
		/// The distance the content can scroll: the content height minus the screen height in
		/// pixels.
		/// </summary>
		float GetTotalHeight()
		{
			return insideTransform.rect.height - Camera.main.pixelHeight;
		}

		void ValidateTop()
		{
			if (!this.isTop)
			{
				throw new Exception("This SubMenu is not a top one.");
			}
		}
	}
}
