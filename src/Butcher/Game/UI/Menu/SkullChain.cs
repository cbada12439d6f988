/*
 * Draws a chain of skull images for the part of the player's skull count that falls between from
 * (inclusive) and to (exclusive). UpdateSkulls clears the container and places the skulls 16 units
 * apart along y. They alternate 8 units left and right, with a small fixed jitter, and the chain
 * is stretched to match.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.Menu {
    public class SkullChain : MonoBehaviour {

        [SerializeField]
        private int from;

        [SerializeField]
        private int to = 40;

        [SerializeField]
        private int initialHeight;

        [SerializeField]
        private RectTransform chain;

        [SerializeField]
        private Image skullPrefab;

        [SerializeField]
        private Transform skullContainer;

        [SerializeField]
        private Sprite[] skullVariants;

        const int verticalSeparation = 16;
        const int horizontalSeparation = 8;
        const int maxRandom = 2;

        public void UpdateSkulls() {
            for (int c = skullContainer.childCount, i = 0; i < c; i++) {
                // DestroyImmediate lowers childCount at once, so child 0 is always the next one
                // left. The count c is read before the loop starts.
                DestroyImmediate(skullContainer.GetChild(0).gameObject);
            }

            int skulls = SaveGame.saveData.GetSkullsAmount();

            if (skulls > from) {
                int avFrom = from;
                // For example, with from 10, to 20 and 14 skulls, indices 10 to 13 are drawn.
                int avTo = Mathf.Min(to, skulls); // excluding;
                for (int i = avFrom; i < avTo; i++) {

                    Image im = Instantiate(skullPrefab);

                    int skullIndex = i - avFrom;
                    if (skullVariants.Length > 0) {
                        im.sprite = skullVariants[i % skullVariants.Length];
                    }
                    // Even i gives -1 (left) and odd i gives +1 (right).
                    int sign = 2 * (i % 2) - 1;
                    // Cos and Sin of a large multiple of i give a jitter within ±2 units that is
                    // the same for a given i on every call.
                    Vector2 random = new Vector2(Mathf.Cos(i * 6301) * maxRandom, Mathf.Sin(i * 7901) * maxRandom);
                    im.transform.SetParent(skullContainer, false);
                    im.transform.localPosition = new Vector3(horizontalSeparation * sign + random.x, verticalSeparation * skullIndex + random.y);

                }

                // Height grows by the gaps between drawn skulls: 4 skulls add 3 × 16 = 48 to
                // initialHeight.
                chain.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialHeight + (avTo - avFrom - 1) * verticalSeparation);
            } else {
                chain.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialHeight);
            }

        }

    }
}
