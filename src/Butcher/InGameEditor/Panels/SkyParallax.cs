/*
 * Editor panel for level-wide settings: the gate and hideout-first flags, the palette, the sky
 * colour and two parallax layers. Each GUI pass reads the current values from
 * LevelManager.Instance, draws a field for each, writes back any changed value and records an undo
 * step through SaveUndoOnMouseUp. The choice of parallax textures is reloaded from
 * Textures/Parallax every time the panel is enabled.
 */
using Butcher.CameraUtils;
using UnityEngine;
using UnityShared.Common;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Environment;

namespace Butcher.InGameEditor.Panels
{
	public class SkyParallax : EditorPanel
	{
		/// <summary>
		/// Each texture row needs its own pre-allocated dropdown ID, so at most this many texture
		/// rows are shown per parallax layer.
		/// </summary>
		const int maxIDs = 5;

		private string[] parallaxTexturePaths;
		/// <summary>
		/// Filled with CommonGUI content IDs in Awake, one per row for each layer.
		/// </summary>
		private int[] parallax1SpriteID = new int[maxIDs];
		private int[] parallax2SpriteID = new int[maxIDs];

		public SkyParallax()
		{
			
		}

		public override string ToString ()
		{
			return "Sky & Parallax";
		}

		private void Awake()
		{
			for (int i = 0; i < maxIDs; i++)
			{
				parallax1SpriteID[i] = CommonGUI.GetNextContentID();
				parallax2SpriteID[i] = CommonGUI.GetNextContentID();
			}
		}

		private void OnEnable()
		{
			// Rescanning on every enable lets textures added to the folder appear the next time
			// the panel is opened.
			parallaxTexturePaths = Utils.GetAssetsInDirectory<Texture>("Textures/Parallax").ToArray();
		}

		private void OnDestroy()
		{
			
		}

		private void OnDisable()
		{
			
		}

		override protected void DoEditorWindow()
		{
			bool newIsGate = GUILayout.Toggle(LevelManager.Instance.isGate, "is gate");
			
			if (newIsGate != LevelManager.Instance.isGate)
			{
				LevelManager.Instance.isGate = newIsGate;
				SaveUndoOnMouseUp("Is gate");
			}

			bool newIsFirst = GUILayout.Toggle(LevelManager.Instance.isFirst, "is the first of the hideout");
			
			if (newIsFirst != LevelManager.Instance.isFirst)
			{
				LevelManager.Instance.isFirst = newIsFirst;
				SaveUndoOnMouseUp("Is first");
			}

			// The range comes from the palette count, e.g. 8 palettes give "0 - 7"; a change is
			// applied at once through SetupPalette.
			GUILayout.Label("Palette number (0 - " + (GameManager.Instance.palettes.Length - 1) + "):");
			int newPalette = CommonGUI.IntField(LevelManager.Instance.palette, 40);
			if (newPalette != LevelManager.Instance.palette)
			{
				LevelManager.Instance.palette = newPalette;
				GameManager.Instance.SetupPalette(newPalette);
			}

			GUILayout.Label("Sky color:");
			Color newSkyColour = CommonGUI.ColorField(LevelManager.Instance.SkyColor);
			if (newSkyColour != LevelManager.Instance.SkyColor)
			{
				LevelManager.Instance.SkyColor = newSkyColour;
				SaveUndoOnMouseUp("Sky color change.");
			}

			DrawParallaxEditor("Parallax 1", parallax1SpriteID, LevelManager.Instance.parallax1);
			DrawParallaxEditor("Parallax 2", parallax2SpriteID, LevelManager.Instance.parallax2);
		}

		/// <summary>
		/// Draws one row per texture up to min(IDs, texture count); the first row has no delete
		/// button, so this UI cannot remove the last remaining texture.
		/// </summary>
		private void DrawParallaxEditor(string name, int[] spriteSelectID, Parallax parallax)
		{
			GUILayout.Label(name);
			GUILayout.Space(10);
			GUILayout.Label("Textures / animation:");

			// Deletion waits until after the loop so the texture list does not change while its
			// indices are being walked.
			int deleteTexture = -1;
			int maxIndex = Mathf.Min(spriteSelectID.Length, parallax.TexturesCount);
			for (int i = 0; i < maxIndex; ++i)
			{
				GUILayout.BeginHorizontal();
				string oldTex = parallax.GetTextureName(i);
				string newTex = CommonGUI.DropDown(spriteSelectID[i], parallaxTexturePaths, oldTex);
				// The dropdown returns the chosen path; setting and then applying it updates the
				// layer right away.
				if (newTex != oldTex)
				{
					parallax.SetTexture(i, newTex);
					parallax.ApplyTextureChanges();
					SaveUndoOnMouseUp("Parallax texture change.");
				}
				if (i > 0)
				{
					if (GUILayout.Button("-", GUILayout.Width(16)))
					{
						deleteTexture = i;
					}
				}
				GUILayout.EndHorizontal();
				GUILayout.Space(5);
			}
			if (deleteTexture != -1)
			{
				parallax.RemoveTexture(deleteTexture);
				parallax.ApplyTextureChanges();
			}
			if (GUILayout.Button("+", GUILayout.Width(16)))
			{
				// A new texture row starts as "Default" and is chosen from the dropdown
				// afterwards.
				parallax.AddTexture("Default");
			}

			// The "enabled" toggle maps straight onto the parallax GameObject's active state.
			bool newEnabled = GUILayout.Toggle(parallax.gameObject.activeSelf, "enabled");
			if (newEnabled != parallax.gameObject.activeSelf)
			{
				parallax.gameObject.SetActive(newEnabled);
				SaveUndoOnMouseUp("Parallax enabled change.");
			}

			GUILayout.Label("Animation delay:");
			float newAnimDelay = CommonGUI.AutoField(parallax.AnimationDelay);
			if (newAnimDelay != parallax.AnimationDelay)
			{
				parallax.AnimationDelay = newAnimDelay;
				SaveUndoOnMouseUp("Parallax animation delay change.");
			}

			GUILayout.Space(10);
			GUILayout.Label("Offset:");
			Vector2 newOffset = CommonGUI.Vector2Field(parallax.Offset);
			if (newOffset != parallax.Offset)
			{
				parallax.Offset = newOffset;
				SaveUndoOnMouseUp("Parallax offset change.");
			}

			GUILayout.Space(10);
			GUILayout.Label("Movement scale:");
			float newScale = CommonGUI.FloatField(parallax.MovementMultiplier, 40);
			if (newScale != parallax.MovementMultiplier)
			{
				parallax.MovementMultiplier = newScale;
				SaveUndoOnMouseUp("Parallax movement scale change.");
			}

			bool newRepeat = GUILayout.Toggle(parallax.RepeatY, "repeat Y");
			if (newRepeat != parallax.RepeatY)
			{
				parallax.RepeatY = newRepeat;
				SaveUndoOnMouseUp("Parallax repeat Y change.");
			}

			GUILayout.Space(20);
		}


		/// <summary>
		/// Empty override: this panel reacts to no mouse input in the editor area.
		/// </summary>
		override protected void HandleMouseEvents(Rect area)
		{
		}

	}
}
