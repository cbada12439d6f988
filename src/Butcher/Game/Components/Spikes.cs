/*
 * Sets up a spike trap from its spawner variant. It shows the matching normal sprite, gives the
 * hook core the matching blood sprite, and sizes the box collider to the sprite bounds shrunk by 4
 * units on x and y.
 */
using UnityEngine;
using Butcher.Core;
using Butcher.CameraUtils;
using Butcher.Game.Particles;
using Butcher.Game.Level;

namespace Butcher.Game.Components {
    public class Spikes : PausableMonoBehaviour
    {
        [SerializeField]
        private HookCore hookCore;

        [SerializeField]
        private SpriteRenderer spriteRenderer;
        
        [SerializeField]
        private Sprite[] normalSprites;

        [SerializeField]
        private Sprite[] bloodSprites;

        [Spawner(0)]
        [HideInInspector]
        public int Variant;

        private void Start() {
            // With no sprites, the sprite and collider keep their prefab values.
            if(normalSprites.Length == 0) {
                return;
            }

            // Out-of-range variants are clamped; for example, variant 7 with three sprites uses
            // index 2. The same index is used in bloodSprites.
            Variant = Mathf.Clamp(Variant, 0, normalSprites.Length - 1);
            var sprite = normalSprites[Variant];
            spriteRenderer.sprite = sprite;
            hookCore.bloodSprite = bloodSprites[Variant];

            BoxCollider collider = GetComponent<BoxCollider>();
            Bounds bounds = sprite.bounds;
            // A 32 by 16 sprite gives a 28 by 12 collider.
            collider.size = new Vector3(bounds.size.x - 4, bounds.size.y - 4, bounds.size.z);
            collider.center = bounds.center;
        }
    }
}
