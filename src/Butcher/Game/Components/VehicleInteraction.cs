/*
 * Lets actors board a vehicle through the interaction system. A trigger sends actors on actorLayer
 * enter and exit messages with this component, and Interact seats the user if the vehicle can take
 * them.
 */
using Butcher.Game.Actors;
using Butcher.Game.Objects;
using UnityEngine;

namespace Butcher.Game.Components
{
    public class VehicleInteraction : Core.PausableMonoBehaviour, IInteractable
    {
        [SerializeField]
        private Vehicle parent;
        [SerializeField]
        private LayerMask actorLayer;

        public bool CanInteract()
        {
            return parent.CanGetIn;
        }

        public void Interact(PlatformerActor user)
        {
            parent.GetIn(user);
            // Clearing interact stops Vehicle.Update from reading the same press as a request to
            // get out.
            user.Feed.interact = false;
        }

        private void OnTriggerEnter(Collider c)
        {
            if (c.attachedRigidbody == null)
            {
                return;
            }
            var layer = c.attachedRigidbody.gameObject.layer;
            // Layer mask test: an actor on layer 8 passes only if bit 256 is set in actorLayer.
            if ((1 << layer & actorLayer) > 0)
            {
                c.attachedRigidbody.SendMessage("EnterInteractiveObject", this);
            }
        }

        private void OnTriggerExit(Collider c)
        {
            if (c.attachedRigidbody == null)
            {
                return;
            }
            var layer = c.attachedRigidbody.gameObject.layer;
            if ((1 << layer & actorLayer) > 0)
            {
                c.attachedRigidbody.SendMessage("ExitInteractiveObject", this);
            }
        }
    }
}
