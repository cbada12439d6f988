/*
 * Serves as the abstract base for the editor's graph nodes. Each node stores its position, size
 * and one input pin, and draws them as a box inside its own GUILayout area. It also turns mouse
 * presses into selection, dragging or resizing. The selection list and the gesture flags are
 * static, so a press on one node starts a gesture that then moves every selected node.
 * HandleEvents hit-tests against the rects computed by the most recent BeginGUI. When a gesture
 * changed something, the mouse release records an undo through the editor.
 */
using System;
using System.Collections.Generic;
using Butcher.InGameEditor;
using UnityEngine;
namespace Butcher.BlockScript.Nodes
{
  [Serializable]
  public abstract class Node
  {
    /// <summary>
    /// Shared by every node and by the editor, which clears it on blank clicks and shows the menu
    /// of the first entry in its toolbar.
    /// </summary>
    [NonSerialized]
    public static List<Node> selected = new List<Node>();
    /// <summary>
    /// Rebuilt on each draw from x, y, width and height, so it is never saved.
    /// </summary>
    [NonSerialized]
    private Rect rect;
    [NonSerialized]
    private Rect hotAreaX;
    [NonSerialized]
    private Rect hotAreaY;
    /// <summary>
    /// One gesture at a time for all nodes: a MouseDown on one node sets these, every node's
    /// HandleEvents reads them, and MouseUp or ResetEvents clears them.
    /// </summary>
    private static bool isGUIDragged = false;
    private static bool isGUIScalingX = false;
    private static bool isGUIScalingY = false;
    /// <summary>
    /// Set only when a drag delta is non-zero, so a press and release without movement records no
    /// undo.
    /// </summary>
    private static bool changedByMouse = false;

    /// <summary>
    /// DeleteMe removes the node from this root's editorNodes, so it must be set before the node
    /// can be deleted.
    /// </summary>
    public Root subTree;
    public float x;
    public float y;
    public float width = 100;
    public float height = 80;
    public bool resizeable = true;
    public Pin input;
    [NonSerialized]
    public bool isPinHovered;

    public int startLine = -1;
    public int endLine = -1;

    public Node()
    {
      input = new Pin(this);
      input.offset = new Vector2(0f, 0.5f);
      input.isInput = true;
    }

    // helper methods for editor serialization purposes:
    public static void ListToArray<T>(ref T[] array, ref List<T> list)
    {
      array = list.ToArray();
    }

    /// <summary>
    /// Clears the list before refilling it, so a null array yields an empty list; the array is then
    /// nulled.
    /// </summary>
    public static void ArrayToList<T>(ref T[] array, ref List<T> list)
    {
      list.Clear();

      if (array != null)
      {
        list.AddRange(array);
      }

      array = null;
    }

    public virtual void OnSimpleDeserialize()
    {

    }

    ///<summary> Sets up for editing mode</summary>
    public void PrepareForEditor()
    {

    }

    public virtual void OnGUI(BlockScriptEditor editor)
    {
      this.BeginGUI(editor);
      this.EndGUI(editor);
    }

    protected void BeginGUI(BlockScriptEditor editor)
    {
      isPinHovered = false;//reset at the start for this iteration so extra events aren't risen.
      // Collect node's rect and it's boolean areas for editing events
      rect = new Rect(x, y, width, height);
      // Grab strips are 8 px along the right and bottom edges; for a 100x80 node at the origin, x
      // 92–100 resizes width, y 72–80 height, and the corner does both.
      if (resizeable)
      {
        hotAreaX = new Rect(rect.x + width - 8, rect.y, 8, height);
        hotAreaY = new Rect(rect.x, rect.y + height - 8, width, 8);
      }

      // Opens an area that EndGUI must close; pin and content coordinates inside it are relative
      // to the node.
      GUILayout.BeginArea(rect);
      GUI.Box(new Rect(0, 0, width, height), string.Empty);
      if (input != null)
      {
        input.OnGUI(editor);
      }

    }

    protected void EndGUI(BlockScriptEditor editor)
    {
      // The pin's top layer is drawn after the area is closed, so it can render outside the node's
      // box.
      GUILayout.EndArea();
      if (input != null)
      {
        input.OnTopGUI(editor);
      }
    }

    public virtual Pin[] GetInputPins()
    {
      if (input != null)
      {
        return new[] { input };
      }
      return new Pin[] { };
    }

    public virtual Pin[] GetOutputPins()
    {
      return new Pin[] { };
    }

