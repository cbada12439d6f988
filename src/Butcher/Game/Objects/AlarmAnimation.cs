/*
 * Each frame shows the light sprite at the sprite animation's current frame index, so lightSprites
 * needs an entry for every frame of that animation.
 */
using UnityEngine;
using Butcher.Game.Components;

namespace Butcher.Game.Objects
{
    public class AlarmAnimation : MonoBehaviour
    {
        [SerializeField]
        private SpriteAnimation spriteAnimation;
        [SerializeField]
        private Sprite[] lightSprites;
        [SerializeField]
        private Light2D light;
        [SerializeField]
        private SpriteRenderer lightRenderer;

        void Start()
        {


        }

        // Update is called once per frame
        void Update()
        {
            lightRenderer.sprite = this.lightSprites[spriteAnimation.animationFrame];
        }
    }
}
