// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, ToggleGroup and ScrollRect (Unity is not
// available here): selection, automatic navigation to the nearest neighbour, clicks, submit, toggling and
// scrolling, with a colour tint on the target graphic for the selection state.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour,
		IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
		ISelectHandler, IDeselectHandler
	{
		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Disabled
		}

		/// <summary>Tints of the colour transition and its fade time.</summary>
		private static readonly Color NormalTint = new Color(1f, 1f, 1f, 1f);
		private static readonly Color HighlightedTint = new Color(0.96f, 0.96f, 0.96f, 1f);
		private static readonly Color PressedTint = new Color(0.78f, 0.78f, 0.78f, 1f);
		private static readonly Color DisabledTint = new Color(0.78f, 0.78f, 0.78f, 0.5f);
		private const float TintFadeDuration = 0.1f;

		[SerializeField]
		private bool m_Interactable = true;

		[SerializeField]
		private Graphic m_TargetGraphic;

		private bool isPointerInside;
		private bool isPointerDown;
		private bool hasSelection;

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
				UpdateState(false);
			}
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		/// <summary>Interactable, and no CanvasGroup above it (itself included) forbids interaction.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
					{
						return false;
					}
				}
			}
			return true;
		}

		public virtual void Select()
		{
			EventSystem system = EventSystem.current;
			if (system == null || system.alreadySelecting)
			{
				return;
			}
			system.SetSelectedGameObject(gameObject);
		}

		public virtual Selectable FindSelectableOnLeft()
		{
			return FindSelectable(Vector3.left);
		}

		public virtual Selectable FindSelectableOnRight()
		{
			return FindSelectable(Vector3.right);
		}

		public virtual Selectable FindSelectableOnUp()
		{
			return FindSelectable(Vector3.up);
		}

		public virtual Selectable FindSelectableOnDown()
		{
			return FindSelectable(Vector3.down);
		}

		/// <summary>
		/// The active interactable Selectable that lies beyond this one's edge in the local direction,
		/// scored by how far along the direction its centre lies over its squared distance, so near and
		/// straight ahead wins.
		/// </summary>
		public Selectable FindSelectable(Vector3 localDirection)
		{
			Vector3 direction = (transform.rotation * localDirection).normalized;
			Vector3 origin = transform.TransformPoint(EdgePoint(this, localDirection));
			Selectable best = null;
			float bestScore = 0f;
			foreach (Selectable candidate in Object.FindObjectsOfType<Selectable>())
			{
				if (candidate == this || !candidate.isActiveAndEnabled || !candidate.IsInteractable())
				{
					continue;
				}
				Vector3 toCandidate = candidate.transform.TransformPoint(Centre(candidate)) - origin;
				float along = Vector3.Dot(direction, toCandidate);
				if (along <= 0f)
				{
					continue;
				}
				float score = along / toCandidate.sqrMagnitude;
				if (score > bestScore)
				{
					bestScore = score;
					best = candidate;
				}
			}
			return best;
		}

		private static Vector3 Centre(Selectable s)
		{
			RectTransform rt = s.transform as RectTransform;
			if (rt == null)
			{
				return Vector3.zero;
			}
			Rect r = rt.rect;
			return new Vector3(r.center.x, r.center.y, 0f);
		}

		/// <summary>The point of the rect's border that the local direction leaves through.</summary>
		private static Vector3 EdgePoint(Selectable s, Vector3 localDirection)
		{
			RectTransform rt = s.transform as RectTransform;
			if (rt == null)
			{
				return Vector3.zero;
			}
			Rect r = rt.rect;
			Vector2 d = new Vector2(localDirection.x, localDirection.y);
			float scale = Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y));
			if (scale > 0f)
			{
				d /= scale;
			}
			return new Vector3(r.center.x + d.x * r.width * 0.5f, r.center.y + d.y * r.height * 0.5f, 0f);
		}

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left:
					next = FindSelectableOnLeft();
					break;
				case MoveDirection.Right:
					next = FindSelectableOnRight();
					break;
				case MoveDirection.Up:
					next = FindSelectableOnUp();
					break;
				case MoveDirection.Down:
					next = FindSelectableOnDown();
					break;
			}
			if (next != null && next.IsActive())
			{
				eventData.selectedObject = next.gameObject;
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			if (IsInteractable() && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
			isPointerDown = true;
			UpdateState(false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			isPointerDown = false;
			UpdateState(false);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			UpdateState(false);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			UpdateState(false);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			UpdateState(false);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			UpdateState(false);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventSystem system = EventSystem.current;
			hasSelection = system != null && system.currentSelectedGameObject == gameObject;
			UpdateState(true);
		}

		protected override void OnDisable()
		{
			isPointerInside = false;
			isPointerDown = false;
			UpdateState(true);
			base.OnDisable();
		}

		private SelectionState CurrentState
		{
			get
			{
				if (!IsInteractable())
				{
					return SelectionState.Disabled;
				}
				if (isPointerDown)
				{
					return SelectionState.Pressed;
				}
				if (hasSelection || isPointerInside)
				{
					return SelectionState.Highlighted;
				}
				return SelectionState.Normal;
			}
		}

		private void UpdateState(bool instant)
		{
			DoStateTransition(CurrentState, instant);
		}

		/// <summary>Tints the target graphic for the state.</summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			if (m_TargetGraphic == null)
			{
				return;
			}
			Color tint;
			switch (state)
			{
				case SelectionState.Highlighted:
					tint = HighlightedTint;
					break;
				case SelectionState.Pressed:
					tint = PressedTint;
					break;
				case SelectionState.Disabled:
					tint = DisabledTint;
					break;
				default:
					tint = NormalTint;
					break;
			}
			m_TargetGraphic.CrossFadeColor(tint, instant ? 0f : TintFadeDuration, true, true);
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}

		private void Press()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		private bool m_IsOn;

		[SerializeField]
		private ToggleGroup m_Group;

		private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
				{
					m_Group.UnregisterToggle(this);
				}
				m_Group = value;
				if (m_Group != null && IsActive())
				{
					m_Group.RegisterToggle(this);
					if (m_IsOn)
					{
						m_Group.NotifyToggleOn(this);
					}
				}
			}
		}

		/// <summary>
		/// In a group, a toggle stays on when switching it off would leave no toggle on and the group
		/// does not allow that; switching one on switches the others off.
		/// </summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				if (m_Group != null && IsActive())
				{
					if (m_IsOn || (!m_Group.allowSwitchOff && !m_Group.AnyTogglesOn()))
					{
						m_IsOn = true;
						m_Group.NotifyToggleOn(this);
					}
				}
				m_OnValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			Flip();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Flip();
		}

		private void Flip()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			isOn = !isOn;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Group != null)
			{
				m_Group.RegisterToggle(this);
			}
		}

		protected override void OnDisable()
		{
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			base.OnDisable();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField]
		private bool m_AllowSwitchOff;

		private readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		internal void RegisterToggle(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
			{
				toggles.Add(toggle);
			}
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			toggles.Remove(toggle);
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in toggles.ToArray())
			{
				if (other != toggle)
				{
					other.isOn = false;
				}
			}
		}

		public bool AnyTogglesOn()
		{
			foreach (Toggle toggle in toggles)
			{
				if (toggle.isOn)
				{
					return true;
				}
			}
			return false;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[SerializeField]
		private RectTransform m_Content;

		[SerializeField]
		private RectTransform m_Viewport;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		/// <summary>The visible area; its own rect when none is set.</summary>
		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		private RectTransform ViewRect
		{
			get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
		}

		/// <summary>0 shows the bottom of the content, 1 its top.</summary>
		public float verticalNormalizedPosition
		{
			get
			{
				float viewMin, viewSize, contentMin, contentSize;
				if (!VerticalBounds(out viewMin, out viewSize, out contentMin, out contentSize))
				{
					return 0f;
				}
				float hidden = contentSize - viewSize;
				if (hidden <= 0f)
				{
					return viewMin > contentMin ? 1f : 0f;
				}
				return (viewMin - contentMin) / hidden;
			}
			set
			{
				float viewMin, viewSize, contentMin, contentSize;
				if (!VerticalBounds(out viewMin, out viewSize, out contentMin, out contentSize))
				{
					return;
				}
				float hidden = contentSize - viewSize;
				if (hidden <= 0f)
				{
					return;
				}
				float shift = viewMin - value * hidden - contentMin;
				// A NaN value fails this test and leaves the content where it is.
				if (Mathf.Abs(shift) > 0.01f)
				{
					Vector3 p = m_Content.localPosition;
					p.y += shift / Mathf.Max(1e-6f, ContentToViewScale());
					m_Content.localPosition = p;
				}
			}
		}

		/// <summary>How far the view sees the content move for one unit of its local y.</summary>
		private float ContentToViewScale()
		{
			RectTransform view = ViewRect;
			Transform space = m_Content.parent;
			Vector3 zero = space != null ? space.TransformPoint(Vector3.zero) : Vector3.zero;
			Vector3 up = space != null ? space.TransformPoint(Vector3.up) : Vector3.up;
			return (view.InverseTransformPoint(up) - view.InverseTransformPoint(zero)).y;
		}

		/// <summary>Bottom and height of the view and of the content, both in the view's local space.</summary>
		private bool VerticalBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			viewMin = viewSize = contentMin = contentSize = 0f;
			RectTransform view = ViewRect;
			if (m_Content == null || view == null)
			{
				return false;
			}
			Rect vr = view.rect;
			viewMin = vr.yMin;
			viewSize = vr.height;
			Rect cr = m_Content.rect;
			float bottom = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMin, cr.yMin, 0f))).y;
			float top = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMin, cr.yMax, 0f))).y;
			contentMin = Mathf.Min(bottom, top);
			contentSize = Mathf.Abs(top - bottom);
			return true;
		}
	}
}
