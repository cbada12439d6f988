// Stand-in for UnityEngine.EventSystems (Unity is not available here): UIBehaviour, event data, handler
// interfaces, and the EventSystem that does the standalone input module's work (navigation and submit
// from the keyboard and the first pad's left stick and button 0, cancel from the keyboard, pointer
// events from the mouse).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public enum MoveDirection
	{
		Left,
		Up,
		Right,
		Down,
		None
	}

	public class BaseEventData
	{
		private readonly EventSystem eventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			this.eventSystem = eventSystem;
		}

		public GameObject selectedObject
		{
			get { return eventSystem != null ? eventSystem.currentSelectedGameObject : null; }
			set
			{
				if (eventSystem != null)
				{
					eventSystem.SetSelectedGameObject(value, this);
				}
			}
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public MoveDirection moveDir { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}

	public interface IMoveHandler : IEventSystemHandler
	{
		void OnMove(AxisEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public interface ICancelHandler : IEventSystemHandler
	{
		void OnCancel(BaseEventData eventData);
	}

	/// <summary>
	/// Delivers an event to the handlers of one object: every active and enabled component of it that
	/// implements the handler interface.
	/// </summary>
	internal static class UIEventDispatch
	{
		internal static List<T> Handlers<T>(GameObject go) where T : class
		{
			List<T> result = new List<T>();
			if (go == null || !go.activeInHierarchy)
			{
				return result;
			}
			foreach (Component component in go.GetComponents<Component>())
			{
				T handler = component as T;
				if (handler == null)
				{
					continue;
				}
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
				{
					continue;
				}
				result.Add(handler);
			}
			return result;
		}

		/// <summary>Calls each handler of T on the object; an exception from one is logged and the others still run.</summary>
		internal static bool Execute<T>(GameObject go, Action<T> call) where T : class
		{
			List<T> handlers = Handlers<T>(go);
			foreach (T handler in handlers)
			{
				try
				{
					call(handler);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		/// <summary>The object itself or its nearest ancestor that has a handler of T, else null.</summary>
		internal static GameObject HandlerObject<T>(GameObject go) where T : class
		{
			Transform t = go != null ? go.transform : null;
			while (t != null)
			{
				if (Handlers<T>(t.gameObject).Count > 0)
				{
					return t.gameObject;
				}
				t = t.parent;
			}
			return null;
		}
	}

	public class EventSystem : UIBehaviour
	{
		/// <summary>Delay before a held arrow key repeats its move, then the time between repeats.</summary>
		private const float RepeatDelay = 0.5f;
		private const float RepeatInterval = 0.1f;

		private static readonly List<EventSystem> systems = new List<EventSystem>();

		[SerializeField]
		private bool navigate = true;

		private GameObject selection;
		private bool selecting;
		private MoveDirection heldDirection = MoveDirection.None;
		private MoveDirection stickDirection = MoveDirection.None;
		private float nextMoveTime;

		/// <summary>The first enabled event system.</summary>
		public static EventSystem current
		{
			get
			{
				// Systems destroyed without OnDisable (a reset of the whole scene) drop out here.
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return selection; }
		}

		public bool sendNavigationEvents
		{
			get { return navigate; }
			set { navigate = value; }
		}

		public bool alreadySelecting
		{
			get { return selecting; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>
		/// Sends deselect to the old object and select to the new one. A selection made from inside
		/// one of those handlers is ignored.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selecting)
			{
				return;
			}
			selecting = true;
			try
			{
				if (selected == selection)
				{
					return;
				}
				UIEventDispatch.Execute<IDeselectHandler>(selection, h => h.OnDeselect(pointer));
				selection = selected;
				UIEventDispatch.Execute<ISelectHandler>(selection, h => h.OnSelect(pointer));
			}
			finally
			{
				selecting = false;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!systems.Contains(this))
			{
				systems.Add(this);
			}
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}

		protected virtual void Update()
		{
			if (current != this)
			{
				return;
			}
			if (navigate)
			{
				SendMove();
				if (selection != null)
				{
					if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Joystick1Button0))
					{
						BaseEventData data = new BaseEventData(this);
						UIEventDispatch.Execute<ISubmitHandler>(selection, h => h.OnSubmit(data));
					}
					if (Input.GetKeyDown(KeyCode.Escape))
					{
						BaseEventData data = new BaseEventData(this);
						UIEventDispatch.Execute<ICancelHandler>(selection, h => h.OnCancel(data));
					}
				}
			}
			UIPointerStandIn.ProcessMouse(this);
		}

		/// <summary>
		/// An arrow key, or the first pad's left stick (the axes j1_x and j1_y, y down), sends Move to
		/// the selected object when pressed, and again while held after RepeatDelay, every RepeatInterval.
		/// </summary>
		private void SendMove()
		{
			float now = Time.unscaledTime;
			MoveDirection stick = Direction(Input.GetAxisRaw("j1_x"), -Input.GetAxisRaw("j1_y"), 0.5f);
			MoveDirection pressed = ArrowDirection(true);
			if (pressed == MoveDirection.None && stick != stickDirection)
			{
				pressed = stick;
			}
			stickDirection = stick;
			MoveDirection direction = MoveDirection.None;
			if (pressed != MoveDirection.None)
			{
				direction = pressed;
				heldDirection = pressed;
				nextMoveTime = now + RepeatDelay;
			}
			else
			{
				MoveDirection held = ArrowDirection(false);
				held = held == MoveDirection.None ? stick : held;
				if (held == MoveDirection.None || held != heldDirection)
				{
					heldDirection = held;
					nextMoveTime = now + RepeatDelay;
				}
				else if (now >= nextMoveTime)
				{
					direction = held;
					nextMoveTime = now + RepeatInterval;
				}
			}
			if (direction == MoveDirection.None || selection == null)
			{
				return;
			}
			AxisEventData data = new AxisEventData(this);
			data.moveDir = direction;
			UIEventDispatch.Execute<IMoveHandler>(selection, h => h.OnMove(data));
		}

		private static MoveDirection ArrowDirection(bool pressedThisFrame)
		{
			Func<KeyCode, bool> key = pressedThisFrame ? (Func<KeyCode, bool>)Input.GetKeyDown : Input.GetKey;
			float x = (key(KeyCode.RightArrow) ? 1f : 0f) - (key(KeyCode.LeftArrow) ? 1f : 0f);
			float y = (key(KeyCode.UpArrow) ? 1f : 0f) - (key(KeyCode.DownArrow) ? 1f : 0f);
			return Direction(x, y, 0f);
		}

		private static MoveDirection Direction(float x, float y, float deadZone)
		{
			if (Mathf.Abs(x) <= deadZone && Mathf.Abs(y) <= deadZone)
			{
				return MoveDirection.None;
			}
			if (Mathf.Abs(x) > Mathf.Abs(y))
			{
				return x > 0f ? MoveDirection.Right : MoveDirection.Left;
			}
			return y > 0f ? MoveDirection.Up : MoveDirection.Down;
		}
	}
}
