using UnityEngine;

namespace UnityShared.Menu
{
    /// <summary>
    /// Base for components that GameMenu notifies on show, with the top-level submenu and the data
    /// passed in, and on hide.
    /// </summary>
    public abstract class MenuRunner : MonoBehaviour
    {
        public abstract void OnShow(SubMenu topLevel, object data);

        public abstract void OnHide();
    }
}
