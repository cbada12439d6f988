/*
 * Keeps a linear undo history of editor states in a linked list, with currentUndoState pointing at
 * the entry that matches the level as it now stands. SaveUndo drops every entry after that
 * pointer, appends the new one and trims the oldest entries beyond maxUndoEntries. Undo, Redo and
 * the dropdown in DrawUndoGUI move the pointer and call Activate on the entry it lands on.
 * LevelUndoEntry snapshots the whole level into memory when constructed and loads that snapshot
 * back on Activate.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Butcher.Game.Environment;
using Butcher.Game.Level;

namespace Butcher.InGameEditor {
  public static class UndoManager {
    public class LevelUndoEntry : IUndoEntry {
      string tempPath;
      string name;
      MemoryStream stream;

      public LevelUndoEntry(string name) {
        this.name = name;
        // The snapshot is taken when the entry is built, so the entry holds the level as it is at
        // save time.
        stream = LevelIO.SaveTempLevel();
      }

      public void Dispose() {
        stream.Dispose();
      }

      public void Activate() {
        LevelIO.LoadTempLevel(stream);
        EditorManager.Instance.OnUndoLoad();
      }

      public override string ToString() {
        return name;
      }
    }

    public interface IUndoEntry {
      void Activate();
      void Dispose();
    }


    static int undoDropDownID = CommonGUI.GetNextContentID();
    static LinkedList<IUndoEntry> undoEntries = new LinkedList<IUndoEntry>();    
    static LinkedListNode<IUndoEntry> currentUndoState = null;
    static int maxUndoEntries = 10;

    public static bool IsUndoAvailable() {
      // The current entry is the present state, so undo needs an older one: after the first save
      // there is a single entry and nothing to undo.
      return currentUndoState != null && currentUndoState.Previous != null;
    }
    public static bool IsRedoAvailable() {
      return currentUndoState != null && currentUndoState.Next != null;
    }

    public static void SaveLevelUndo(string changeName) {
      SaveUndo(new LevelUndoEntry(changeName));
    }
    public static void SaveUndo(IUndoEntry entry) {
      // before inserting, delete all states after this one
      if (currentUndoState != null) {
        // After two undos from the end of a five-entry list, the last two entries are disposed and
        // removed before the new one is appended.
        while (undoEntries.Last != currentUndoState && undoEntries.Count > 0) {
          var entry2 = undoEntries.Last.Value;
          entry2.Dispose();
          undoEntries.RemoveLast();
        }
      }

      undoEntries.AddLast(entry);
      currentUndoState = undoEntries.Last;


      // Remove excessive entries
      while (undoEntries.Count > maxUndoEntries) {
        // With maxUndoEntries at 10, an eleventh save disposes and removes the oldest entry,
        // leaving ten.
        var entry2 = undoEntries.First.Value;
        entry2.Dispose();
        undoEntries.RemoveFirst();
      }
    }

    /// <summary>
    /// Steps back and then deletes the entry stepped back from, so the undone change cannot be redone.
    /// </summary>
    public static void HardUndo() {
      if (Undo()) {
        currentUndoState.Next.Value.Dispose();
        undoEntries.Remove(currentUndoState.Next);
      }
    }

    public static bool Undo() {
      if (currentUndoState == null) {
        return false;
      }
      if (currentUndoState.Previous != null) {
        currentUndoState = currentUndoState.Previous;
        currentUndoState.Value.Activate();
        return true;
      }
      return false;
    }
    
    public static void Redo() {
      if (currentUndoState == null) {
        return;
      }
      if (currentUndoState.Next != null) {
        currentUndoState = currentUndoState.Next;
        currentUndoState.Value.Activate();
      }
    }


    public static void DrawUndoGUI() {
      GUILayout.BeginHorizontal();

      if (CommonGUI.EnabledButton("Undo", IsUndoAvailable(), GUILayout.Width(60))) {
        Undo();
      }
      if (CommonGUI.EnabledButton("Redo", IsRedoAvailable(), GUILayout.Width(60))) {
        Redo();
      }

      var current = currentUndoState != null ? currentUndoState.Value : null;
      var newEntry = CommonGUI.DropDown(undoDropDownID, undoEntries, current, GUILayout.Width(80));
      if (current != newEntry && newEntry != null) {
        // Find looks the chosen entry up in the list; entries after it are kept, so Redo can still
        // step forward from there.
        currentUndoState = undoEntries.Find(newEntry);
        if (currentUndoState != null) {
          currentUndoState.Value.Activate();
        }
      }

      GUILayout.EndHorizontal();
    }
  }
}
