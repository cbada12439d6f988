/*
 * Calls an IMenuActionHandler's CleanUp when this object is destroyed, tying the handler's cleanup
 * to the UI object's lifetime.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityShared;
using UnityEngine.UI;
using UnityShared.Menu;

namespace UnityShared.Menu
{
    public class MenuActionHandlerEvents : MonoBehaviour
    {
        private IMenuActionHandler menuActionHandler;

        public void SetHandler(IMenuActionHandler handler)
        {
            menuActionHandler = handler;
        }

        /// <summary>
        /// SetHandler must have been called before this object is destroyed.
        /// </summary>
        void OnDestroy()
        {
            menuActionHandler.CleanUp();
        }
    }
}
