/*
 * Forwards a step-finished call to the actor's platformer Step method.
 */
using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Components
{
    public class Walker : MonoBehaviour
    {
        [SerializeField]
        private PlatformerActor actor;

        public void OnFinishStep()
        {
            actor.platformer.Step();
        }
    }
}
