/*
 * Base respawn effect whose start, progress and finish hooks do nothing until a subclass overrides
 * them.
 */
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.SpawnEffects {
    public class SpawnEffect : MonoBehaviour {
        public virtual void StartRespawn(Vector2 position) { }
        public virtual void FinishRespawn(Vector2 position) { }
        public virtual void ProcessRespawn(Vector2 position, float t) { }
    }
}
