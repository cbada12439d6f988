using UnityEngine.EventSystems;

namespace UnityShared.Menu {
  /// <summary>
  /// What a menu entry does: attached to its element when the entry is built, cleaned up with it.
  /// </summary>
  public interface IMenuActionHandler {
    void AttachTo(UIBehaviour element);
    void CleanUp();
  }
}
