// Stand-in for the pointer half of Unity's standalone input module (Unity is not available here): finds the
// UI graphic under the mouse and sends pointer enter, exit, down, up and click; plus the stand-in-only UIStandIn
// calls for the typed `click` and `dump` commands.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	internal static class UIPointerStandIn
	{
		private const int ButtonCount = 3;

		private static readonly List<GameObject> entered = new List<GameObject>();
		private static readonly GameObject[] pressed = new GameObject[ButtonCount];
		private static Vector3 lastMouse;
		private static bool mouseSeen;

		/// <summary>
		/// Runs when the mouse has moved or a mouse button went down or up this frame: hover changes,
		/// then presses and releases of the left, right and middle buttons over what the mouse is on.
		/// </summary>
		internal static void ProcessMouse(EventSystem system)
		{
			Vector3 mouse = Input.mousePosition;
			bool moved = !mouseSeen || mouse != lastMouse;
			mouseSeen = true;
			lastMouse = mouse;
			bool edge = false;
			for (int b = 0; b < ButtonCount; b++)
			{
				edge |= Input.GetMouseButtonDown(b) || Input.GetMouseButtonUp(b);
			}
			if (!moved && !edge)
			{
				return;
			}
			Vector2 position = new Vector2(mouse.x, mouse.y);
			GameObject hit = Raycast(position);
			UpdateHover(system, hit);
			for (int b = 0; b < ButtonCount; b++)
			{
				if (Input.GetMouseButtonDown(b))
				{
					Press(system, hit, b);
				}
				if (Input.GetMouseButtonUp(b))
				{
					Release(system, hit, b);
				}
			}
		}

		/// <summary>A left click on the object, as the mouse resting on it would give.</summary>
		internal static void Click(GameObject target)
		{
			EventSystem system = EventSystem.current;
			UpdateHover(system, target);
			Press(system, target, 0);
			Release(system, target, 0);
		}

		private static PointerEventData Data(EventSystem system, int button)
		{
			PointerEventData data = new PointerEventData(system);
			data.button = (PointerEventData.InputButton)button;
			return data;
		}

		/// <summary>Exit to the objects the pointer left, enter to those it is now over (the hit and its parents).</summary>
		private static void UpdateHover(EventSystem system, GameObject hit)
		{
			List<GameObject> chain = new List<GameObject>();
			for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent)
			{
				chain.Add(t.gameObject);
			}
			PointerEventData data = Data(system, 0);
			foreach (GameObject go in entered.ToArray())
			{
				if (go != null && !chain.Contains(go))
				{
					UIEventDispatch.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
				}
			}
			foreach (GameObject go in chain)
			{
				if (!entered.Contains(go))
				{
					UIEventDispatch.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
				}
			}
			entered.Clear();
			entered.AddRange(chain);
		}

		private static void Press(EventSystem system, GameObject hit, int button)
		{
			PointerEventData data = Data(system, button);
			// Pressing outside the selected object's handler clears the selection.
			if (system != null && UIEventDispatch.HandlerObject<ISelectHandler>(hit) != system.currentSelectedGameObject)
			{
				system.SetSelectedGameObject(null, data);
			}
			GameObject down = UIEventDispatch.HandlerObject<IPointerDownHandler>(hit);
			if (down != null)
			{
				UIEventDispatch.Execute<IPointerDownHandler>(down, h => h.OnPointerDown(data));
			}
			pressed[button] = down != null ? down : UIEventDispatch.HandlerObject<IPointerClickHandler>(hit);
		}

		/// <summary>Up goes to the pressed object; a click only when released over the same click handler.</summary>
		private static void Release(EventSystem system, GameObject hit, int button)
		{
			PointerEventData data = Data(system, button);
			GameObject press = pressed[button];
			pressed[button] = null;
			if (press == null)
			{
				return;
			}
			UIEventDispatch.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
			if (press == UIEventDispatch.HandlerObject<IPointerClickHandler>(hit))
			{
				UIEventDispatch.Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
			}
		}

		/// <summary>
		/// The topmost (last in hierarchy order) active raycast-target graphic under the position, on a
		/// canvas whose GraphicRaycaster is enabled.
		/// </summary>
		private static GameObject Raycast(Vector2 position)
		{
			GameObject result = null;
			foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
			{
				if (!canvas.isActiveAndEnabled)
				{
					continue;
				}
				GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
				if (raycaster == null || !raycaster.isActiveAndEnabled)
				{
					continue;
				}
				Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>();
				for (int i = graphics.Length - 1; i >= 0; i--)
				{
					Graphic g = graphics[i];
					if (!g.isActiveAndEnabled || !g.raycastTarget || g.GetComponentInParent<Canvas>() != canvas)
					{
						continue;
					}
					Rect screen;
					if (ScreenRect(g.rectTransform, canvas, out screen) && screen.Contains(position))
					{
						result = g.gameObject;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>The screen rectangle the rect covers: overlay canvases are in screen pixels, others go through their camera.</summary>
		private static bool ScreenRect(RectTransform rt, Canvas canvas, out Rect screen)
		{
			screen = new Rect();
			if (rt == null)
			{
				return false;
			}
			Camera camera = null;
			if (canvas.renderMode != RenderMode.ScreenSpaceOverlay)
			{
				camera = canvas.worldCamera;
				if (camera == null && canvas.renderMode == RenderMode.WorldSpace)
				{
					camera = Camera.main;
				}
			}
			Rect r = rt.rect;
			float xMin = float.PositiveInfinity, yMin = float.PositiveInfinity;
			float xMax = float.NegativeInfinity, yMax = float.NegativeInfinity;
			for (int i = 0; i < 4; i++)
			{
				Vector3 local = new Vector3(i < 2 ? r.xMin : r.xMax, (i % 2) == 0 ? r.yMin : r.yMax, 0f);
				Vector3 p = rt.TransformPoint(local);
				if (camera != null)
				{
					p = camera.WorldToScreenPoint(p);
				}
				xMin = Mathf.Min(xMin, p.x);
				yMin = Mathf.Min(yMin, p.y);
				xMax = Mathf.Max(xMax, p.x);
				yMax = Mathf.Max(yMax, p.y);
			}
			screen = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
			return true;
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public static class UIStandIn
	{
		/// <summary>
		/// Stand-in only, for the typed `click TEXT` command: finds an active, interactable Button or
		/// Toggle with an active child Text showing the text (exactly, else ignoring case and outer
		/// spaces) and clicks it with the left button as the mouse would. False when there is none.
		/// </summary>
		public static bool ClickButtonWithText(string text)
		{
			Selectable target = FindClickable(text, StringComparison.Ordinal);
			if (target == null)
			{
				target = FindClickable(text.Trim(), StringComparison.OrdinalIgnoreCase);
			}
			if (target == null)
			{
				return false;
			}
			EventSystems.UIPointerStandIn.Click(target.gameObject);
			return true;
		}

		/// <summary>
		/// Stand-in only, for `dump`: the non-empty texts of active, enabled Text components whose canvases
		/// (all of them up the hierarchy) are enabled, in hierarchy order.
		/// </summary>
		public static IReadOnlyList<string> VisibleTextsStandIn()
		{
			return Visible<Text>(label => label.text);
		}

		/// <summary>
		/// Stand-in only, for `dump`: the names of the sprites that active, enabled Images show, as
		/// VisibleTextsStandIn finds texts; unnamed sprites are left out.
		/// </summary>
		public static IReadOnlyList<string> VisibleImagesStandIn()
		{
			return Visible<Image>(image => image.sprite != null ? image.sprite.name : string.Empty);
		}

		private static List<string> Visible<T>(Func<T, string> shown) where T : Graphic
		{
			List<string> texts = new List<string>();
			foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
			{
				if (canvas.transform.parent != null && canvas.transform.parent.GetComponentInParent<Canvas>() != null)
				{
					continue;
				}
				foreach (T graphic in canvas.GetComponentsInChildren<T>())
				{
					string text = shown(graphic);
					if (graphic.isActiveAndEnabled && text.Length > 0 && CanvasesEnabled(graphic.transform))
					{
						texts.Add(text);
					}
				}
			}
			return texts;
		}

		/// <summary>Stand-in only, for `dump`: the selected object's name and the text it shows, or null when nothing is selected.</summary>
		public static string SelectedStandIn()
		{
			EventSystem system = EventSystem.current;
			GameObject selected = system != null ? system.currentSelectedGameObject : null;
			if (selected == null)
			{
				return null;
			}
			Text label = selected.GetComponentInChildren<Text>();
			return label != null && label.text.Length > 0 ? selected.name + " \"" + label.text + "\"" : selected.name;
		}

		private static bool CanvasesEnabled(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				Canvas canvas = t.GetComponent<Canvas>();
				if (canvas != null && !canvas.enabled)
				{
					return false;
				}
			}
			return true;
		}

		private static Selectable FindClickable(string text, StringComparison comparison)
		{
			foreach (Selectable s in Object.FindObjectsOfType<Selectable>())
			{
				if (!(s is Button || s is Toggle) || !s.isActiveAndEnabled || !s.IsInteractable())
				{
					continue;
				}
				foreach (Text label in s.GetComponentsInChildren<Text>())
				{
					string shown = comparison == StringComparison.Ordinal ? label.text : label.text.Trim();
					if (label.isActiveAndEnabled && string.Equals(shown, text, comparison))
					{
						return s;
					}
				}
			}
			return null;
		}
	}
}
