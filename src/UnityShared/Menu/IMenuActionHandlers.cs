/*
 * Menu action handlers that tie a setting or a callback to a UI element. Setting-backed handlers
 * subscribe to the setting's onChange in their constructor, so the widget follows changes made
 * elsewhere. AttachTo finds the element's MenuEventTriggers and child widget, shows the current
 * value and subscribes to submit, click and, for some handlers, move events. CleanUp removes those
 * subscriptions, so AttachTo has to run first or triggers is still null. Execute applies the
 * handler's action. EnumValueSetting wraps an inner ValueSetting and hands it index-based
 * next/previous functions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Input;
using UnityShared.IO;

namespace UnityShared.Menu {
	/**
	 * A toggle-based setting with a boolean value.
	 */
	public class BoolSetting : IMenuActionHandler {
		private Toggle toggle;

		private ISetting<bool> setting;
		private Action<BaseEventData> dataCallback;
		private MenuEventTriggers triggers;

		/// <summary>
		/// Subscribes right away, so changes made before AttachTo are ignored until a toggle
		/// exists.
		/// </summary>
		public BoolSetting(ISetting<bool> setting) {
			this.setting = setting;
			setting.onChange += this.OnSettingChange;
		}

		/// <summary>
		/// The isOn check skips writes that would not change the toggle.
		/// </summary>
		private void OnSettingChange(object val) {
			bool b = (bool) val;
			if (toggle != null && toggle.isOn != b)
				toggle.isOn = b;
		}

		/// <summary>
		/// The toggle is seeded from the setting before any events are hooked up.
		/// </summary>
		public void AttachTo(UIBehaviour element) {
			this.triggers = element.GetComponent<MenuEventTriggers>();
			toggle = element.GetComponentInChildren<Toggle>();
			toggle.isOn = this.setting.Value;
			// The lambda is kept in a field so CleanUp can remove the same delegate instance.
			dataCallback = (BaseEventData data) => {
				this.Execute();
			};
			this.triggers.onSubmit += dataCallback;
			this.triggers.onPointerClick += dataCallback;
			this.triggers.onMove += this.OnMove;
		}

		/// <summary>
		/// Left and right both flip the value, since a boolean has only two states.
		/// </summary>
		private void OnMove(BaseEventData data) {
			AxisEventData axis = data as AxisEventData;
			if (axis.moveDir == MoveDirection.Left || axis.moveDir == MoveDirection.Right) {
				SubMenu.PlayActionSound();
				this.Execute();
			}
		}

		/// <summary>
		/// Flipping the setting raises onChange, which updates the toggle through OnSettingChange.
		/// </summary>
		public void Execute() {
			this.setting.Value = !this.setting.Value;
		}

		/// <summary>
		/// Unsubscribes from the triggers and from the setting; the triggers must have been set by
		/// AttachTo.
		/// </summary>
		public void CleanUp() {
			this.triggers.onSubmit -= dataCallback;
			this.triggers.onPointerClick -= dataCallback;
			this.triggers.onMove -= this.OnMove;
			this.setting.onChange -= this.OnSettingChange;
		}
	}

	/**
	 * A fully custom setting with optional underlying setting value,
	 * with full control over what it does on attach, detach, execute,
	 * and what it does on a setting value change.
	 */
	public class CustomCallback<T> : IMenuActionHandler where T : UnityEngine.Object {
		/// <summary>
		/// Child component of type T found by AttachTo; the callbacks get this component, not the
		/// setting.
		/// </summary>
		private T t;
		private ISetting setting;

		public event Action<T> attach;
		public event Action<T> settingChange;
		public event Action<T> userChange;

		private MenuEventTriggers triggers;
		private Action<BaseEventData> dataCallback;

		/// <summary>
		/// With no setting there is no onChange hookup, so settingChange fires only once, from
		/// AttachTo.
		/// </summary>
		public CustomCallback() { }

		public CustomCallback(ISetting setting) {
			this.setting = setting;
			setting.onChange += this.OnSettingChange;
		}

		/// <summary>
		/// Fires only after AttachTo has found a component.
		/// </summary>
		private void OnSettingChange(object data) {
			if (this.settingChange != null && t != null)
				this.settingChange(t);
		}

		/// <summary>
		/// Runs attach first, then settingChange once so the element reflects the current state
		/// before any user input.
		/// </summary>
		public void AttachTo(UIBehaviour element) {
			this.triggers = element.GetComponent<MenuEventTriggers>();
			t = element.GetComponentInChildren<T>();
			if (this.attach != null)
				this.attach(t);
			if (this.settingChange != null)
				this.settingChange(t);
			dataCallback = (BaseEventData data) => {
				this.Execute();
			};
			this.triggers.onSubmit += dataCallback;
			this.triggers.onPointerClick += dataCallback;
		}

		public void CleanUp() {
			this.triggers.onSubmit -= dataCallback;
			this.triggers.onPointerClick -= dataCallback;
			// Guards the parameterless-constructor case, where no setting exists.
			if (setting != null)
				setting.onChange -= this.OnSettingChange;
		}

		/// <summary>
		/// Does nothing if no component was found or no userChange handler is set.
		/// </summary>
		public void Execute() {
			if (t != null && this.userChange != null)
				this.userChange(t);
		}
	}

	/**
	 * A toggle-based setting governed by an enumerated type.
	 * Pick a value to set it to and expose an ISetting
	 */
	public class EnumSetting : IMenuActionHandler {
		private Toggle toggle;

		private ISetting setting;
		/// <summary>
		/// The enum value this toggle stands for; the toggle is on only while the setting equals
		/// it.
		/// </summary>
		private object trueValue;
		private MenuEventTriggers triggers;
		private Action<BaseEventData> dataCallback;

		public EnumSetting(ISetting setting, object trueValue) {
			this.setting = setting;
			this.trueValue = trueValue;
			// Rejects non-enum settings in the constructor, before subscribing.
			if (!setting.GetWrappedType().IsEnum) {
				throw new Exception("Enum is required for this handler.");
			}
			setting.onChange += this.OnSettingChange;
		}

		/// <summary>
		/// Uses Equals on boxed values, so enum values of the same type and number count as equal.
		/// </summary>
		private void OnSettingChange(object val) {
			bool b = val.Equals(trueValue);
			if (toggle != null && toggle.isOn != b)
				toggle.isOn = b;
		}

		public void AttachTo(UIBehaviour element) {
			this.triggers = element.GetComponent<MenuEventTriggers>();
			toggle = element.GetComponentInChildren<Toggle>();
			toggle.isOn = this.setting.BoxedValue.Equals(trueValue);
			dataCallback = (BaseEventData data) => {
				this.Execute();
			};
			this.triggers.onSubmit += dataCallback;
			this.triggers.onPointerClick += dataCallback;
		}

		/// <summary>
		/// Always selects this value and never clears it, so several EnumSettings on one setting
		/// act like radio buttons.
		/// </summary>
		public void Execute() {
			this.setting.BoxedValue = trueValue;
		}

		public void CleanUp() {
			this.triggers.onSubmit -= dataCallback;
			this.triggers.onPointerClick -= dataCallback;
			this.setting.onChange -= this.OnSettingChange;
		}
	}

	/**
	 * A value-based setting governed by a cycling list of values of an
	 * enumerated type. Calling Execute() or hitting left/right shifts the
	 * value in the corresponding direction.
	 */
	public class EnumValueSetting : IMenuActionHandler {
		/// <summary>
		/// Maps each enum value to its position in settingsValues, so currentIndex can follow
		/// outside changes.
		/// </summary>
		private Dictionary<object, int> enumToIndex = new Dictionary<object, int>();
		private Dictionary<object, string> enumToString = new Dictionary<object, string>();

		/// <summary>
		/// Must be set inside the setup action, because Init reads it while caching labels.
		/// </summary>
		public Func<object, string> settingToString;

		private object[] settingsValues;
		/// <summary>
		/// Position in settingsValues of the current value, kept in sync by dataCallback.
		/// </summary>
		private int currentIndex;
		private Type wrappedType;

		private ValueSetting valueHandler;
		private Action<object> dataCallback;
		private ISetting setting;

		public EnumValueSetting(ISetting setting) {
			this.setting = setting;
			this.Init();
		}

		/// <summary>
		/// Setup runs before Init, so label settings given there are used when labels are cached.
		/// </summary>
		public EnumValueSetting(ISetting setting, Action<EnumValueSetting> setup) {
			this.setting = setting;
			setup(this);
			this.Init();
		}

		private void Init() {
			// Display and input go through an inner ValueSetting whose next/previous functions
			// step through the cached enum list.
			this.valueHandler = new ValueSetting(setting, (ValueSetting handler) => {
				handler.settingToString = this.InternalSettingToString;
				handler.nextSetting = this.NextSetting;
				handler.prevSetting = this.PrevSetting;
			});
			if (settingToString == null) settingToString = DefaultSettingToString;
			wrappedType = setting.GetWrappedType();
			if (wrappedType.IsEnum) {
				this.CacheValues();
			} else {
				throw new Exception("Enum is required for this handler.");
			}
			// Throws if the setting's current value is not among the cached enum values.
			currentIndex = enumToIndex[setting.BoxedValue];
			dataCallback = (object val) => {
				currentIndex = enumToIndex[val];
			};
			setting.onChange += dataCallback;
		}

		public void AttachTo(UIBehaviour element) {
			valueHandler.AttachTo(element);
		}

		/// <summary>
		/// Same as moving right: advances to the next enum value, wrapping at the end.
		/// </summary>
		public void Execute() {
			this.NextSetting(setting.BoxedValue);
		}

		/// <summary>
		/// Labels are computed once here, so a settingToString assigned later does not change the
		/// text shown.
		/// </summary>
		private void CacheValues() {
			settingsValues = EnumExt.GetConvertedValues<object>(wrappedType);
			for (int i = 0; i < settingsValues.Length; i++) {
				object e = settingsValues[i];
				this.enumToIndex.Add(e, i);
				this.enumToString.Add(e, settingToString(e));
			}
		}

		private static string DefaultSettingToString(object setting) {
			return setting.ToString();
		}

		private string InternalSettingToString(object setting) {
			return this.enumToString[setting];
		}

		/// <summary>
		/// Ignores its argument and steps from currentIndex; with 3 values, index 2 wraps to 0.
		/// </summary>
		private object NextSetting(object value) {
			currentIndex = (currentIndex + 1) % settingsValues.Length;
			setting.BoxedValue = settingsValues[currentIndex];
			return setting.BoxedValue;
		}

		private object PrevSetting(object value) {
			// Adding Length before the modulo keeps it non-negative: from index 0 with 3 values,
			// (0+3-1)%3 = 2.
			currentIndex = (currentIndex + settingsValues.Length - 1) % settingsValues.Length;
			setting.BoxedValue = settingsValues[currentIndex];
			return setting.BoxedValue;
		}

		public void CleanUp() {
			valueHandler.CleanUp();
			setting.onChange -= dataCallback;
		}
	}

	/**
	 * A key/button mapping setting.
	 * Upon execution, it enters the key probe state and waits for user input.
	 * It can map gamepad, key, or raw settings.
	 */
	public class KeySetting<T> : IMenuActionHandler {
		private ISetting<T> setting;
		private ValueElement value;
		/// <summary>
		/// Chooses which probe Execute starts.
		/// </summary>
		private KeySettingMode mode;
		private string actionName;

		private MenuEventTriggers triggers;

		public KeySetting(ISetting<T> setting, string actionName, KeySettingMode mode) {
			this.setting = setting;
			this.actionName = actionName;
			this.mode = mode;
			setting.onChange += this.OnSettingChange;
		}

		/// <summary>
		/// Ignored until AttachTo has found the value element.
		/// </summary>
		private void OnSettingChange(object val) {
			if (this.value != null)
				this.UpdateDisplayValue(val);
		}

		public void AttachTo(UIBehaviour element) {
			this.triggers = element.GetComponent<MenuEventTriggers>();
			this.value = element.GetComponentInChildren<ValueElement>();
			T currentSetting = this.setting.Value;
			this.UpdateDisplayValue(currentSetting);
			this.triggers.onSubmit += OnSubmit;
			this.triggers.onPointerClick += OnSubmit;
		}

		/// <summary>
		/// Key codes and key groups show their friendly string; every other value shows ToString.
		/// </summary>
		private void UpdateDisplayValue(object val) {
			if (val is GameKeyCode) {
				value.SetValue(((GameKeyCode) val).ToFriendlyString());
			}
			else if (val is GameKeyGroup) {
				value.SetValue(((GameKeyGroup) val).ToFriendlyString());
			}
			else {
				value.SetValue(val.ToString());
			}
		}

		private void OnSubmit(BaseEventData data) {
			this.Execute();
		}

		/// <summary>
		/// GAMEPAD and KEY_SETTING need the setting to be an ISetting&lt;GameKeyGroup&gt;, or the
		/// cast throws. GAMEPAD_RAW_CONFIG does nothing unless the setting is a JoyMapping.
		/// </summary>
		public void Execute() {
			switch(this.mode) {
				case KeySettingMode.GAMEPAD:
					GameMenu.ProbeGamepadKey(this.actionName, (ISetting<GameKeyGroup>) this.setting);
					break;
				case KeySettingMode.KEY_SETTING:
					GameMenu.ProbeKey(this.actionName, (ISetting<GameKeyGroup>) this.setting);
					break;
				case KeySettingMode.GAMEPAD_RAW_CONFIG:
					if (this.setting is JoystickConfig.JoyMapping) {
						GameMenu.ProbeRawGamepadKey(this.actionName, this.setting as JoystickConfig.JoyMapping);
					}
					break;
			}
		}

		/// <summary>
		/// Must come after AttachTo, which sets the triggers.
		/// </summary>
		public void CleanUp() {
			this.triggers.onSubmit -= OnSubmit;
			this.triggers.onPointerClick -= OnSubmit;
			this.setting.onChange -= this.OnSettingChange;
		}
	}

	/**
	 * An action that executes a callback defined elsewhere.
	 */
	public class MenuCallback : IMenuActionHandler {
		/// <summary>
		/// Action run on submit or click; it is invoked without a null check.
		/// </summary>
		private Action callback;

		private Action<BaseEventData> dataCallback;
		private MenuEventTriggers triggers;

		public MenuCallback(Action callback) {
			this.callback = callback;
		}

		public void AttachTo(UIBehaviour element) {
			this.triggers = element.GetComponent<MenuEventTriggers>();
			dataCallback = (BaseEventData data) => {
				this.Execute();
			};
			this.triggers.onSubmit += dataCallback;
			this.triggers.onPointerClick += dataCallback;
		}

		public void CleanUp() {
			this.triggers.onSubmit -= dataCallback;
			this.triggers.onPointerClick -= dataCallback;
		}

		public void Execute() { this.callback(); }
	}

	/**
	 * Cycles settings in discrete units.
	 */
	public class NormalizedSetting : IMenuActionHandler {
		/// <summary>
		/// Current position from 0 to 100, in units of step.
		/// </summary>
		private int currentSetting;
		private ValueElement value;

		private const int step = 5;
		/// <summary>
		/// Setting value per unit; the stored value is currentSetting times scale.
		/// </summary>
		private float scale;

		private ISetting<float> setting;

		private MenuEventTriggers triggers;
		/// <summary>
		/// Subscribes at construction, so currentSetting follows changes even before an element is
		/// attached.
		/// </summary>
		public NormalizedSetting(ISetting<float> setting, float scale) {
			this.setting = setting;
			this.scale = scale;
			this.Init();
		}

		private void OnSettingChange(object val) {
			this.currentSetting = GetNormalized((float) val);
			if (this.value != null)
				this.value.SetValue(this.currentSetting.ToString());
		}

		private void Init() {
			setting.onChange += this.OnSettingChange;
		}

		public void AttachTo(UIBehaviour element) {
			this.triggers = element.GetComponent<MenuEventTriggers>();
			this.value = element.GetComponentInChildren<ValueElement>();
			this.currentSetting = GetNormalized(this.setting.Value);
			this.value.SetValue(this.currentSetting.ToString());
			this.triggers.onSubmit += OnSubmit;
			this.triggers.onPointerClick += OnPointerClick;
			this.triggers.onMove += OnMove;
		}

		/// <summary>
		/// Left steps down and right steps up; other directions are ignored.
		/// </summary>
		private void OnMove(BaseEventData data) {
			AxisEventData axis = data as AxisEventData;
			if (axis.moveDir == MoveDirection.Left) {
				SubMenu.PlayActionSound();
				this.ExecuteReversed();
			}
			if (axis.moveDir == MoveDirection.Right) {
				SubMenu.PlayActionSound();
				this.Execute();
			}
		}

		/// <summary>
		/// The left button steps up and any other button steps down.
		/// </summary>
		private void OnPointerClick(BaseEventData data) {
			PointerEventData pointer = data as PointerEventData;
			if (pointer.button == PointerEventData.InputButton.Left) {
				this.Execute();
			}
			else {
				this.ExecuteReversed();
			}
		}

		private void OnSubmit(BaseEventData data) {
			this.Execute();
		}

		/// <summary>
		/// Rounds to the nearest unit, e.g. 0.37 with scale 0.01 gives 37.
		/// </summary>
		private int GetNormalized(float val) {
			return Mathf.RoundToInt(val / this.scale);
		}

		/// <summary>
		/// Stepping up past 100 wraps to 0.
		/// </summary>
		public void Execute() {
			this.currentSetting += step;
			if (this.currentSetting > 100) {
				this.currentSetting = 0;
			}
			this.Apply();
		}

		/// <summary>
		/// Stepping down below 0 wraps to 100.
		/// </summary>
		public void ExecuteReversed() {
			this.currentSetting -= step;
			if (this.currentSetting < 0) {
				this.currentSetting = 100;
			}
			this.Apply();
		}

		/// <summary>
		/// Integer division snaps down to a multiple of step, e.g. 37+5 = 42 becomes 40 and, with
		/// scale 0.01, sets 0.4.
		/// </summary>
		private void Apply() {
			this.currentSetting = this.currentSetting / step * step;
			this.setting.Value = this.currentSetting * this.scale;
		}

		public void CleanUp() {
			this.triggers.onSubmit -= OnSubmit;
			this.triggers.onPointerClick -= OnPointerClick;
			this.triggers.onMove -= OnMove;
			this.setting.onChange -= this.OnSettingChange;
		}
	}

	/**
	 * A value-based setting governed by functions defined outside that define
	 * how the next setting is chosen, given the current setting.
	 * Useful if your setting is wrapped in some way.
	 */
	public class ValueSetting : IMenuActionHandler {
		/// <summary>
		/// Hooks for labelling and for choosing the next/previous value; set them in the setup
		/// action, since Init fills in only those still null.
		/// </summary>
		public Func<object, string> settingToString;
		public Func<object, object> nextSetting;
		public Func<object, object> prevSetting;

		/// <summary>
		/// Last value shown, taken from AttachTo or onChange.
		/// </summary>
		private object currentSetting = null;
		private ValueElement value;

		private MenuEventTriggers triggers;

		private ISetting setting;

		public ValueSetting(ISetting setting) {
			this.setting = setting;
			this.Init();
		}

		/// <summary>
		/// Setup runs before Init, so hooks set there are not replaced by defaults.
		/// </summary>
		public ValueSetting(ISetting setting, Action<ValueSetting> setup) {
			this.setting = setting;
			setup(this);
			this.Init();
		}

		/// <summary>
		/// Any hook still unset gets a default: ToString for the label, and the input returned
		/// unchanged for next and previous.
		/// </summary>
		private void Init() {
			if (settingToString == null)
				settingToString = DefaultSettingToString;
			if (nextSetting == null)
				nextSetting = DefaultNextSetting;
			if (prevSetting == null)
				prevSetting = DefaultNextSetting;
			setting.onChange += this.OnSettingChange;
		}

		/// <summary>
		/// Stores the new value and refreshes the label once an element is attached.
		/// </summary>
		private void OnSettingChange(object val) {
			this.currentSetting = val;
			if (this.value != null)
				this.value.SetValue(settingToString(this.currentSetting));
		}

		/// <summary>
		/// Shows the setting's current value right away, before any change event arrives.
		/// </summary>
		public void AttachTo(UIBehaviour element) {
			this.triggers = element.GetComponent<MenuEventTriggers>();
			this.value = element.GetComponentInChildren<ValueElement>();
			this.currentSetting = this.setting.BoxedValue;
			this.value.SetValue(settingToString(this.currentSetting));
			this.triggers.onSubmit += OnSubmit;
			this.triggers.onPointerClick += OnPointerClick;
			this.triggers.onMove += OnMove;
		}

		private void OnMove(BaseEventData data) {
			AxisEventData axis = data as AxisEventData;
			if (axis.moveDir == MoveDirection.Left) {
				SubMenu.PlayActionSound();
				this.ExecuteReversed();
			}
			if (axis.moveDir == MoveDirection.Right) {
				SubMenu.PlayActionSound();
				this.Execute();
			}
		}

		private void OnPointerClick(BaseEventData data) {
			PointerEventData pointer = data as PointerEventData;
			if (pointer.button == PointerEventData.InputButton.Left) {
				this.Execute();
			}
			else {
				this.ExecuteReversed();
			}
		}

		private void OnSubmit(BaseEventData data) {
			this.Execute();
		}

		/// <summary>
		/// Reads the setting's live value rather than currentSetting and writes the result back,
		/// which raises onChange and refreshes the label.
		/// </summary>
		public void Execute() {
			this.setting.BoxedValue = nextSetting(this.setting.BoxedValue);
		}

		public void ExecuteReversed() {
			this.setting.BoxedValue = prevSetting(this.setting.BoxedValue);
		}

		private static string DefaultSettingToString(object setting) {
			return setting.ToString();
		}

		/// <summary>
		/// Returns the value unchanged.
		/// </summary>
		private static object DefaultNextSetting(object value) {
			return value;
		}

		/// <summary>
		/// Removes every subscription made in Init and AttachTo; triggers must already be set.
		/// </summary>
		public void CleanUp() {
			this.triggers.onSubmit -= OnSubmit;
			this.triggers.onPointerClick -= OnPointerClick;
			this.triggers.onMove -= OnMove;
			this.setting.onChange -= this.OnSettingChange;
		}
	}
}
