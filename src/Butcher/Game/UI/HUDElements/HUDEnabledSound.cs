/*
 * Plays its FMOD audio source each time the object becomes active, so toggling the object replays
 * the sound.
 */
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.UI.HUDElements {
    public class HUDEnabledSound : MonoBehaviour {
        private FMODAudioSource source;

        void Awake() {
            source = GetComponent<FMODAudioSource>();
        }

        private void OnEnable() {
            source.Play();
        }
    }
}
