/*
 * Shows a blinking low frame rate warning once the frame rate has stayed under 59.9 for five
 * measurement periods in a row. Each period lasts just over 500 ms of Stopwatch time, and the
 * measured rate is the frames counted in it divided by its elapsed time. The active instance is
 * exposed through Instance. Other menu code calls ResetCounter to start a fresh period.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.Menu {
    public class LowFPSWarning : MonoBehaviour {

        static LowFPSWarning instance;
        [SerializeField]
        GameObject messageText;
        [SerializeField]
        Image ownImage;
        public static LowFPSWarning Instance { get { return instance; } }

        const int maxTolerance = 5;
        const int msPerPeriod = 500;
        const double acceptableFPS = 59.9f;
        private Stopwatch stopwatch = new Stopwatch();
        private long oldTicks;
        private long oldMS;
        private int measurements;
        private int badMeasurements;
        private bool underrun;


        private LowFPSWarning() {}

        void Awake() {
            instance = this;
            ownImage = GetComponent<Image>();
            stopwatch.Start();
            oldTicks = stopwatch.ElapsedTicks;
            oldMS = stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// badMeasurements is kept, so a reset restarts only the current period, not the run of bad
        /// periods.
        /// </summary>
        public void ResetCounter() {
            oldTicks = stopwatch.ElapsedTicks;
            oldMS = stopwatch.ElapsedMilliseconds;
            measurements = 0;
        }

        void OnEnable() {
            ResetCounter();
        }

        void Update() {
            measurements++;
            if (stopwatch.ElapsedMilliseconds - oldMS > msPerPeriod) {
                // This syntax is to make it explicitly double division
                double testedFps = (Stopwatch.Frequency * measurements) / (double)(stopwatch.ElapsedTicks - oldTicks);
                oldTicks = stopwatch.ElapsedTicks;
                oldMS = stopwatch.ElapsedMilliseconds;
                measurements = 0;
                if (testedFps < acceptableFPS) {
                    // The count is capped at maxTolerance, and a single good period clears it at
                    // once.
                    if (badMeasurements < maxTolerance) {
                        badMeasurements++;
                    }
                } else {
                    badMeasurements = 0;
                }
            }
            underrun = badMeasurements >= maxTolerance;
            ownImage.enabled = underrun;
            if (underrun) {
                // While the image stays on, the text toggles every 4 frames.
                messageText.gameObject.SetActive(Time.frameCount / 4 % 2 == 0);
            } else {
                messageText.gameObject.SetActive(false);
            }
        }

    }
}
