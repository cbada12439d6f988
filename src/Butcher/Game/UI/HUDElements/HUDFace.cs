/*
 * Drives an animated portrait whose look depends on a value such as health. Awake sorts the
 * FaceAnim bands by valueLevel. Each SetValue picks the band for the value through
 * Utils.BinarySearchThreshold, with the dead face as fallback. It then plays a short shocked
 * expression if the value dropped, or restarts the idle glancing loop if the band changed. Only
 * one animation coroutine runs at a time, because every switch calls StopAllCoroutines first.
 */
using UnityEngine;
using System.Collections;
using System;

using UnityEngine.UI;
using UnityShared.Common;

using Object = UnityEngine.Object;

namespace Butcher.Game.UI.HUDElements {
    public class HUDFace : HUDValue {
        public enum FaceMode {
            NORMAL, SHOCKED
        }

        [Serializable]
        public class FaceAnim {
            public int valueLevel;
            public Sprite front, left, right, shocked;
        }

        [SerializeField] private FaceAnim[] faces;
        [SerializeField] private FaceAnim dead;
        private FaceAnim currentFace;

        private Image image;

        /// <summary>
        /// -1 before the first value, so a first non-negative value never counts as a drop.
        /// </summary>
        private float oldValue = -1;

        public override void Reset() {
            oldValue = -1;
            LookAround();
        }

        public override void SetValue(int index, float value) {
            var previous = currentFace;

            // dead is the default passed by ref and stays the current face if the search leaves it
            // untouched.
            currentFace = dead;
            Utils.BinarySearchThreshold(faces, value, IsAboveThreshold, ref currentFace);

            // A drop shocks the face even within the same band, while an unchanged or rising value
            // in the same band leaves the running animation alone.
            if(value < oldValue) Shock();
            else if(previous != currentFace) LookAround();

            oldValue = value;
        }

        bool IsAboveThreshold(FaceAnim face, float value) {
            return value >= face.valueLevel;
        }

        void Shock() {
            // The dead face has no separate shocked reaction and goes straight to its own loop.
            if(currentFace == dead) {
                LookAround();
                return;
            }
            StopAllCoroutines();
            StartCoroutine(ShockCoroutine());
        }

        public override void SetValue(int index, string value) {
            int val;
            if(int.TryParse(value, out val)) {
                SetValue(index, val);
            }
        }

        void Awake() {
            image = GetComponent<Image>();
            // Sorts in ascending order of valueLevel, which the binary search in SetValue relies
            // on; faces must not be empty, because the last and highest entry becomes the starting
            // face.
            Array.Sort(faces, FaceComparison);

            currentFace = faces[faces.Length - 1];
            image.sprite = currentFace.front;
        }

        int FaceComparison(FaceAnim a, FaceAnim b) {
            return a.valueLevel - b.valueLevel;
        }

        public void SetMode(FaceMode m) {
            if(m == FaceMode.SHOCKED) Shock();
            else LookAround();
        }

        void LookAround() {
            StopAllCoroutines();
            StartCoroutine(currentFace == dead ? DeadCoroutine() : LookAroundCoroutine());
        }

        /// <summary>
        /// Shows the front sprite for 1 to 5 seconds, then left or right with equal chance for 1 to
        /// 3 seconds, and repeats until stopped.
        /// </summary>
        IEnumerator LookAroundCoroutine() {
            while(true) {
                image.sprite = currentFace.front;
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 5f));
                image.sprite = UnityEngine.Random.value >= 0.5f ? currentFace.left : currentFace.right;
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            }
        }

        IEnumerator ShockCoroutine() {
            image.sprite = currentFace.shocked;
            yield return new WaitForSeconds(1.4f);
            LookAround();
        }

        /// <summary>
        /// Uses the four sprite slots of dead as animation frames and cycles them every 0.1
        /// seconds.
        /// </summary>
        IEnumerator DeadCoroutine() {
            var delay = new WaitForSeconds(0.1f);
            while(true) {
                image.sprite = dead.front;
                yield return delay;
                image.sprite = dead.left;
                yield return delay;
                image.sprite = dead.right;
                yield return delay;
                image.sprite = dead.shocked;
                yield return delay;
            }
        }
    }
}
