/*
 * Two numeric helpers. NoRepeatingRandom shuffles a range once and hands out its values in a
 * repeating cycle. LazyFloat moves a value toward a target, either by a spring-like
 * accelerate-and-damp step or by a fixed rate per second, and each Process method picks the time
 * step and mode.
 */
using UnityEngine;

namespace Butcher.Core.GameMath
{
    public class NoRepeatingRandom
    {
        int[] results;
        int counter;

        public NoRepeatingRandom(int from, int toExclusive)
        {
            // Draws from the remaining values without replacement, so each value appears exactly
            // once per cycle.
            int range = toExclusive - from;
            results = new int[range];

            var allRes = new System.Collections.Generic.List<int>();
            for (int i = 0; i < range; i++)
                allRes.Add(from + i);

            for (int i = 0; i < range; i++)
            {
                int rnd = UnityEngine.Random.Range(0, allRes.Count);
                results[i] = allRes[rnd];
                allRes.RemoveAt(rnd);
            }
        }

        public int Next()
        {
            int result = results[counter];
            // Wraps to the start, so the same order repeats with no reshuffle.
            counter = (counter + 1) % results.Length;
            return result;
        }
    }

    public struct LazyFloat
    {
        public float target;
        private float currentValue;
        public float laziness;
        public float speed;

        public LazyFloat(float val, float laziness)
        {
            this.laziness = laziness;
            target = val;
            currentValue = val;
            speed = 0;
        }

        static float compatibilityFactor = 10, amountToSpeedFadeFactor = 1f / 900, perfectDeltaTime = 1f / 60;
        static float toleranceDelta = 1f;

        public float Value
        {
            get { return currentValue; }
            // Setting Value also sets target, so the value jumps and stays; callers set target
            // afterwards to start easing.
            set { target = currentValue = value; }
        }

        public void Process()
        {
            Compute(Time.deltaTime, target, laziness, ref currentValue, ref speed);
        }

        public void ProcessFixed()
        {
            Compute(Time.fixedDeltaTime, target, laziness, ref currentValue, ref speed);
        }

        public void ProcessLinear()
        {
            ComputeLinear(Time.deltaTime, target, laziness, ref currentValue);
        }

        public void ProcessLinearFixed()
        {
            ComputeLinear(Time.fixedDeltaTime, target, laziness, ref currentValue);
        }

        public static void Compute(float deltaTime, float target, float laziness, ref float currentValue, ref float speed)
        {
            // Compute deadzone
            float deltaValue = target - currentValue;
            // Within one unit the value snaps to the target.
            if (Mathf.Abs(deltaValue) < toleranceDelta)
            {
                currentValue = target;
                return;
            }

            // Compute first acceleration at 0 speed
            float a = laziness * compatibilityFactor;

            // Compute final acceleration based on current speed
            float r = 1 - 1f / ((a * amountToSpeedFadeFactor * Mathf.Abs(deltaValue)) + 1);

            speed += Mathf.Sign(deltaValue) * a * deltaTime;
            // Raising r to deltaTime over 1/60 makes the damping per second the same at any frame
            // rate.
            speed *= Mathf.Pow(r, deltaTime / perfectDeltaTime);
            currentValue += speed * deltaTime;
        }

        public static void ComputeLinear(float deltaTime, float target, float laziness, ref float currentValue)
        {
            // Here laziness is a rate in units per second, e.g. 35 at a 0.02 step moves 0.7; Min
            // and Max stop the value at the target without overshoot.
            float iMove = laziness * deltaTime;
            if (currentValue < target)
            {
                currentValue = Mathf.Min(currentValue + iMove, target);
            }
            else
            {
                currentValue = Mathf.Max(currentValue - iMove, target);
            }
        }
    }
}
