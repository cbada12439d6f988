/*
 * Refreshes every skull chain together. maxSkulls is the total shown as the denominator in the
 * skull counters.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.Menu {
    public class SkullTrophies : MonoBehaviour {

        [SerializeField]
        private SkullChain[] chains;

        public const int maxSkulls = 35;

        public void UpdateSkulls() {
            for (int i = 0; i < chains.Length; i++) {
                chains[i].UpdateSkulls();
            }
        }

    }
}
