/*
 * Switches the game between an in-game level editor and playing the edited level, and draws the
 * editor's menu bar, zoomed level view and modal dialogs with Unity's immediate-mode GUI.
 * SetEditMode is the hub: entering edit mode clears running game state, restores the level from
 * disk or the undo history, and makes the camera follow a cursor object; leaving edit mode to play
 * saves the level and starts it. Update tracks modifier keys and moves the cursor by keys, while
 * OnGUI draws the menu, handles right-drag of the view, shows modals and catches Ctrl+Z/Ctrl+Y. At
 * most one panel is active at a time, indexed by selectedPanel, where -1 means none. A modal stays
 * on screen while its message string is non-empty, and its button closes it by clearing that
 * string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.InGameEditor.Panels;
using Butcher.CameraUtils;

namespace Butcher.InGameEditor
{
	public class EditorManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake; Instance returns null until then.
		/// </summary>
		private static EditorManager instance;

		[SerializeField]
		EditorPanel[] panels;
		[SerializeField]
		EditorLog log;

		[SerializeField]
		public Texture entityIcon;
		[SerializeField]
		public Texture circuitElementIcon;
		[SerializeField]
		Texture zoomBorderTexture;
		[SerializeField]
		public Material lineMaterial;

		/// <summary>
		/// Height in pixels of the top menu strip; menuRect and IsPositionOnMenu are built from it.
		/// </summary>
		public static int menuBarHeight = 52;
		/// <summary>
		/// Size in pixels shared by every modal window; Start centres it on screen.
		/// </summary>
		static int modalWidth = 420;
		static int modalHeight = 120;

		private bool editMode;
		private bool firstTime = true;				// prevents editor level deletion on first play
		/// <summary>
		/// Update sets and clears these from KeyDown/KeyUp events; the !editMode branch of Update
		/// clears them all, and OnApplicationFocus clears the Alt flags.
		/// </summary>
		private bool lCtrlDown, rCtrlDown;
		private bool lAltDown;
		private bool rAltDown;
		private bool isShift;
		/// <summary>
		/// Child object that the game camera follows in edit mode; key movement, right-drag and
		/// JumpToRandomSpawner all move it.
		/// </summary>
		private Transform cameraCursor;
		/// <summary>
		/// Camera target saved on entering edit mode and given back to the camera on leaving it.
		/// </summary>
		private Transform lastFollowing;

		/// <summary>
		/// Index into panels of the one active panel, or -1 when none is open.
		/// </summary>
		private int selectedPanel = -1;

		public static GUISkin skin;

		/// <summary>
		/// A non-empty string makes OnGUI show the matching modal window, and that window's button
		/// sets it back to empty.
		/// </summary>
		private string modalErrorMessage = string.Empty;
		private string modalMessage = string.Empty;
		private string modalQuestionMessage = string.Empty;
		private string modalQuestionOption1 = string.Empty;
		private string modalQuestionOption2 = string.Empty;
		private Action modalOption1;
		private Action modalOption2;
		private Difficulty playDifficulty;

		private Rect modalRect;
		private Rect menuRect;

		/// <summary>
		/// CommonGUI content IDs keep each window and field identified across GUI passes; they are
		/// taken once per instance when the fields initialise.
		/// </summary>
		private int modalMessageID = CommonGUI.GetNextContentID();
		private int modalErrorID = CommonGUI.GetNextContentID();
		private int modalQuestionID = CommonGUI.GetNextContentID();
		private int playDifficultyID = CommonGUI.GetNextContentID();

		/// <summary>
		/// Scale of the zoomed level image, stepped by the mouse wheel and clamped to 0.25..8 in
		/// Update.
		/// </summary>
		private float zoomAmount = 1;
		/// <summary>
		/// Created on the first zoom-in and destroyed on zoom-out by SetZoom.
		/// </summary>
		private RenderTexture zoomTexture = null;
		private bool isZoom;
		/// <summary>
		/// True only for frames in which arrow/WASD keys moved the cursor; Update clears it at the
		/// start of every edit-mode frame.
		/// </summary>
		private bool isCameraMoved = false;
		/// <summary>
		/// True after an in-game switch from the editor into play, false after entering the editor
		/// or exiting.
		/// </summary>
		private bool isPlayingGame;

		/// <summary>
		/// Drag stuff.
		/// </summary>
		private Vector2 dragMousePos;
		/// <summary>
		/// Mouse and cursor positions captured at the right-button press; each MouseDrag offsets
		/// the cursor from this start rather than from the previous event.
		/// </summary>
		private Vector3 dragTransformPos;

		/// <summary>
		/// Unity creates MonoBehaviours itself, so the private constructor stops other classes
		/// calling new on this component.
		/// </summary>
		private EditorManager()
		{
			
		}

		public static EditorManager Instance
		{
			get { return instance; }
		}
	
		public bool IsPlayingGame
		{
			get { return isPlayingGame; }
		}

		public bool IsCtrl
		{
			get { return lCtrlDown || rCtrlDown; }
		}

		public bool IsAlt
		{
			get { return lAltDown || rAltDown; }
		}

		public bool IsShift
		{
			get { return isShift; }
		}

		public bool IsEditorMode
		{
			get { return editMode; }
		}

		public bool IsCameraMoved
		{
			get { return isCameraMoved; }
		}

		/// <summary>
		/// Forwards an undo load to the open panel; DontRequireReceiver lets panels without an
		/// OnUndoLoad method be skipped without an error.
		/// </summary>
		public void OnUndoLoad()
		{
			if ((selectedPanel >= 0) && (selectedPanel < panels.Length))
			{
				panels[selectedPanel].SendMessage("OnUndoLoad", SendMessageOptions.DontRequireReceiver);
			}
		}

		public void ShowModalMessage(string msg)
		{
			modalMessage = msg;
		}

		public void ShowModalError(string msg)
		{
			modalErrorMessage = msg;
		}

		/// <summary>
		/// Passing an empty second label hides the second button in DrawModalQuestionWindow, so
		/// this form shows a single option.
		/// </summary>
		public void ShowModalQuestion(string question, string option1, Action option1Callback)
		{
			ShowModalQuestion(question, option1, string.Empty, option1Callback, null);
		}

		public void ShowModalQuestion(string question, string option1, string option2, Action option1Callback)
		{
			ShowModalQuestion(question, option1, option2, option1Callback, null);
		}

		/// <summary>
		/// Overwrites any pending question; OnGUI shows it while modalQuestionMessage is non-empty.
		/// </summary>
		public void ShowModalQuestion(string question, string option1, string option2, Action option1Callback, Action option2Callback)
		{
			modalQuestionMessage = question;
			modalQuestionOption1 = option1;
			modalQuestionOption2 = option2;
			modalOption1 = option1Callback;
			modalOption2 = option2Callback;
		}

		/// <summary>
		/// Makes the next in-game switch into the editor with an unnamed level take the first-time
		/// path (an init undo snapshot instead of HardUndo).
		/// </summary>
		public void Reset()
		{
			firstTime = true;
		}

		/// <summary>
		/// Playing needs a saved level name because SetEditMode saves and starts the level by that
		/// name; without one an error modal is shown and the mode is unchanged.
		/// </summary>
		public void ToggleEditMode()
		{
			if (editMode && LevelIO.LevelName.Length == 0)
			{
				ShowModalError("Please save the level before playing it.");
				return;
			}
			SetEditMode(!editMode, true);
		}

		/// <summary>
		/// value picks edit or play; inGameSwitch true means the editor/play toggle, while false is
		/// used to load into the editor or to exit, skipping the reload, save and level start.
		/// </summary>
		public void SetEditMode(bool value, bool inGameSwitch)
		{
			log.enabled = true;

			editMode = value;

			if (editMode)
			{
				enabled = true;
				isPlayingGame = false;

				// In the editor we always look like we started a new game, because that's how everything is initialized in this mode.
				SaveGame.SetSaveContext(SaveContextMode.EDITOR);
				SaveGame.saveData.storyDifficulty = Difficulty.HARD;

				// Clear UI
				Butcher.Game.UI.HUD.HideAll();

				// Remove other elements in the game scene (not in the level), so these IDs don't get used by the editor's serialization.
				MusicSystem.Instance.Stop();
				ScriptEnvironment.Instance.StopAllScripts();

				ObjectPool.DeactivateAll();
				Game.Particles.PaintSystem.Current.RemoveAllPaint();
				Game.Particles.SharedParticleSystem.ClearAll();

				Spawner.RemoveAllSpawns();
				CursorManager.ClearCursor();

				// Three cases restore the level on return from play: a named level is reloaded
				// from disk, the first entry takes an init snapshot, and otherwise the last undo
				// snapshot is restored.
				if (inGameSwitch)
				{
					if (LevelIO.LevelName.Length > 0)
					{
						// if we have a name for the level, something is saved, so we better reload the saved thing.
						LevelIO.LoadLevel(LevelIO.Package, LevelIO.LevelName);
						// The snapshot is taken at the end of the frame through DelaySaveUndo,
						// after the load in this frame has run.
						DelaySaveUndo("Return from play.");
						firstTime = false;
					}
					// otherwise, we check if it is the first entering of the editor.
					else if (firstTime)
					{
						DelaySaveUndo("Init stage.");
						firstTime = false;
					}
					// otherwise, a hard undo (from the last undo-able change) restores the level.
					else
					{
						UndoManager.HardUndo();
					}
				}


				// The cursor starts where the camera was looking, so the view does not jump on
				// entering the editor.
				lastFollowing = GameManager.Instance.Camera.Following;

				if (lastFollowing != null)
				{
					// Cursor starts from the current position
					cameraCursor.position = lastFollowing.position;
				}

				GameManager.Instance.Camera.Following = cameraCursor;
				UnityShared.Input.GameInput.isEnabled = false;
			}
			else
			{
				enabled = false;
				GameManager.Instance.Camera.Following = lastFollowing;

				if (inGameSwitch)
				{
					// Snapshot of the edited level before play; this is what HardUndo restores on
					// returning to the editor with an unnamed level.
					UndoManager.SaveLevelUndo("Entered play mode");
					isPlayingGame = true;
				}
				else
				{
					isPlayingGame = false;
				}

				UnityShared.Input.GameInput.isEnabled = true;

				// Closing the open panel keeps it hidden during play, and the next edit session
				// starts with no panel selected.
				if (selectedPanel >= 0)
				{
					panels[selectedPanel].gameObject.SetActive(false);
					selectedPanel = -1;
				}
					
				// The level is saved by default when returning to the level from the editor (if it has a name).
				if (inGameSwitch && LevelIO.LevelName.Length > 0)
				{
					// The level is written first and then started with the same package and name,
					// with the difficulty chosen in the menu bar.
					LevelIO.SaveLevel(LevelIO.Package, LevelIO.LevelName);
					ScriptEnvironment.Instance.FirstLevelCleanUp();
					SaveGame.SetSaveContext(SaveContextMode.EDITOR);
					SaveGame.saveData.storyDifficulty = playDifficulty;
					SaveGame.saveData.ResetSkulls();
					GameManager.Instance.StartLevelNow(LevelIO.Package, LevelIO.LevelName);
				}
			}
		}

		/// <summary>
		/// Enters edit mode without an in-game switch, so no reload or undo happens there; this
		/// method loads the level itself and takes the init snapshot.
		/// </summary>
		public void LoadDefaultLevelToEditor()
		{
			SetEditMode(true, false);

			// An empty configured level, a missing package or a level absent from the package all
			// fall back to the default level.
			if (Config.editorLevel.Value == string.Empty)
			{
				LevelIO.LoadDefaultLevel();
			}
			else
			{
				// Try to find the pakckage.
				GamePackage package = GamePackageCategory.FindPackage(Config.editorPackage.Value);
				if (package != null && package.LevelExists(Config.editorLevel.Value))
				{
					LevelIO.LoadLevel(package, Config.editorLevel.Value);
				}
				else
				{
					LevelIO.LoadDefaultLevel();
				}
			}

			DelaySaveUndo("Init stage.");
			// Clearing firstTime means a later return from play with an unnamed level uses
			// HardUndo instead of another init snapshot.
			firstTime = false;

			JumpToRandomSpawner();
		}

		private void DelaySaveUndo(string name)
		{
			StartCoroutine(DelaySaveUndoCoroutine(name));
		}

		private IEnumerator DelaySaveUndoCoroutine(string name)
		{
			// Waits until the end of the current frame so the snapshot sees the level after this
			// frame's loading.
			yield return new WaitForEndOfFrame();
			UndoManager.SaveLevelUndo(name);
		}

		private void Awake()
		{
			instance = this;

			// Initialize panels.
			for (int i = 0; i < panels.Length; ++i)
			{
				// The prefab is deactivated before Instantiate so the clone is created inactive
				// and stays hidden until a panel button opens it.
				panels[i].gameObject.SetActive(false);
				EditorPanel panel = (EditorPanel)Instantiate(panels[i]);
				panel.transform.parent = transform;
				panel.transform.position = Vector3.zero;
				panel.gameObject.SetActive(false);
				panels[i] = panel;
			}

			GameObject cursor = new GameObject("CameraCursor");
			cursor.transform.parent = transform;
			cameraCursor = cursor.transform;

			skin = Resources.Load<GUISkin>("GUI/Minimal");

			// Update and OnGUI stay off until SetEditMode(true) enables the component.
			enabled = false;
		}

		private void Start()
		{
			// Centred modal rectangle, e.g. on a 1920x1080 screen: x = 0.5 * (1920 - 420) = 750, y
			// = 0.5 * (1080 - 120) = 480.
			modalRect = new Rect(0.5f * (Screen.width - modalWidth), 0.5f * (Screen.height - modalHeight), modalWidth, modalHeight);
			menuRect = new Rect(0, 0, Screen.width, menuBarHeight);
			modalErrorID = CommonGUI.GetNextContentID();
			modalQuestionID = CommonGUI.GetNextContentID();

			isCameraMoved = false;
		}

		private void OnApplicationFocus(bool isFocus)
		{
			// A key released while the window lacks focus produces no KeyUp here, so Alt would
			// otherwise stay latched after switching windows.
			lAltDown = false;
			rAltDown = false;
		}

		private void Update()
		{
			
			if (Input.GetKeyDown(KeyCode.Mouse0))
			{
				// Emits a ripple at the editor cursor on every left click, before the edit-mode
				// check.
				Game.Particles.SharedParticleSystem.Emit("Ripples", 1, Pixelation.Instance.EditorCursorPosition);
			}

			if (!editMode)
			{
				lCtrlDown = false;
				rCtrlDown = false;
				lAltDown = false;
				rAltDown = false;
				isShift = false;
				return;
			}

			isCameraMoved = false;

			if (Input.GetKeyDown(KeyCode.F1))
			{
				SetZoom(!isZoom);
			}

			if (isZoom)
			{
				// One wheel notch of +1 adds 0.25, e.g. 1 becomes 1.25; the clamps keep it within
				// 0.25..8.
				zoomAmount += Input.mouseScrollDelta.y * 0.25f;
				if (zoomAmount < 0.25f)
				{
					zoomAmount = 0.25f;
				}
				if (zoomAmount > 8)
				{
					zoomAmount = 8;
				}
			}

			// One flag covers both Shift keys, so releasing either one clears it even if the other
			// is still held.
			if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
			{
				isShift = true;
			}
			if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
			{
				isShift = false;
			}

			if (Input.GetKeyDown(KeyCode.LeftControl))
			{
				lCtrlDown = true;
			}
			if (Input.GetKeyUp(KeyCode.LeftControl))
			{
				lCtrlDown = false;
			}
			if (Input.GetKeyDown(KeyCode.LeftAlt))
			{
				lAltDown = true;
			}
			if (Input.GetKeyUp(KeyCode.LeftAlt))
			{
				lAltDown = false;
			}

			if (Input.GetKeyDown(KeyCode.RightControl))
			{
				rCtrlDown = true;
			}
			if (Input.GetKeyUp(KeyCode.RightControl))
			{
				rCtrlDown = false; 
			}
			if (Input.GetKeyDown(KeyCode.RightAlt))
			{
				rAltDown = true;
			}
			if (Input.GetKeyUp(KeyCode.RightAlt))
			{ 
				rAltDown = false;
			}

			if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
			{
				// Moves 3 units every frame a key is held; opposite keys cancel and two directions
				// combine diagonally.
				cameraCursor.position += Vector3.up * 3;
				isCameraMoved = true;
			}
			if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
			{
				cameraCursor.position += Vector3.down * 3;
				isCameraMoved = true;
			}
			if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
			{
				cameraCursor.position += Vector3.left * 3;
				isCameraMoved = true;
			}
			if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
			{
				cameraCursor.position += Vector3.right * 3;
				isCameraMoved = true;
			}
		}

		private void OnGUI()
		{
			// Order per pass: zoom view, menu bar, view dragging, CommonGUI content, modal
			// windows, then shortcuts.
			if (editMode)
			{
				GUI.skin = skin;

				Rect editorRect = new Rect(0, 0, Screen.width, Screen.height);
				GUILayout.BeginArea(editorRect);

				
				if (isZoom)
				{
					SideScroller scroller = SideScroller.Instance;
					Camera cam = Butcher.CameraUtils.Pixelation.Instance.GameViewCamera;

					// The level image is placed so the scroller position lands at screen centre:
					// with a 1920x1080 screen, position (100, 50) and zoom 2, the rect starts at x
					// = 960 - 200 = 760, y = 540 + 100 = 640, and is 4096 wide and high.
					Vector2 orig = new Vector2(Screen.width / 2, Screen.height / 2);

					GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), zoomBorderTexture);

					CommonGUI.PushColor(Color.white);
					// Bilinear softens the image when shrunk below 1x, and point filtering keeps
					// pixels sharp when magnified.
					zoomTexture.filterMode = zoomAmount < 1 ? FilterMode.Bilinear : FilterMode.Point;
					GUI.DrawTexture(new Rect(orig.x - scroller.Position.x * zoomAmount, orig.y + scroller.Position.y * zoomAmount, zoomTexture.height * zoomAmount, zoomTexture.height * zoomAmount), zoomTexture);
					CommonGUI.PopColor();

					GUI.Label(new Rect(0, menuRect.height + 10, Screen.width, Screen.height), "Use mouse wheel to zoom in/out");

					
					// Translucent box of the game camera's view, scaled by the zoom and centred,
					// marking what the camera would show.
					float width = cam.pixelWidth * zoomAmount;
					float height = cam.pixelHeight * zoomAmount;

					CommonGUI.PushColor(new Color(1.0f, 1.0f, 1.0f, 0.25f));
					GUI.Box(new Rect(orig.x - width / 2, orig.y - height / 2, width, height), string.Empty);
					CommonGUI.PopColor();
				}

				GUILayout.EndArea();

				// Create area for the menu.
				GUI.Box(menuRect, string.Empty);
				GUILayout.BeginArea(menuRect);

				DoEditorWindow();

				GUILayout.EndArea();

				// Dragging is handled here because it reads Event.current, which exists only
				// inside OnGUI.
				HandleEvents();
				CommonGUI.DrawVisibleContent();

				// Each modal is checked on its own, so more than one can be open at once.
				if (modalMessage.Length > 0)
				{
					GUI.ModalWindow(modalMessageID, modalRect, DrawModalMessageWindow, "Editor");
				}
				if (modalErrorMessage.Length > 0)
				{
					GUI.ModalWindow(modalErrorID, modalRect, DrawModalErrorWindow, "Editor");
				}
				if (modalQuestionMessage.Length > 0)
				{
					GUI.ModalWindow(modalQuestionID, modalRect, DrawModalQuestionWindow, "Editor");
				}

				// Hack for un-suppressing the shortcuts in new Unity versions.
				DetectShortcuts();
			}
		}

		/// <summary>
		/// Combines the Ctrl flags tracked in Update with the GUI KeyDown event: Ctrl+Z undoes and
		/// Ctrl+Y redoes.
		/// </summary>
		private void DetectShortcuts()
		{
			Event e = Event.current;

			if (e.type == EventType.KeyDown)
			{
				if (lCtrlDown || rCtrlDown)
				{
					if (e.keyCode == KeyCode.Z)
					{
						UndoManager.Undo();
					}
					if (e.keyCode == KeyCode.Y)
					{
						UndoManager.Redo();
					}
				}
			}
		}

		private void DrawModalMessageWindow(int id)
		{
			GUILayout.Space(16);

			// The previous colour is restored so the white tint applies only to the message label.
			Color c = GUI.color;
			GUI.color = new Color(1, 1, 1);
			GUILayout.Label(modalMessage);
			GUI.color = c;

			GUILayout.Space(16);

			if (GUILayout.Button("OK"))
			{
				modalMessage = string.Empty;
			}
		}

		private void DrawModalErrorWindow(int id)
		{
			GUILayout.Space(16);

			Color c = GUI.color;
			GUI.color = new Color(1, 0.4f, 0.4f);
			GUILayout.Label("Error: " + modalErrorMessage);
			GUI.color = c;

			GUILayout.Space(16);

			if (GUILayout.Button("OK"))
			{
				modalErrorMessage = string.Empty;
			}
		}

		/// <summary>
		/// A button runs its callback and then closes the question; the second button appears only
		/// for a non-empty label, and a null second callback just closes the window.
		/// </summary>
		private void DrawModalQuestionWindow(int id)
		{
			GUILayout.Space(16);
			GUILayout.Label(modalQuestionMessage);
			GUILayout.Space(16);

			GUILayout.BeginHorizontal();
			if (GUILayout.Button(modalQuestionOption1))
			{
				modalOption1();
				modalQuestionMessage = string.Empty;
			}
			if (modalQuestionOption2.Length > 0)
			{
				if (GUILayout.Button(modalQuestionOption2))
				{
					if (modalOption2 != null) modalOption2();
					modalQuestionMessage = string.Empty;
				}
			}
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Draws one button per panel, labelled by its ToString; clicking the open panel closes it,
		/// and clicking another closes the old one and selects the new one.
		/// </summary>
		private void DoEditorWindow()
		{
			Color oldColor = GUI.color;

			GUILayout.BeginHorizontal();
			for (int i = 0; i < panels.Length; ++i)
			{
				if (selectedPanel == i)
				{
					// Green marks the selected panel; the colour is reset after every button.
					GUI.color = Color.green;
				}

				if (GUILayout.Button(panels[i].ToString()))
				{
					if (selectedPanel == i)
					{
						selectedPanel = -1;
						panels[i].gameObject.SetActive(false);
					}
					else
					{
						if (selectedPanel >= 0)
						{
							panels[selectedPanel].gameObject.SetActive(false);
						}

						selectedPanel = i;
						// While zoomed the new panel stays inactive; SetZoom activates it when
						// zoom is turned off.
						panels[i].gameObject.SetActive(!isZoom);
					}
				}

				GUI.color = oldColor;
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			UndoManager.DrawUndoGUI();

			GUILayout.BeginHorizontal(GUILayout.Width(360));
			GUILayout.Label("Press F2 to play the level. Difficulty:");
			// The difficulty picked here is applied in SetEditMode when play starts.
			playDifficulty = (Difficulty)CommonGUI.AutoField(typeof(Difficulty), playDifficulty, playDifficultyID);

			GUILayout.EndHorizontal();

			// Called on every GUI pass, but SetZoom returns early unless the value changed, so the
			// texture is only rendered or destroyed on a real toggle.
			SetZoom(GUILayout.Toggle(isZoom, "Zoom (F1)", GUILayout.Width(80)));

			if (GUILayout.Button("Exit", GUILayout.Width(40)))
			{
				ShowModalQuestion("Any unsaved changed will be lost. Are you sure you want to exit?", "Yes", "No", ExitCallback);
			}

			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Turning zoom on hides the open panel and renders the level once into zoomTexture, so the
		/// zoomed image does not change until zoom is toggled again.
		/// </summary>
		private void SetZoom(bool zoom)
		{
			if (isZoom == zoom)
			{
				return;
			}

			isZoom = zoom;

			if (zoom)
			{
				// Hide editors...
				if (selectedPanel != -1)
				{
					panels[selectedPanel].gameObject.SetActive(false);
				}
				if (zoomTexture == null)
				{
					// 2048x2048 colour target with a 24-bit depth buffer, created once and reused
					// until zoom is turned off.
					zoomTexture = new RenderTexture(2048, 2048, 24, RenderTextureFormat.ARGB32);
				}

				LevelManager.Instance.RenderLevelToTexture(zoomTexture);
			}
			else
			{
				if (zoomTexture != null)
				{
					// Destroying releases the render texture, and the next zoom-in creates a new
					// one.
					Destroy(zoomTexture);
					zoomTexture = null;
				}

				// Show editors again...
				if (selectedPanel != -1)
				{
					panels[selectedPanel].gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Re-renders into the existing texture, so it needs zoomTexture to be non-null, i.e. zoom
		/// on.
		/// </summary>
		private void UpdateZoomTexture()
		{
			LevelManager.Instance.RenderLevelToTexture(zoomTexture);
		}


		/// <summary>
		/// Runs when "Yes" is chosen in the Exit question: it leaves edit mode without saving or
		/// starting the level, then returns to the main menu.
		/// </summary>
		private void ExitCallback()
		{
			SetEditMode(false, false);

			// In the game itself, we restore the in-game save context, so it doesn't look like we've entered the editor.
			SaveGame.SetSaveContext(SaveContextMode.LIVE);
			// Restore camera pixelation
			Pixelation.Instance.LightEnabled = true;

			log.enabled = false;

			GameManager.Instance.State = GameState.MAIN_MENU;
		}

		/// <summary>
		/// Does nothing when the level has no spawners; the integer Random.Range excludes its upper
		/// bound, so the index is always valid, and the cursor's z is kept.
		/// </summary>
		public void JumpToRandomSpawner()
		{
			// jump around
			List<Spawner> spawns = LevelManager.Instance.SpawnerList;
			if (spawns.Count > 0)
			{
				Vector2 pos = spawns[UnityEngine.Random.Range(0, spawns.Count)].transform.position;
				cameraCursor.position = new Vector3(pos.x, pos.y, cameraCursor.position.z);
			}
		}

		/// <summary>
		/// Expects a position in GUI coordinates, where the menu strip occupies the top
		/// menuBarHeight pixels.
		/// </summary>
		public bool IsPositionOnMenu(Vector2 pos)
		{
			return menuRect.Contains(pos);
		}

		/// <summary>
		/// A panel can set disableViewDragging to keep right-mouse events for itself.
		/// </summary>
		private void HandleEvents()
		{
			if ((selectedPanel >= 0) && panels[selectedPanel].disableViewDragging)
			{
				return;
			}

			if (Event.current.type == EventType.MouseDown && Event.current.button == 1)
			{
				dragMousePos = Event.current.mousePosition;
				dragTransformPos = cameraCursor.position;
			}
			if (Event.current.type == EventType.MouseDrag && Event.current.button == 1)
			{
				// Dragging follows the mouse: x is negated because dragging right should move the
				// view left, while y is not because GUI y grows downward and world y upward.
				Vector2 delta = Pixelation.Instance.GetDeltaTransformed(Event.current.mousePosition - dragMousePos);
				// When zoomed, screen pixels are scaled by Scale / zoomAmount, e.g. Scale 4 and
				// zoom 2 give a ratio of 2, so a 10-pixel drag moves the cursor 20 units.
				float ratio = isZoom ? Pixelation.Instance.Scale / zoomAmount : 1;

				// The delta is truncated to whole pixels before the ratio is applied.
				delta.x = -(int)delta.x * ratio;
				delta.y = (int)delta.y * ratio;

				cameraCursor.position = dragTransformPos + (Vector3)delta;
			}
		}
	}
}
