/*
 * Shows a text message for a set number of seconds and then hides the box.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.HUDElements {
    public class HUDMessages : MonoBehaviour {
        [SerializeField] private Text messageContainer;

        public void SetMessage(string message, float timeout) {
            // Turning the box off and on makes its components run OnEnable again for each new
            // message, and cancelling the pending hide gives the new message its full timeout.
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            messageContainer.text = message;
            CancelInvoke("HideMessage");
            Invoke("HideMessage", timeout);
        }
        void HideMessage() {
            gameObject.SetActive(false);
        }
    }
}
