/*
 * Marks a trigger volume as liquid. It tells whatever enters or leaves, by SendMessage to the
 * rigidbody's object or else the collider's own, and passes itself as the argument. It also
 * answers whether a point lies far enough below the top of its own collider's bounds to be pushed
 * up or to count as submerged. The push-up line bobs with a sine of time and x.
 */
using System;
using UnityEngine;

namespace Butcher.Game.Objects
{
    /// <summary>
    /// Indication that the player can swim if the collider this is on collides with the collider the player has.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class Buoyancy : MonoBehaviour
    {
        public const float buoyancyForce = 0.1f;
        public const float neutralMargin = 2.0f;
        public const float submergedMargin = 4.0f;

        private Collider ownCollider;
        
        public float GetBuoyancyForce(Vector2 pos)
        {
            const float rockingHeight = 1.5f;
            const float rockingSpeed = 7.0f;

            // The push-up line sits 1.5 to 4.5 units below the top. Reusing 0.1 as a phase factor
            // along x makes the wave travel across the surface.
            float neutralBuoyancyHeight = neutralMargin + rockingHeight * Mathf.Sin(Time.time * rockingSpeed + pos.x * Buoyancy.buoyancyForce) + 1;

            if (this.IsBelowStrip(pos, neutralBuoyancyHeight))
            {
                return Buoyancy.buoyancyForce;
            }

            return 0.0f;
        }

        public Boolean IsSubmerged(Vector2 pos)
        {
            return this.IsBelowStrip(pos, Buoyancy.submergedMargin);
        }

        private void Awake()
        {
            this.ownCollider = GetComponent<Collider>();
        }

        private void OnTriggerEnter(Collider collider)
        {
            this.SendMessageToColliderParent("OnLiquidEnter", collider);
        }

        private void OnTriggerExit(Collider collider)
        {
            this.SendMessageToColliderParent("OnLiquidExit", collider);
        }

        private void SendMessageToColliderParent(String message, Collider collider)
        {
            GameObject target = collider.gameObject;

            if (collider.attachedRigidbody != null)
            {
                target = collider.attachedRigidbody.gameObject;
            }

            // DontRequireReceiver lets objects without a handler ignore the message.
            target.SendMessage(message, this, SendMessageOptions.DontRequireReceiver);
        }

        private Boolean IsBelowStrip(Vector2 pos, float strip)
        {
            // The strip is measured down from the top of the collider's bounds.
            float spot = this.ownCollider.bounds.max.y - strip;
            return pos.y < spot;
        }
    }
}
