/*
 * Locks or unlocks a button by turning off its Selectable's interactable flag and showing an
 * optional lock icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityShared.Menu
{
    public class LockableButton : MonoBehaviour
    {
        public Image lockImage;

        public void SetLocked(bool locked)
        {
            if (lockImage != null)
            {
                Text textComponent = GetComponentInChildren<Text>();
                if (textComponent != null)
                {
                    // Places the icon half the text's preferred width left of this object's
                    // center; for example width 120 gives x = -60.
                    lockImage.transform.localPosition = new Vector3(-textComponent.preferredWidth * 0.5f, 0f);
                }
                lockImage.gameObject.SetActive(locked);
            }

            // A Selectable is required on this same object.
            Selectable se = GetComponent<Selectable>();
            se.interactable = !locked;
        }
    }
}
