using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Butcher.BlockScript.Nodes;
using Butcher.CameraUtils;
using Butcher.InGameEditor;
using UnityEngine;

namespace Butcher.BlockScript
{
  /// <summary>
  /// Owns the edited Root while editing is active; Root is null outside Edit/StopEdit, and drawing,
  /// input handling and Update all dereference it without checking.
  /// </summary>
  public class BlockScriptEditor
  {
    public Root root;

    public Texture2D cursorResizeX;
    public Texture2D cursorResizeY;
    public Texture2D cursorResizeXY;
    public Texture2D cursorConnect;
    public Texture2D waitIcon;
    public GUIStyle leftAlignedPin;
    public GUIStyle rightAlignedPin;

    //Context menu related stuff:
    Rect contextMenuArea;
    bool isContextMenu = false;

    bool isMultiSelect;
    private CreationMenu creationMenu;
    private QuickAccessMenu quickAccessMenu;

    private float undoPlannedTime = -1f;
    bool lockUndo;

    //We are currently connecting some node's pin to something
    public PinConnectMode pinConnectMode = PinConnectMode.NONE;
    Pin connectingPin;
    Pin tempPin = new Pin(null);

    public BlockScriptEditor()
    {
      root = null;
      creationMenu = new CreationMenu(this);
      quickAccessMenu = new QuickAccessMenu(this);
      Init();
    }

    public Vector2 ContextMenuPos
    {
      get { return new Vector2(contextMenuArea.x, contextMenuArea.y); }
    }

    public void HideContextMenu()
    {
      isContextMenu = false;
    }

    /// Connect wire's input pin to node's output pin:
    public void StartConnectingToInput(Pin nodePin)
    {
      tempPin.Disconnect();
      tempPin.isInput = true;
      nodePin.ConnectToInput(tempPin);

      connectingPin = nodePin;
      pinConnectMode = PinConnectMode.CONNECT_TO_INPUT;
      // Blocks the delayed undo from being planned while a wire is being dragged; DrawWorkplace
      // clears the lock again on the next pass.
      lockUndo = true;
    }

    /// Connect wire's output pin to node's input pin:
    public void StartConnectingToOutput(Pin nodePin)
    {
      tempPin.Disconnect();
      tempPin.isInput = false;
      nodePin.ConnectToOutput(tempPin);

      connectingPin = nodePin;
      pinConnectMode = PinConnectMode.CONNECT_TO_OUTPUT;
      lockUndo = true;
    }

    public Pin TempPin
    {
      get { return tempPin; }
    }

    public Pin ConnectingPin
    {
      get { return connectingPin; }
    }

    public void FinishConnectingToInput(Pin newPin)
    {
      // The temporary wire is dropped first, so the real link is the only connection left on
      // ConnectingPin.
      TempPin.Disconnect();
      ConnectingPin.ConnectToInput(newPin);
      StopConnecting();
    }

    public void FinishConnectingToOutput(Pin newPin)
    {
      TempPin.Disconnect();
      ConnectingPin.ConnectToOutput(newPin);
      StopConnecting();
    }

    public void StopConnecting()
    {
      pinConnectMode = PinConnectMode.NONE;
      tempPin.Disconnect();
    }

    public void ResetState()
    {
      undoPlannedTime = -1;
    }

    /// You will see the thing in code that puts undo intentionally not at the
    /// end of method, but here some time after onGUI's last code paint window.
    /// This is caused by OnGUI's issue that GUI and our draw calls needs to
    /// be in OnGUI[for GUI] and OnRender[for draw calls]. Hence the delay
    /// between called GUI change(register undo for changed), and drawing the
    /// window.
    /// I have also experimented with consuming events in OnView, but drawing
    /// needs be done there too. And at that phase the user just sees empty
    /// editor windows, as if it was not updated.
    /// P.S.: Also you can consider this being workaround for the issue, that
    /// OnGUI runs more than one time per frame, and huge blow up of undo
    /// states.
    public void RegisterUndo(string name)
    {
      undoPlannedTime = -1f;

      MemoryStream stream = new MemoryStream();
      SimpleTextSerializer serializer = new SimpleTextSerializer();
      ScriptSaveData data = new ScriptSaveData()
      {
        root = this.root,
        selected = Butcher.BlockScript.Nodes.Node.selected.ToArray()
      };

      serializer.Serialize(stream, data);

      // Rewinds the stream so that Activate can read it; Activate also seeks to the start itself.
      stream.Seek(0, SeekOrigin.Begin);
      UndoEntry undoEntry = new UndoEntry(this)
      {
        name = name,
        stream = stream
      };

      UndoManager.SaveUndo(undoEntry);
    }

    public void LoadState()
    {
    }

