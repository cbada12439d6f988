/*
 * Holds one gamepad's button and axis remapping and the list of raw inputs to ignore, and loads or
 * saves it as a named config file. Each JoyMapping links a generic pad code to a raw code for this
 * joystick's number. Mappings are converted through GameInput's generic/concrete helpers whenever
 * ConfigIO saves or loads them. FromGenericPadCode turns generic codes, or whole key groups, into
 * the raw codes currently mapped for this pad. Load must run with a non-empty name before Save
 * does anything, because only Load sets the file name.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityShared.IO;

namespace UnityShared.Input {
	public class JoystickConfig {
		/// <summary>
		/// String-valued setting listing raw inputs to ignore; the string is a comma-separated list
		/// of generic code names, while the map holds the concrete codes for the parent's joystick
		/// number.
		/// </summary>
		public class JoyIgnore : ISetting<string> {
			private JoystickConfig parent;
			/// <summary>
			/// Only the keys matter; every entry added by ToMap is true.
			/// </summary>
			public Dictionary<GameKeyCode, bool> map;

			public JoyIgnore(JoystickConfig parent) {
				this.parent = parent;
				this.map = new Dictionary<GameKeyCode, bool>();
			}

			public event Action<object> onChange;

			/// <summary>
			/// An empty ignore list counts as the default, so a cleared list and a never-set list
			/// look the same.
			/// </summary>
			public bool IsDefault { get { return map.Count == 0; } }

			public string Value {
				get {
					return this.FromMap();
				}
				set {
					ToMap(value);
				}
			}

			public object BoxedValue {
				get {
					return FromMap();
				}

				set {
					ToMap((string)value);
				}
			}

			public Type GetWrappedType() { return typeof(string); }

			public object ToLoadedValue(object value) {
				return value;
			}

			public object ToSavedValue(object value) {
				return value;
			}

			/// <summary>
			/// Converts each stored concrete code back to its generic code and joins the names with
			/// commas, so the saved text does not depend on the joystick number.
			/// </summary>
			private string FromMap() {
				string[] entries = new string[this.map.Count];
				int c = 0;
				foreach (GameKeyCode code in this.map.Keys) {
					entries[c] = GameInput.GetGamepadRawGenericCode(code).ToString();
					c++;
				}
				return string.Join(",", entries);
			}

			/// <summary>
			/// Replaces the whole map, so any codes not named in the input are dropped.
			/// </summary>
			private void ToMap(string input) {
				string[] entries = input.Split(',');
				this.map.Clear();
				for (int c = 0; c < entries.Length; c++) {
					// Entries that fail to parse, including the single empty entry from an empty
					// string, are skipped. Codes already in the map are also skipped, because
					// Dictionary.Add throws on a duplicate key.
					try {
						GameKeyCode code = (GameKeyCode) Enum.Parse(typeof(GameKeyCode), entries[c].Trim());
						this.map.Add(GameInput.GetGamepadRawConcreteCode(code, this.parent.Number), true);
					} catch (Exception) { }
				}
			}
		}

		public class JoyMapping : ConfigIO.GenericSetting<GameKeyCode> {
			private GameKeyCode genericCode;
			private JoystickConfig parent;
			private string name = string.Empty;
			/// <summary>
			/// The default passed in is generic-style and is converted to this pad's concrete code
			/// before the base setting stores it.
			/// </summary>
			public JoyMapping(JoystickConfig parent, string name, GameKeyCode genericCode, GameKeyCode def) : base(GameInput.GetGamepadRawConcreteCode(def, parent.Number)) {
				this.genericCode = genericCode;
				this.name = name;
				this.parent = parent;
			}

			public string Name {
				get { return this.name; }
			}

			public int Number {
				get { return this.parent.Number; }
			}

			public GameKeyCode GenericCode {
				get { return this.genericCode; }
			}

			/// <summary>
			/// Values are written through GetGamepadRawGenericCode, so the joystick number is not
			/// part of the saved value.
			/// </summary>
			public override object ToSavedValue(object input) {
				return GameInput.GetGamepadRawGenericCode((GameKeyCode) input);
			}

			/// <summary>
			/// Reverses ToSavedValue and applies this config's joystick number on load.
			/// </summary>
			public override object ToLoadedValue(object input) {
				return GameInput.GetGamepadRawConcreteCode((GameKeyCode) input, this.parent.joystickNum);
			}
		}

		/// <summary>
		/// Reflected setting fields of JoystickConfig, filled by the first constructor call and
		/// then shared by every instance.
		/// </summary>
		private static FieldInfo[] fields;

		/// <summary>
		/// Stays empty until Load gets a non-empty name; Save checks it before writing.
		/// </summary>
		private string fileName = string.Empty;
		public string name = string.Empty;
		private int joystickNum;

		public JoyIgnore ignoredInput;

		public JoyMapping dPadLeft;
		public JoyMapping dPadRight;
		public JoyMapping dPadUp;
		public JoyMapping dPadDown;

		public JoyMapping leftStickLeft;
		public JoyMapping leftStickRight;
		public JoyMapping leftStickUp;
		public JoyMapping leftStickDown;
		public JoyMapping leftStick;

		public JoyMapping rightStickLeft;
		public JoyMapping rightStickRight;
		public JoyMapping rightStickUp;
		public JoyMapping rightStickDown;
		public JoyMapping rightStick;

		public JoyMapping leftBumper;
		public JoyMapping rightBumper;
		public JoyMapping leftTrigger;
		public JoyMapping rightTrigger;

		public JoyMapping a;
		public JoyMapping b;
		public JoyMapping x;
		public JoyMapping y;

		public JoyMapping start;
		public JoyMapping back;

		/// <summary>
		/// Each mapping is built with the joystick number already set, because JoyMapping converts
		/// its default with parent.Number.
		/// </summary>
		public JoystickConfig(int joystickNum) {
			this.joystickNum = joystickNum;

			if (fields == null)
				fields = Common.Utils.GetFields<JoystickConfig, ISetting>();

			this.ignoredInput = new JoyIgnore(this);

			// Default raw layout: the D-pad on axes 6 and 7, the left stick on X/Y, the right
			// stick on axes 4 and 5, the triggers on axes 9 and 10, and buttons 0 to 9 for face,
			// bumper, back/start and stick clicks.
			this.dPadLeft = new JoyMapping(this, "DPad Left", GameKeyCode.DPadLeft, GameKeyCode.JoystickAxis6Minus);
			this.dPadRight = new JoyMapping(this, "DPad Right", GameKeyCode.DPadRight, GameKeyCode.JoystickAxis6Plus);
			this.dPadUp = new JoyMapping(this, "DPad Up", GameKeyCode.DPadUp, GameKeyCode.JoystickAxis7Plus);
			this.dPadDown = new JoyMapping(this, "DPad Down", GameKeyCode.DPadDown, GameKeyCode.JoystickAxis7Minus);

			this.leftStick = new JoyMapping(this, "LStick", GameKeyCode.LStick, GameKeyCode.JoystickButton8);
			this.leftStickLeft = new JoyMapping(this, "LStick Left", GameKeyCode.LStickLeft, GameKeyCode.JoystickAxisXMinus);
			this.leftStickRight = new JoyMapping(this, "LStick Right", GameKeyCode.LStickRight, GameKeyCode.JoystickAxisXPlus);
			this.leftStickUp = new JoyMapping(this, "LStick Up", GameKeyCode.LStickUp, GameKeyCode.JoystickAxisYMinus);
			this.leftStickDown = new JoyMapping(this, "LStick Down", GameKeyCode.LStickDown, GameKeyCode.JoystickAxisYPlus);

			this.rightStick = new JoyMapping(this, "RStick", GameKeyCode.RStick, GameKeyCode.JoystickButton9);
			this.rightStickLeft = new JoyMapping(this, "RStick Left", GameKeyCode.RStickLeft, GameKeyCode.JoystickAxis4Minus);
			this.rightStickRight = new JoyMapping(this, "RStick Right", GameKeyCode.RStickRight, GameKeyCode.JoystickAxis4Plus);
			this.rightStickUp = new JoyMapping(this, "RStick Up", GameKeyCode.RStickUp, GameKeyCode.JoystickAxis5Minus);
			this.rightStickDown = new JoyMapping(this, "RStick Down", GameKeyCode.RStickDown, GameKeyCode.JoystickAxis5Plus);

			this.leftBumper = new JoyMapping(this, "LBumper", GameKeyCode.LBumper, GameKeyCode.JoystickButton4);
			this.rightBumper = new JoyMapping(this, "RBumper", GameKeyCode.RBumper, GameKeyCode.JoystickButton5);
			this.leftTrigger = new JoyMapping(this, "LTrigger", GameKeyCode.LTrigger, GameKeyCode.JoystickAxis9Plus);
			this.rightTrigger = new JoyMapping(this, "RTrigger", GameKeyCode.RTrigger, GameKeyCode.JoystickAxis10Plus);

			this.a = new JoyMapping(this, "A", GameKeyCode.BtnA, GameKeyCode.JoystickButton0);
			this.b = new JoyMapping(this, "B", GameKeyCode.BtnB, GameKeyCode.JoystickButton1);
			this.x = new JoyMapping(this, "X", GameKeyCode.BtnX, GameKeyCode.JoystickButton2);
			this.y = new JoyMapping(this, "Y", GameKeyCode.BtnY, GameKeyCode.JoystickButton3);

			this.start = new JoyMapping(this, "Start", GameKeyCode.Start, GameKeyCode.JoystickButton7);
			this.back = new JoyMapping(this, "Back", GameKeyCode.Back, GameKeyCode.JoystickButton6);
		}

		/// <summary>
		/// Builds a new group of the same length, leaving the input group unchanged. Each generic
		/// code is swapped for the raw code its mapping currently holds.
		/// </summary>
		public GameKeyGroup FromGenericPadCode(GameKeyGroup group) {
			GameKeyGroup outputGroup = new GameKeyGroup(new GameKeyCode[0]);
			outputGroup.keyCodes = new GameKeyCode[group.keyCodes.Length];
			for (int c = 0; c < group.keyCodes.Length; c++) {
				outputGroup.keyCodes[c] = this.FromGenericPadCode(group.keyCodes[c]).Value;
			}
			return outputGroup;
		}

		/// <summary>
		/// Maps a generic pad code to its JoyMapping.
		/// </summary>
		public JoyMapping FromGenericPadCode(GameKeyCode code) {
			switch (code) {
				case GameKeyCode.LStick:
					return this.leftStick;
				case GameKeyCode.LStickLeft:
					return this.leftStickLeft;
				case GameKeyCode.LStickRight:
					return this.leftStickRight;
				case GameKeyCode.LStickUp:
					return this.leftStickUp;
				case GameKeyCode.LStickDown:
					return this.leftStickDown;
				case GameKeyCode.RStick:
					return this.rightStick;
				case GameKeyCode.RStickLeft:
					return this.rightStickLeft;
				case GameKeyCode.RStickRight:
					return this.rightStickRight;
				case GameKeyCode.RStickUp:
					return this.rightStickUp;
				case GameKeyCode.RStickDown:
					return this.rightStickDown;
				case GameKeyCode.DPadLeft:
					return this.dPadLeft;
				case GameKeyCode.DPadRight:
					return this.dPadRight;
				case GameKeyCode.DPadUp:
					return this.dPadUp;
				case GameKeyCode.DPadDown:
					return this.dPadDown;
				case GameKeyCode.BtnA:
					return this.a;
				case GameKeyCode.BtnB:
					return this.b;
				case GameKeyCode.BtnX:
					return this.x;
				case GameKeyCode.BtnY:
					return this.y;
				case GameKeyCode.LTrigger:
					return this.leftTrigger;
				case GameKeyCode.LBumper:
					return this.leftBumper;
				case GameKeyCode.RTrigger:
					return this.rightTrigger;
				case GameKeyCode.RBumper:
					return this.rightBumper;
				case GameKeyCode.Start:
					return this.start;
				case GameKeyCode.Back:
					return this.back;
				// Codes with no matching case fall back to the A mapping, so callers always get a
				// non-null mapping.
				default:
					return this.a;
			}
		}

		/// <summary>
		/// Does nothing until a successful Load call has set a file name.
		/// </summary>
		public void Save() {
			if (this.fileName != string.Empty)
				ConfigIO.Save(this, this.fileName, ConfigIOMode.ASSET);
		}

		public int Number {
			get { return this.joystickNum; }
		}

		/// <summary>
		/// Cleans the name so it can be used as a file name, stores it, then tries to load the
		/// platform-specific mapping file.
		/// </summary>
		public void Load(string name) {
			string directory = Common.Utils.PathAddBackslash("Joysticks/");
			char[] invalidCharacters = Path.GetInvalidFileNameChars();
			// Each invalid file-name character becomes '_', e.g. "My/Pad" becomes "My_Pad".
			for (int c = 0; c < invalidCharacters.Length; c++)
				name = name.Replace(invalidCharacters[c], '_');
			// clear high unicode
			name = Regex.Replace(name, @"[^\u0000-\u007F]+", "_");
			// The cleaned name is stored even when it ends up empty.
			this.name = name;
			if (name != string.Empty) {
				// File name is the directory, the name, a hyphen and the platform, e.g. "Pad" on
				// Windows ends in "Pad-Windows". If loading fails, the defaults stay and Save
				// still writes to this path.
				this.fileName = directory + name + "-" + this.GetPlatform();
				if (ConfigIO.Load(this, this.fileName, ConfigIOMode.ASSET))
					Debug.Log("Custom gamepad mapping loaded: " + this.fileName);
			}
			else {
				// An empty name clears the file name, which turns Save into a no-op.
				this.fileName = string.Empty;
			}
		}

		/// <summary>
		/// Editor and player share one suffix on Windows and on OSX, so a mapping saved in the
		/// editor is found in the player. Other platforms use the enum name.
		/// </summary>
		private string GetPlatform() {
			switch(Application.platform) {
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WindowsPlayer: return "Windows";
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer: return "OSX";
				default: return Application.platform.ToString();
			}
		}
	}
}
