/*
 * Flashes a tinted sprite when a tracked value moves in the chosen direction, for example red when
 * health drops. UpdateVal compares each new value with the last one and starts the Fade coroutine
 * on a qualifying change. Any new update or an unpause cancels a fade that is still running.
 */
using UnityEngine;
using System.Collections;
using System;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDChangeFlash : HUDValue {
        public bool isNegativeFlash = true;

        public Color color = Color.red;
        [SerializeField] private float fadeOutSpeed = 0.03f;
        [SerializeField] private float maxFlash = 0.3f;

        private SpriteRenderer flashSprite;

        /// <summary>
        /// -1 means there is no previous value, so the next update only records its value; any
        /// negative stored value is treated the same way.
        /// </summary>
        private float oldValue = -1;
        private float flash;

        private Coroutine currentFade;

        void Awake() {
            flashSprite = GetComponent<SpriteRenderer>();
            flashSprite.enabled = false;
        }

        public override void Reset() {
            oldValue = -1;
            flashSprite.enabled = false;
        }

        public override void SetValue(int index, float value) {
            UpdateVal(value);
        }

        void OnUnpauseGame() {
            flashSprite.enabled = false;
            if(currentFade != null) {
                StopCoroutine(currentFade);
                currentFade = null;
            }
        }

        void UpdateVal(float value) {
            // Stops a running fade so only one coroutine drives the sprite; a new qualifying
            // change then restarts the flash at full strength.
            if(currentFade != null) {
                flashSprite.enabled = false;
                StopCoroutine(currentFade);
                currentFade = null;
            }

            if(oldValue < 0) {
                flashSprite.enabled = false;
                oldValue = value;
                return;
            }

            var change = value - oldValue;
            oldValue = value;

            // A change of zero does not flash in either mode.
            if(isNegativeFlash && change < 0 || !isNegativeFlash && change > 0) {
                flash = maxFlash;
                currentFade = StartCoroutine(Fade());
            }
        }

        /// <summary>
        /// Alpha starts at maxFlash and drops by fadeOutSpeed once per frame, so the defaults draw
        /// 0.3, 0.27, ... 0.03 over about 10 frames whatever the frame rate, then hide the sprite.
        /// </summary>
        public IEnumerator Fade() {
            flashSprite.enabled = true;
            while(flash > 0) {
                flashSprite.color = new Color(color.r, color.g, color.b, flash);
                flash -= fadeOutSpeed;
                if(flash < 0) flash = 0;

                yield return new WaitForEndOfFrame();
            }
            flash = 0;
            flashSprite.enabled = false;
            currentFade = null;
        }

        public override void SetValue(int index, string value) {
            int val;
            if(int.TryParse(value, out val)) {
                UpdateVal(val);
            }
        }
    }
}
