/*
 * Damages actors that a moving vehicle runs into. It finds its Vehicle and Rigidbody in parents
 * and reacts to trigger entries, which Vehicle allows only while the crush collider is active.
 * Passengers are never hurt.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Components
{
    public class VehicleCrusher : PausableMonoBehaviour
    {
        private Vehicle vehicle;
        private Rigidbody ownRigidbody;

        private void Awake()
        {
            vehicle = GetComponentInParent<Vehicle>();
            ownRigidbody = GetComponentInParent<Rigidbody>();
        }

        public void RoadKill(GameObject obj)
        {
            var actor = obj.GetComponent<PlatformerActor>();

            if (vehicle.IsPassenger(actor))
            {
                return;
            }

            if (actor != null)
            {
                // Relative motion per physics step: the vehicle's step displacement minus the
                // actor's platformer velocity.
                var v = (Vector2)ownRigidbody.velocity * Time.fixedDeltaTime - actor.platformer.velocity;
                var dir = (actor.CenterPosition - transform.position).normalized;
                var dot = Vector2.Dot(dir, v.normalized);
                // dot > 0 means the vehicle is closing on the actor. A relative step of 0.5 deals
                // 40 damage and kicks along dir × dot.
                if (dot > 0 && v.magnitude > 0.3f)
                {
                    actor.HurtMessage(v.magnitude * 80, actor.CenterPosition, dir * dot);
                    actor.KickMessage(dir * dot);
                }
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            if (c.attachedRigidbody != null)
            {
                RoadKill(c.attachedRigidbody.gameObject);
            }
        }
    }
}
