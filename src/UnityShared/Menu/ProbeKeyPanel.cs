/*
 * Panel shown while a key binding is captured: Show sets the upper-cased action name and activates
 * it, UpdateCombination replaces the key text, and Hide deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UnityShared.Menu
{
    public class ProbeKeyPanel : MonoBehaviour
    {
        [SerializeField]
        private Text actionName;
        [SerializeField]
        private Text combinationText;

        public void Show(string action)
        {
            actionName.text = action.ToUpper();
            gameObject.SetActive(true);
        }

        /// <summary>
        /// GameMenu sets an empty string before capture starts, then calls this only when the
        /// captured key count changes.
        /// </summary>
        public void UpdateCombination(string text)
        {
            combinationText.text = text;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