    public void Edit()
    {
      if (root == null)
      {
        root = new Root();
        root.editorNodes = new List<Node>();
      }

      // Gives the undo history a base state to return to before the first edit.
      RegisterUndo("Editor started");
    }

    public void StopEdit()
    {
      Butcher.BlockScript.Nodes.Node.selected.Clear();
      root = null;
    }

    private void Init()
    {
      cursorResizeX = Resources.Load<Texture2D>("Icons/Cursors/ResizeX");
      cursorResizeY = Resources.Load<Texture2D>("Icons/Cursors/ResizeY");
      cursorResizeXY = Resources.Load<Texture2D>("Icons/Cursors/ResizeXY");
      cursorConnect = Resources.Load<Texture2D>("Icons/Cursors/Connect");
      waitIcon = Resources.Load<Texture2D>("Icons/Wait");

      // GUI.skin can only be read inside an OnGUI call, so the editor has to be created from GUI
      // code.
      leftAlignedPin = new GUIStyle(GUI.skin.label);
      rightAlignedPin = new GUIStyle(GUI.skin.label);

      leftAlignedPin.alignment = TextAnchor.MiddleLeft;
      rightAlignedPin.alignment = TextAnchor.MiddleRight;
    }

    public void DrawToolbar()
    {
      if (Node.selected.Count > 0)
      {
        Node.selected[0].DrawMenu(this);

        if (GUILayout.Button("Clone"))
        {
          CloneNodes(Node.selected);
        }
      }
    }

    // Draw nodes on the scrollable area
    public void DrawWorkplace()
    {
      // Cleared on every draw pass, so a lock set while connecting only holds until the next draw.
      lockUndo = false;
      Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
      // The 20000 by 20000 area is the whole canvas, offset by the scroll position; a node placed
      // outside it is clipped.
      GUILayout.BeginArea(new Rect(root.scroll.x, root.scroll.y, 20000, 20000));
      List<Node> nodes = root.editorNodes;

      // Draw selections under nodes:
      for (int i = 0; i < Node.selected.Count; i++)
      {
        Node.selected[i].DrawSelection();
      }

      for (int i = 0; i < nodes.Count; i++)
      {
        nodes[i].OnGUI(this);
      }

      if (pinConnectMode != PinConnectMode.NONE)
      {
        tempPin.OnTopGUI(this);
      }

      GUILayout.EndArea();

      if (isContextMenu)
      {
        GUI.ModalWindow(2, contextMenuArea, DrawContextMenu, "Menu");
      }
    }

    public void HandleInputEvents(Rect toolsRect)
    {
      // Handle events for nodes only if some GUI element changed
      // So unnecessary events will be ignored
      if (GUI.changed)
      {
        // Any GUI control change ends an in-progress node drag or resize.
        Butcher.BlockScript.Nodes.Node.ResetEvents();
      }

      HandleEvents(toolsRect);

      // register undo if there was some change in the nodes, and there was no drag like mouse input	
      if (GUI.changed && !lockUndo)
      {
        // The undo is delayed by 0.2 s and pushed back by each later change; with Time.time 5.0 it
        // is taken once the time passes 5.2 with no further change.
        undoPlannedTime = Time.time + 0.2f;
      }

      // If there was register undo requested, but undo was made in the last frame
      if (Time.time > undoPlannedTime && undoPlannedTime > 0f)
      {
        undoPlannedTime = -1;
        RegisterUndo("GUI change");
      }
    }

    public void Update()
    {
      Vector2 scrollerPos = SideScroller.Instance.Position;
      // The scroller's x grows in the opposite direction to the canvas, so it is flipped before
      // scaling into GUI pixels.
      scrollerPos.x *= -1;
      root.scroll = scrollerPos * Pixelation.Instance.Scale;
      isMultiSelect = Input.GetKey(KeyCode.LeftControl);

      if (Input.GetKeyDown(KeyCode.Escape))
      {
        StopConnecting();
        isContextMenu = false;
      }
    }

    public void UpdateView()
    {
      Butcher.BlockScript.Nodes.Node.selected.Clear();
    }

