/*
 * Fills UI Text fields with runtime diagnostics while the component is enabled. OnEnable starts a
 * stopwatch and a quarter-second refresh coroutine and turns CircuitElement.debug on; OnDisable
 * undoes all three. Update counts frames for the frame rate and tracks circuit calls with a held
 * peak. LateUpdate pins the panel to the top-left of the camera view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Diagnostics;
using UnityEngine.Rendering;
using UnityEngine.Profiling;
using Butcher.CameraUtils;
using Butcher.Game.Objects;

namespace Butcher.Game
{
    public class DebugInfo : MonoBehaviour
    {

        [SerializeField]
        private Text fps;

        [SerializeField]
        private Text memAllocated;

        [SerializeField]
        private Text memReserved;

        [SerializeField]
        private Text hardwareCursor;

        [SerializeField]
        private Text canSave;

        [SerializeField]
        private Text levelTime;

        [SerializeField]
        private Text gameTime;

        [SerializeField]
        private Text circuitCalls;
        
        private Stopwatch stopwatch;
        private long oldTicks;
        private int measurements = 0;
        private WaitForSeconds updateInterval = new WaitForSeconds(.25f);

        private int oldCircuitCalls;
        private int maxCircuitCalls;
        private int maxCircuitCallsFrames;

        void OnDisable()
        {
            stopwatch.Stop();
            StopAllCoroutines();

            CircuitElement.debug = false;
        }

        void OnEnable()
        {
            stopwatch = Stopwatch.StartNew();
            oldTicks = stopwatch.ElapsedTicks;
            measurements = 0;
            StartCoroutine(UpdateInfo());

            CircuitElement.debug = true;
            // Seeds both the last and the peak value with the current count, so the first display
            // reads current/current.
            oldCircuitCalls = maxCircuitCalls = CircuitElement.UpdateBroadcastDebugStats();
            FormatCircuitCalls(oldCircuitCalls, maxCircuitCalls);
        }

        IEnumerator UpdateInfo()
        {
            while (true)
            {
                // Divides the frames counted since the last refresh by the seconds elapsed: 15
                // frames over 0.25 s gives 60.00. Zero frames shows N/A instead of dividing.
                fps.text = measurements > 0 ? ((double)(Stopwatch.Frequency * measurements) / (double)(stopwatch.ElapsedTicks - oldTicks)).ToString("0.00") : "N/A";
                measurements = 0;
                oldTicks = stopwatch.ElapsedTicks;
                // Both byte counts are divided by 1048576 (1024 × 1024), so they read in whole
                // mebibytes. The reserved figure adds the unused part of the reservation.
                memAllocated.text = (Profiler.GetTotalAllocatedMemory() / 1048576).ToString();
                memReserved.text = ((Profiler.GetTotalReservedMemory() + Profiler.GetTotalUnusedReservedMemory()) / 1048576).ToString();
                hardwareCursor.text = UnityShared.Input.GameInput.IsHardwareCursor.ToString();
                canSave.text = SaveGame.GetContextMode().ToString();

                if (Level.ScriptEnvironment.CurrentLevel != null)
                    levelTime.text = UnityShared.Common.Utils.FormatTime(Level.ScriptEnvironment.CurrentLevel.GetLevelTime());
                else
                    levelTime.text = "-";
                // Game time is divided by 1000 before FormatTime, while level time is passed
                // unchanged.
                gameTime.text = UnityShared.Common.Utils.FormatTime(GameManager.Instance.ElapsedGameTime() / 1000f);

                yield return updateInterval;
            }
        }

        private void Update()
        {
            measurements++;
            int pulses = CircuitElement.UpdateBroadcastDebugStats();
            if (oldCircuitCalls != pulses)
            {
                oldCircuitCalls = pulses;
                // A count equal to or above the peak becomes the new peak and restarts a 60-frame
                // hold.
                if (pulses >= maxCircuitCalls)
                {
                    maxCircuitCallsFrames = 60;
                    maxCircuitCalls = pulses;
                }
                FormatCircuitCalls(oldCircuitCalls, maxCircuitCalls);
            }

            if (maxCircuitCallsFrames > 0)
            {
                // When the hold runs out, the peak drops to the latest count and a new 60-frame
                // hold begins. A peak therefore stays on screen for 60 frames unless an equal or
                // higher count renews it.
                if (--maxCircuitCallsFrames == 0)
                {
                    maxCircuitCallsFrames = 60;
                    maxCircuitCalls = oldCircuitCalls;
                    FormatCircuitCalls(oldCircuitCalls, maxCircuitCalls);
                }
            }
        }

        private void FormatCircuitCalls(int current, int max)
        {
            circuitCalls.text = current + "/" + max;
        }

        private void LateUpdate()
        {
            Vector3 pos = transform.position;
            Vector3 cameraPos = SideScroller.Instance.transform.position;
            int halfWidth = Pixelation.Instance.pixelWidth;
            int halfHeight = Pixelation.Instance.pixelHeight;
            // Integer division halves the pixel sizes, putting the object at the left and top
            // edges of a view centred on the camera. With 320 by 180, it sits 160 left and 90 up.
            pos.x = cameraPos.x - halfWidth/2;
            pos.y = cameraPos.y + halfHeight/2;
            transform.position = pos;
        }
    }
}