    public virtual void HandleEvents(BlockScriptEditor editor, bool canMultiSelect)
    {
      Event currentEvent = Event.current;
      // Nodes ignore the mouse entirely while a wire is being connected.
      if (editor.pinConnectMode != PinConnectMode.NONE)
        return;

      if (rect.Contains(currentEvent.mousePosition))
      {
        bool hoverX = false;
        bool hoverY = false;

        if (resizeable)
        {
          hoverX = hotAreaX.Contains(currentEvent.mousePosition);
          hoverY = hotAreaY.Contains(currentEvent.mousePosition);

          if (!isPinHovered)
          {
            if (hoverX && hoverY)
            {
              Cursor.SetCursor(editor.cursorResizeXY, new Vector2(16, 16), CursorMode.Auto);
            }
            else if (hoverX)
            {
              Cursor.SetCursor(editor.cursorResizeX, new Vector2(16, 16), CursorMode.Auto);
            }
            else if (hoverY)
            {
              Cursor.SetCursor(editor.cursorResizeY, new Vector2(16, 16), CursorMode.Auto);
            }
          }
        }

        if (currentEvent.type == EventType.MouseDown)
        {
          if (currentEvent.button == 0) //left mouse button
          {
            isGUIScalingX = hoverX;
            isGUIScalingY = hoverY;
            // Scaling and dragging exclude each other; a press on the corner sets both scaling
            // flags.
            if (!isGUIScalingX && !isGUIScalingY)
            {
              isGUIDragged = true;
            }
          }

          // A press on an already selected node keeps the rest of the selection, so the whole
          // group can be dragged.
          if (selected.IndexOf(this) == -1)
          {
            if (canMultiSelect)
            {
              selected.Add(this);
            }
            else
            {
              selected.Clear();
              selected.Add(this);
            }
          }

          // Consuming the press stops the editor's blank-space MouseDown from clearing the
          // selection afterwards.
          currentEvent.Use();
        }
      }

      // All the rest of the events must be LMB
      if (currentEvent.button == 0)
      {
        if (isGUIDragged || isGUIScalingX || isGUIScalingY)
        {
          if (currentEvent.type == EventType.MouseDrag)
          {
            DragSelectedNodes(currentEvent);
            currentEvent.Use();
          }

          if (currentEvent.type == EventType.MouseUp)
          {
            isGUIDragged = false;
            isGUIScalingX = false;
            isGUIScalingY = false;

            if (changedByMouse)
            {
              editor.RegisterUndo("Mouse up");
            }

            changedByMouse = false;
          }
        }
      }
    }

    private static void DragSelectedNodes(Event e)
    {
      // Every selected node gets the same delta, whichever node started the gesture.
      for (int i = 0; i < selected.Count; ++i)
      {
        Node guiObject = selected[i];

        if (e.delta.x != 0 || e.delta.y != 0)
        {
          changedByMouse = true;
        }

        if (isGUIDragged)
        {
          guiObject.x += e.delta.x;
          guiObject.y += e.delta.y;
        }

        if (isGUIScalingX)
        {
          guiObject.width += e.delta.x;
        }

        if (isGUIScalingY)
        {
          guiObject.height += e.delta.y;
        }
      }
    }

    public static void ResetEvents()
    {
      isGUIDragged = false;
      isGUIScalingX = false;
      isGUIScalingY = false;
    }

    public void DrawSelection()
    {
      // Pulses the outline between 2 and 4 px around the node.
      float expand = 3 + Mathf.Sin(Time.time * 10);
      Rect rectS = new Rect(this.x - expand, this.y - expand, this.width + expand * 2, this.height + expand * 2);
      GUI.Box(rectS, string.Empty);
    }

    public bool CollidesWith(Node other, float minDistance = 0)
    {
      return CollidesXWith(other, minDistance) && CollidesYWith(other, minDistance);
    }

    /// <summary>
    /// Overlap test that minDistance widens: with this at x 0, width 100 and other at x 105, 100
    /// &gt; 105 fails, but with minDistance 10, 110 &gt; 105 passes.
    /// </summary>
    public bool CollidesXWith(Node other, float minDistance = 0)
    {
      return this.x < other.x + other.width + minDistance
            && this.x + this.width + minDistance > other.x;
    }

    public bool CollidesYWith(Node other, float minDistance = 0)
    {
      return this.y < other.y + other.height + minDistance
            && this.y + this.height + minDistance > other.y;
    }

    public virtual void DrawMenu(BlockScriptEditor editor)
    {
      DrawNodeEssentials(editor);
    }

    protected void DrawNodeEssentials(BlockScriptEditor editor)
    {
      CommonGUI.PushColor(Color.red);
      // Either the Delete key or the button deletes; an undo is registered here only on the key
      // path.
      var pressedDel = Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Delete;
      if (pressedDel || GUILayout.Button("Delete node"))
      {
        DeleteSelected();
      }
      if (pressedDel) editor.RegisterUndo("Deleted node [key]");
      CommonGUI.PopColor();
    }

    private static void DeleteSelected()
    {
      for (int i = 0; i < selected.Count; ++i)
      {
        selected[i].DeleteMe();
      }

      selected.Clear();
    }

    /// <summary>
    /// Only the input pin is disconnected here; output pins are not touched.
    /// </summary>
    protected virtual void DeleteMe()
    {
      subTree.editorNodes.Remove(this);

      if (input != null)
      {
        input.Disconnect();
      }
    }
  }
}
