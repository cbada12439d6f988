/*
 * Builds the editor's root object, kept inactive, with an EditorManager, a disabled EditorLog,
 * blank 8 by 8 textures for its icons and zoom border, a line material and an array of ten panels.
 * Panel<T> makes each panel on a new GameObject named after its type and fills only the fields
 * that its own type needs. Panels it doesn't match get the bare component. Activating the root is
 * left to the caller.
 */
using Butcher.InGameEditor;
using Butcher.InGameEditor.Panels;
using UnityEngine;

using static Butcher.Start.SceneObjects;

namespace Butcher.Start
{
	/// <summary>
	/// The in-game editor: EditorManager with a prefab for each panel (it instantiates them under
	/// itself), its log and the icons and line material its drawing uses.
	/// </summary>
	public static class EditorScene
	{
		public static GameObject Build()
		{
			GameObject root = new GameObject("EditorManager");
			// Deactivated before any component is added, so the Awake of EditorManager and
			// EditorLog can't run until every field below is set.
			root.SetActive(false);
			EditorManager editor = root.AddComponent<EditorManager>();
			EditorLog log = root.AddComponent<EditorLog>();
			// Because the log is disabled on its own, it stays off even once the root is
			// activated.
			log.enabled = false;
			SceneFields.Set(editor, "log", log);
			editor.entityIcon = new Texture2D(8, 8);
			editor.circuitElementIcon = new Texture2D(8, 8);
			SceneFields.Set(editor, "zoomBorderTexture", new Texture2D(8, 8));
			editor.lineMaterial = new Material(Shader.Find("Hidden/EditorLine"));

			SceneFields.Set(editor, "panels", new EditorPanel[]
			{
				Panel<FilePanel>(),
				Panel<GeneralPanel>(),
				Panel<SkyParallax>(),
				Panel<LightingPanel>(),
				Panel<RefactoringPanel>(),
				Panel<ScriptPanel>(),
				Panel<SpawnPanel>(),
				Panel<TexturePanel>(),
				Panel<TileMapPanel>(),
				Panel<WaypointPanel>(),
			});
			return root;
		}

		private static T Panel<T>() where T : EditorPanel
		{
			GameObject prefab = new GameObject(typeof(T).Name);
			prefab.MarkAsPrefabStandIn();
			T panel = prefab.AddComponent<T>();
			// These tests run in order on the new component. FilePanel, GeneralPanel, SkyParallax,
			// LightingPanel, SpawnPanel and WaypointPanel match no branch.
			if (panel is RefactoringPanel)
			{
				SceneFields.Set(panel, "selection", Child(prefab, "Selection").AddComponent<SpriteRenderer>());
				SceneFields.Set(panel, "target", Child(prefab, "Target").AddComponent<SpriteRenderer>());
			}
			else if (panel is ScriptPanel)
			{
				SceneFields.Set(panel, "lineMaterial", new Material(Shader.Find("Hidden/EditorLine")));
			}
			else if (panel is TexturePanel)
			{
				SceneFields.Set(panel, "decalBrush", Child(prefab, "DecalBrush").AddComponent<SpriteRenderer>());
				MeshRenderer textureBrush = Child(prefab, "TextureBrush").AddComponent<MeshRenderer>();
				textureBrush.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
				SceneFields.Set(panel, "textureBrush", textureBrush);
			}
			else if (panel is TileMapPanel)
			{
				SceneFields.Set(panel, "tileBox", Child(prefab, "TileBox").transform);
				SceneFields.Set(panel, "editedTilesBox", Child(prefab, "EditedTilesBox").transform);
				SceneFields.Set(panel, "selectedTexture", new Texture2D(8, 8));
				SceneFields.Set(panel, "oneWayTexture", new Texture2D(8, 8));
			}
			return panel;
		}

	}
}
