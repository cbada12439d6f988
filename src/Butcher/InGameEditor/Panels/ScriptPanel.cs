/*
 * Editor panel that hosts a block-script editor. Awake creates the editor and gives the serialized
 * line material to Pin. Enabling and disabling the panel start and stop editing. The base panel's
 * workspace, window, mouse and update hooks are each forwarded to the matching editor call.
 */
using UnityEngine;



using Butcher.BlockScript;

using Butcher.BlockScript.Nodes;

using Butcher;

using UnityShared.Common;

using Butcher.Game.Level;

using Butcher.CameraUtils;

namespace Butcher.InGameEditor.Panels
{
	public class ScriptPanel : EditorPanel
	{
		[SerializeField]
		private Material lineMaterial;

		private BlockScriptEditor editor;

		public ScriptPanel ()
		{
		}

		public override string ToString ()
		{
			return "Script";
		}

		void Awake ()
		{
			editor = new BlockScriptEditor ();
			Pin.lineMaterial = lineMaterial;
		}

		void OnEnable ()
		{
			editor.Edit ();
		}

		void OnUndoLoad ()
		{

		}

		void OnDestroy ()
		{
		}

		void OnDisable ()
		{
			editor.StopEdit ();
		}

		protected override void DoEditorWorkspace ()
		{
			editor.DrawWorkplace ();
		}

		protected override void DoEditorWindow ()
		{
			editor.DrawToolbar ();
		}

		protected override void HandleMouseEvents (Rect area)
		{
			editor.HandleInputEvents (area);
		}

		protected override void Update ()
		{
			base.Update ();
			editor.Update ();
		}
	}
}
