/*
 * Two float helpers: a wrap into [0, length) and an eased interpolation.
 */
using UnityEngine;

namespace Butcher.Core.GameMath
{
	public class Math
	{
		public static float RepeatNeg(float value, float length)
		{
			// Negative values are shifted up by one length before wrapping. For example,
			// RepeatNeg(-1, 4) wraps 3 and returns 3.
			if (value < 0)
				return Mathf.Repeat(length + value, length); 
			return Mathf.Repeat(value, length);
		}

        public static float SmoothLerp( float start, float end, float t )
        {
            // Applying SmoothStep twice flattens the curve near t = 0 and t = 1 more than a single
            // pass would.
            return Mathf.Lerp( start, end, Mathf.SmoothStep(0,1,Mathf.SmoothStep(0, 1, t) ));
        }
	}
}
