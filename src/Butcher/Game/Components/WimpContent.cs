/*
 * Shows or hides its object once in Awake according to the Wimp DLC flag, inverted when
 * displayIfWimpNotInstalled is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.Components
{
    public class WimpContent : MonoBehaviour
    {
        [SerializeField]
        private bool displayIfWimpNotInstalled;

        private void Awake()
        {
            if (displayIfWimpNotInstalled)
            {
                gameObject.SetActive(!GameManager.isWimpDLCDownloaded);
            }
            else
            {
                gameObject.SetActive(GameManager.isWimpDLCDownloaded);
            }
        }
    }
}
