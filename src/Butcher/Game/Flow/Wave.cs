/*
 * Runs a named sequence coroutine on a given MonoBehaviour inside an outer coroutine that logs
 * start and finish, and keeps both handles so Stop can end the pair.
 */
using UnityEngine;
using System.Collections;

namespace Butcher.Game.Flow
{
    public sealed class Wave
    {
        Coroutine coroutine;
        Coroutine innerCoroutine;
        MonoBehaviour parent;
        string name;

        Wave()
        {
        }

        public static Wave Run(MonoBehaviour parent, string name, IEnumerator sequenceCoroutine)
        {
            Wave w = new Wave() { name = name, parent = parent };
            // RunningCoroutine runs up to its first yield within this call, so innerCoroutine is
            // already set when Run returns.
            w.coroutine = parent.StartCoroutine(w.RunningCoroutine(parent, name, sequenceCoroutine));
            return w;
        }

        /// <summary>
        /// Stops the wave coroutine without even checking if it's running
        /// </summary>
        public void Stop()
        {
            // Both are stopped because the sequence is its own coroutine on the parent, so
            // stopping only the outer one would leave it running. The fields are nulled, so a
            // repeat call only logs.
            if (coroutine != null)
            {
                parent.StopCoroutine(coroutine);
                coroutine = null;
            }
            if (innerCoroutine != null)
            {
                parent.StopCoroutine(innerCoroutine);
                innerCoroutine = null;
            }
            Debug.Log(name + " terminated.");
        }

        IEnumerator RunningCoroutine(MonoBehaviour parent, string name, IEnumerator sequenceCoroutine)
        {
            Debug.Log(name + " started.");
            innerCoroutine = parent.StartCoroutine(sequenceCoroutine);
            yield return innerCoroutine;
            Debug.Log(name + " finished.");
        }
    }
}
