/*
 * Passes a circuit signal through unchanged, or, with RectangleFunction set, gates an ON input
 * into a periodic on/off square wave counted in level frames.
 */
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects
{
    public class SignalModulator : MonoBehaviour
    {
	    [Spawner(false)]
	    public bool RectangleFunction;
	    
	    [Spawner(0.5f)]
	    public float DutyCycle;
	    
	    [Spawner(240)]
	    public int PeriodFrames;
	    
	    [Spawner(0)]
	    public int PeriodOffset;

	    private long resetOffset;

	    public void ResetTimer()
	    {
		    resetOffset = GameManager.LevelFrames;
	    }

	    public double ModulateInput(double input)
	    {
		    if (!RectangleFunction) return input;

		    if (!CircuitSignal.IsON(input))
		    {
			    return CircuitSignal.OFF;
		    }
		    
		    // Phase counts from the last ResetTimer, shifted by PeriodOffset. With 240 frames and
		    // duty 0.5, phases 0 to 119 are ON and 120 to 239 are OFF. PeriodFrames must not be
		    // zero.
		    bool on = (GameManager.LevelFrames - resetOffset + PeriodOffset) % PeriodFrames < (int)(PeriodFrames * DutyCycle);

		    return on ? CircuitSignal.ON : CircuitSignal.OFF;
	    }
    }
}
