/*
 * Each frame copies a flash level held by GameManager onto a tinted sprite, using the blood level
 * or the explosion level depending on isBlood, and hides the sprite when the level is zero or
 * below.
 */
using UnityEngine;

namespace Butcher.Game.UI.HUDElements {
    public class HUDExplosionFlash : MonoBehaviour {
        [SerializeField] public bool isBlood;
        [SerializeField] public Color color = Color.red;

        [SerializeField] public float maxAlpha = 0.5f;

        private SpriteRenderer flashSprite;

        void Awake() {
            flashSprite = GetComponent<SpriteRenderer>();
            flashSprite.enabled = false;
        }

        /// <summary>
        /// Hides the sprite on unpause; Update shows it again on the next frame if the level is
        /// still positive.
        /// </summary>
        void OnUnpauseGame() {
            flashSprite.enabled = false;
        }

        // Update is called once per frame
        void Update() {
            var value = isBlood ? GameManager.Instance.bloodFlash.Value : GameManager.Instance.explosionFlash.Value;
            if(value > 0) {
                flashSprite.enabled = true;
                // Alpha scales the level by maxAlpha, so a level of 0.6 with the default 0.5 draws
                // alpha 0.3.
                flashSprite.color = new Color(color.r, color.g, color.b, value * maxAlpha);
            } else {
                flashSprite.enabled = false;
            }
        }
    }
}
