/*
 * Panel used by GameMenu while recording a joystick's ignored inputs. Show sets the joystick name
 * and hides the confirmation text, and ShowConfirmation reveals that text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityShared.Menu
{
    public class JoystickDetectPanel : MonoBehaviour
    {
        [SerializeField]
        private Text joystickName;
        [SerializeField]
        private Text confirmation;

        private string originalNumberText;

        public void Show(string name, int number)
        {
            // This reads GameMenu.MainMenu, so a GameMenu must have been shown first.
            joystickName.text = GameMenu.MainMenu.CurrentStyle.StylizeText(name);
            confirmation.gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        public void ShowConfirmation()
        {
            confirmation.gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