    // Using runtime storing of editor state:
    private void CloneNodes(List<Node> nodes)
    {
      if (nodes.Count == 0)
      {
        return;
      }

      // Only used as a set of the nodes being cloned.
      Dictionary<Node, bool> insideMap = new Dictionary<Node, bool>();
      Dictionary<Pin, Pin[]> connectionMap = new Dictionary<Pin, Pin[]>();

      for (int i = 0; i < nodes.Count; i++)
      {
        insideMap[nodes[i]] = true;
        // no actual "tree" yet since we dont add ourselves
        nodes[i].subTree = null;
      }

      List<Pin> outPins = new List<Pin>();
      List<Pin> inPins = new List<Pin>();
      //Remove nodes, but store outer connections to rebuild after.
      FilterConnectedOutside(outPins, inPins, nodes, insideMap);

      // Links to nodes outside the selection are saved and then cut, so the clone contains only
      // internal wiring; they are put back on the originals afterwards.
      for (int i = 0; i < inPins.Count; i++)
      {
        Pin pin = inPins[i];
        if (pin.sources.Count > 0)
        {
          connectionMap[pin] = pin.sources.ToArray();
        }
        pin.Disconnect();
      }

      for (int i = 0; i < outPins.Count; i++)
      {
        Pin pin = outPins[i];

        if (pin.targets.Count > 0)
        {
          connectionMap[pin] = pin.targets.ToArray();
        }
        pin.Disconnect();
      }

      SimpleTextSerializer serializer = new SimpleTextSerializer();

      MemoryStream stream = new MemoryStream();

      serializer.Serialize(stream, nodes.ToArray());
      stream.Seek(0, SeekOrigin.Begin);

      // Serializing and then deserializing produces deep copies with their own pins, still wired
      // to each other inside the copy.
      Node[] newNodes = serializer.Deserialize(stream) as Node[];

      // The copies are added with an offset of 100, 100 so they do not sit on top of the
      // originals.
      root.AddAllNodes(newNodes, 100, 100);

      // Outside links are restored on the original nodes only; the clones are never wired to
      // outside nodes.
      for (int i = 0; i < inPins.Count; i++)
      {
        Pin pin = inPins[i];

        if (connectionMap.ContainsKey(pin))
        {
          Pin[] connectTo = connectionMap[pin];

          for (int j = 0; j < connectTo.Length; j++)
          {
            pin.ConnectToOutput(connectTo[j]);
          }
        }
      }

      for (int i = 0; i < outPins.Count; i++)
      {
        Pin pin = outPins[i];

        if (connectionMap.ContainsKey(pin))
        {
          Pin[] connectTo = connectionMap[pin];

          for (int j = 0; j < connectTo.Length; j++)
          {
            pin.ConnectToInput(connectTo[j]);
          }
        }
      }

      // rejoin all the nodes to their tree
      for (int i = 0; i < nodes.Count; i++)
      {
        nodes[i].subTree = root;
      }
    }

    /// <summary>
    /// Collects each pin of the given nodes that has at least one link to a node outside insideMap;
    /// a pin is added at most once because of the break.
    /// </summary>
    private void FilterConnectedOutside(List<Pin> outPins, List<Pin> inPins, List<Node> nodes, Dictionary<Node, bool> insideMap)
    {
      //Get out connections:
      for (int i = 0; i < nodes.Count; i++)
      {
        Node node = nodes[i];
        Pin[] nodeOutPins = node.GetOutputPins();
        Pin[] nodeInPins = node.GetInputPins();

        for (int j = 0; j < nodeInPins.Length; j++)
        {
          List<Pin> sources = nodeInPins[j].sources;

          for (int k = 0; k < sources.Count; k++)
          {
            Pin sourcePin = sources[k];
            if (sourcePin.parentNode != null)
            {
              if (!insideMap.ContainsKey(sourcePin.parentNode))
              {
                inPins.Add(nodeInPins[j]);
                break;
              }
            }
          }
        }

        for (int j = 0; j < nodeOutPins.Length; j++)
        {
          List<Pin> targets = nodeOutPins[j].targets;

          for (int k = 0; k < targets.Count; k++)
          {
            Pin targetPin = targets[k];
            if (targetPin.parentNode != null && !insideMap.ContainsKey(targetPin.parentNode))
            {
              outPins.Add(nodeOutPins[j]);
              break;
            }
          }
        }
      }
    }

    private void DrawContextMenu(int id)
    {
      // The modal window's callback is the place where outside clicks show up, as Ignore events.
      if (!contextMenuArea.Contains(Event.current.mousePosition) && Event.current.type == EventType.Ignore)
      {
        //The user clicked outside the context menu, so just hide it:
        isContextMenu = false;
      }

      GUILayout.BeginHorizontal();
      // Menu positions are given in canvas space by subtracting the scroll.
      creationMenu.DrawMenu(root.scroll);
      quickAccessMenu.DrawMenu(root.scroll);

      GUILayout.EndHorizontal();
    }

