/*
 * Defines a resizable node with no pins that shows free text in a tinted box. The text is edited
 * through a text area in the toolbar menu.
 */
using System;
using UnityEngine;
using Butcher.InGameEditor;

namespace Butcher.BlockScript.Nodes
{
  [Serializable]
  public class Note : Node
  {
    public string noteText = string.Empty;
    public Note() : base()
    {
      // With no input pin, drawing skips pin rendering, GetInputPins returns empty, and deletion
      // disconnects nothing.
      this.input = null;
    }

    public override void OnGUI(BlockScriptEditor editor)
    {
      CommonGUI.PushColor(new Color(1.0f, 0.5f, 1.0f));
      BeginGUI(editor);

      GUILayout.BeginArea(new Rect(20, 10, width - 40, height - 20));
      GUILayout.Label("Note:");
      GUILayout.Label(noteText);
      GUILayout.EndArea();

      EndGUI(editor);
      CommonGUI.PopColor();
    }

    public override void DrawMenu(BlockScriptEditor editor)
    {
      GUILayout.Label("Note:");

      noteText = GUILayout.TextArea(noteText);
      DrawNodeEssentials(editor);
    }
  }
}
