/*
 * Steps a SpriteRenderer through a window of sprite frames on a repeating Invoke timer. Each tick
 * advances animationFrame inside the window from start to start+total and shows that sprite.
 */
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Components
{
    public class SpriteAnimation : PausableMonoBehaviour
    {
        [HideInInspector]
        public int animationFrame;

        [SerializeField]
        private float startDelay = 0.2f;

        [SerializeField]
        private Sprite[] spriteFrames = new Sprite[0];
        
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        /// <summary>
        /// First index and length of the frame window that is being cycled.
        /// </summary>
        private int start;
        private int total;

        private void Awake()
        {
            if(spriteRenderer == null)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }

            total = spriteFrames.Length;
            // Starts the timer; each later SetDelay call replaces it.
            SetDelay(startDelay);
        }

        public SpriteRenderer SpriteRenderer {
            get {
                return spriteRenderer;
            }
        }

        public void SetFrames(Sprite[] sprites){
            SetFrames(sprites, 0, sprites.Length);
        }

        public void SetFrames(Sprite[] sprites, int start, int total){
            spriteFrames = sprites;

            this.start = start;
            this.total = total;

            // Advances one frame straight away so the new sprites appear without waiting for the
            // next tick.
            Animation();
        }

        public void SetDelay(float delay){
            CancelInvoke("Animation");
            // Cancelling first keeps only one repeating schedule running.
            InvokeRepeating("Animation", delay, delay);
        }

        private void Animation()
        {
            if (spriteFrames.Length > 0 && total > 0)
            {
                // The added total handles negative remainders, so a frame outside the window wraps
                // into it. For example, with start 4 and total 3, frame 6 becomes 4, and frame 1
                // becomes 5 because (-2 % 3 + 3) % 3 is 1.
                animationFrame = start + ((animationFrame - start + 1) % total + total) % total;
                // The clamp keeps the index valid if the window extends past the array.
                spriteRenderer.sprite = spriteFrames[Mathf.Clamp(animationFrame, 0, spriteFrames.Length - 1)];
            }
        }
    }
}