    public void HandleEvents(Rect toolsRect)
    {
      // test if we are interacting with the tool side
      // so not to drag under the tools!
      if (toolsRect.Contains(Event.current.mousePosition))
      {
        return;
      }
      //Correct position of the temporary pin, when we connect to something:
      tempPin.offset = Event.current.mousePosition - root.scroll;

      // Ctrl plus a left click cancels a connection in progress; otherwise it opens the 300 by 300
      // create menu at the mouse.
      if (Event.current.type == EventType.MouseUp && Event.current.button == 0 && Event.current.control)
      {
        if (pinConnectMode != PinConnectMode.NONE)
        {
          StopConnecting();
        }
        else
        {
          isContextMenu = true;
          contextMenuArea = new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, 300, 300);
        }
      }
      //UI elements are drawn last, so we need to move mouse position to the other space
      Event.current.mousePosition -= root.scroll;

      List<Node> nodes = root.editorNodes;
      // Static event handling affecting all boxes e.g. drag all and similar
      // handling events for each node
      for (int i = 0; i < nodes.Count; i++)
      {
        nodes[i].HandleEvents(this, isMultiSelect);
      }

      Event evt = Event.current;
      // Nodes call Use() on clicks that hit them, which changes the event type, so a MouseDown
      // that is still here landed on empty canvas.
      if (evt.button == 0 && evt.type == EventType.MouseDown)
      {
        if (pinConnectMode != PinConnectMode.NONE)
        {
          StopConnecting();
          RegisterUndo("Pin connect stop");
        }
        // clicked on a empty space so lets deselect everything.
        Butcher.BlockScript.Nodes.Node.selected.Clear();
      }
    }

    [Serializable]
    public class ScriptSaveData
    {
      public Root root;
      public Node[] selected;
    }

    // Stores undo state in memory stream using serialization
    private class UndoEntry : UndoManager.IUndoEntry
    {
      public string name = string.Empty;
      public MemoryStream stream;

      BlockScriptEditor editor;

      public UndoEntry(BlockScriptEditor editor)
      {
        this.editor = editor;

      }
      /// <summary>
      /// Any wire connection in progress is dropped, and the current scroll is kept so that undo
      /// does not move the view.
      /// </summary>
      public void Activate()
      {
        editor.StopConnecting();
        editor.connectingPin = null;

        SimpleTextSerializer serializer = new SimpleTextSerializer();
        Vector2 prevScroll = editor.root != null ? editor.root.scroll : Vector2.zero;

        stream.Seek(0, SeekOrigin.Begin);
        ScriptSaveData data = serializer.Deserialize(stream) as ScriptSaveData;

        editor.root = data.root;
        editor.root.scroll = prevScroll;

        Butcher.BlockScript.Nodes.Node.selected.Clear();
        Butcher.BlockScript.Nodes.Node.selected.AddRange(data.selected);
      }

      public void Dispose()
      {
        stream.Dispose();
      }

      public override string ToString()
      {
        return name;
      }
    }
  }

  public class ContextMenuItem
  {
    public string name;
    public Func<BlockScriptEditor, bool> enabled = (BlockScriptEditor parent) => { return true; };
    public Func<BlockScriptEditor, Vector2, Butcher.BlockScript.Nodes.Node> create;
  }

  //A context menu that appears when the user control-clicks on the blank space in the editor
  public class ContextMenu
  {
    string title;
    ContextMenuItem[] menuItems;
    BlockScriptEditor parent;

    public ContextMenu(string title, ContextMenuItem[] menuItems, BlockScriptEditor parent)
    {
      this.title = title;
      this.menuItems = menuItems;
      this.parent = parent;
    }

    public void DrawMenu(Vector2 scrollView)
    {
      GUILayout.BeginVertical();
      GUILayout.Label(title);

      for (int i = 0; i < menuItems.Length; i++)
      {
        var item = menuItems[i];
        if (item.enabled(parent) && GUILayout.Button(item.name))
        {
          // New nodes are placed 100, 100 up and left of the click, in canvas space.
          parent.root.AddAllNodes(new[] { item.create(parent, (parent.ContextMenuPos - scrollView) - new Vector2(100, 100)) }, 0, 0);
          //After adding, hide the menu:
          parent.HideContextMenu();
          parent.RegisterUndo("Create");
        }
      }

      GUILayout.EndVertical();
    }
  }

  public class CreationMenu
  {
    /// <summary>
    /// Shared by every editor; the list holds only Note.
    /// </summary>
    static ContextMenuItem[] menuItems = new[] {
      new ContextMenuItem {
        name = "Note",
        enabled = (parent) => { return true; },
        create = (parent, position) => {
          return new Butcher.BlockScript.Nodes.Note {
            x = position.x,
            y = position.y
          };
        },
      },
    };

    ContextMenu menu;

    public CreationMenu(BlockScriptEditor parent)
    {
      menu = new ContextMenu("Create new node:", menuItems, parent);
    }

    public void DrawMenu(Vector2 scrollView)
    {
      menu.DrawMenu(scrollView);
    }
  }
}
