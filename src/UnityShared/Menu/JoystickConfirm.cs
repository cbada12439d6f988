/*
 * Panel showing an action name and the key mapped to it, both upper-cased; Show fills the text and
 * activates the panel, and Hide deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Input;

namespace UnityShared.Menu
{
    public class JoystickConfirm : MonoBehaviour
    {
        [SerializeField]
        private Text actionName;
        [SerializeField]
        private Text keyName;

        public void Show(string action, GameKeyCode mappedKey)
        {
            actionName.text = action.ToUpper();
            // The key text is the enum member's name.
            keyName.text = mappedKey.ToString().ToUpper();
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
