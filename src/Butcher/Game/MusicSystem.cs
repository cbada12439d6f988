/*
 * Plays one music event at a time through FMOD Studio and tracks its current beat, bar and last
 * timeline marker. An FMOD callback writes those values into static fields. Play swaps events: it
 * detaches the callback from the old event and fades it out. It then starts the new event from
 * timeline position 0 and zeroes its parameters. Coroutines poll lastMarker once per frame so
 * callers can wait for a named marker, optionally with a timeout. Instance points to the most
 * recent MusicSystem to run Awake. Jingles are separate instances that are not tracked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using FMOD.Studio;
using FMODUnity;
using STOP_MODE = FMOD.Studio.STOP_MODE;
using RESULT = FMOD.RESULT;

namespace Butcher.Game
{
	public class MusicSystem : MonoBehaviour
	{
		/// <summary>
		/// A fixed pose at the origin, facing +z with +y up, applied to every event this class
		/// plays.
		/// </summary>
		FMOD.ATTRIBUTES_3D attributes;
		EventInstance eventInstance;
		/// <summary>
		/// Held in a field so the delegate stays alive while FMOD holds the native callback.
		/// </summary>
		EVENT_CALLBACK beatEventCallback;
		/// <summary>
		/// Static state is written by BeatEventCallback and read through Bar, Beat and the marker
		/// waits.
		/// </summary>
		static string lastMarker = String.Empty;
		static string currentMusic = String.Empty;
		static int currentBeat;
		static int currentBar;

		private static MusicSystem instance;

		private MusicSystem()
		{}

		public static MusicSystem Instance
		{
			get { return instance; }
		}

		void Awake()
		{
			instance = this;
			this.transform.position = new Vector3(0, 0, 0);
			this.transform.position = new Vector3(0, 0, 0);
			this.attributes = new FMOD.ATTRIBUTES_3D
			{
				forward = new FMOD.VECTOR() { x = 0.0f, y = 0.0f, z = 1.0f },
				position = new FMOD.VECTOR() { x = 0.0f, y = 0.0f, z = 0.0f },
				up = new FMOD.VECTOR() { x = 0.0f, y = 1.0f, z = 0.0f },
				velocity = new FMOD.VECTOR() { x = 0.0f, y = 0.0f, z = 0.0f }
			};
		}

		public static int Bar
		{
			get { return currentBar; }
		}

		public static int Beat
		{
			get { return currentBeat; }
		}

		public void Play(String name)
		{
			// Requesting the current track does nothing. Stop and StopNow clear currentMusic so
			// the same name can be played again.
			if (name == currentMusic) return;
            
			currentMusic = name;
            
			if (this.eventInstance != null)
			{
				// Detaching the callback first keeps the fading old event from overwriting beat
				// and marker state. It also cancels pending marker waits.
				this.StopEvents();
				this.eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
				this.eventInstance.release();
			}
            
			this.eventInstance = RuntimeManager.CreateInstance("event:/" + name);
			if (this.eventInstance != null)
			{
				this.beatEventCallback = this.BeatEventCallback;
				// The callback is registered for every callback type, but only beat and marker
				// events are handled.
				this.eventInstance.setCallback(this.beatEventCallback, EVENT_CALLBACK_TYPE.ALL);

				EventDescription eventDescription;
				this.eventInstance.getDescription(out eventDescription);
				bool isStream;
				eventDescription.isStream(out isStream);

				if (isStream == false)
				{
					// A non-streamed event only logs an error and still plays.
					UnityEngine.Debug.LogError("Warning: " + name + " is not streamed!");
				}
				this.eventInstance.set3DAttributes(this.attributes);
				this.eventInstance.start();
				this.eventInstance.setTimelinePosition(0);

				// Every parameter of the new event is set to 0 by index.
				this.ResetParameters();
			}
		}
        
		public void PlayJingle(String name)
		{
			EventInstance jingleEvent = RuntimeManager.CreateInstance("event:/" + name);
			jingleEvent.set3DAttributes(this.attributes);
			jingleEvent.start();
			jingleEvent.setTimelinePosition(0);
			// Released right after starting; FMOD frees the instance once it stops, and Stop and
			// Pause never reach it.
			jingleEvent.release();
		}
        
		public void ResetParameters()
		{
			if (this.eventInstance != null)
			{
				int count;
				this.eventInstance.getParameterCount(out count);
				for (int i = 0; i < count; ++i)
				{
					this.eventInstance.setParameterValueByIndex(i, 0);
				}
			}
		}

		public void SetParam(String param, float value)
		{
			if (this.eventInstance != null)
			{
				this.eventInstance.setParameterValue(param, value);
			}
		}

		public void Pause()
		{
			if (this.eventInstance != null)
			{
				this.eventInstance.setPaused(true);
			}
		}

		public void Unpause()
		{
			if (this.eventInstance != null)
			{
				this.eventInstance.setPaused(false);
			}
		}

		public void Stop()
		{
			if (this.eventInstance != null)
			{
				this.eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
				MusicSystem.currentMusic = String.Empty;
			}
		}

		public void StopNow()
		{
			if (this.eventInstance != null)
			{
				this.eventInstance.stop(STOP_MODE.IMMEDIATE);
				MusicSystem.currentMusic = String.Empty;
			}
		}

		public void StopEvents()
		{
			if (this.eventInstance != null)
			{
				this.eventInstance.setCallback(null, EVENT_CALLBACK_TYPE.ALL);
			}
			MusicSystem.currentBeat = 0;
			MusicSystem.currentBar = 0;
			MusicSystem.lastMarker = String.Empty;
			// Ends every coroutine on this behaviour, so a WaitForMarker callback that is still
			// waiting never runs.
			this.StopAllCoroutines();
		}

		void OnDestroy()
		{
			this.StopNow();
			if (this.eventInstance != null)
			{
				this.eventInstance.release();
			}
		}

		public void WaitForMarker(String name, Action callback)
		{
			this.StartCoroutine(this.WaitForMarkerCallback(name, callback));
		}

		public Coroutine WaitForMarker(String name)
		{
			// With infinite seconds the wait ends only when the marker is seen.
			return this.WaitForMarkerOrSeconds(name, float.PositiveInfinity);
		}

		public Coroutine WaitForMarkerOrSeconds(String name, float seconds)
		{
			return this.StartCoroutine(this.WaitForMarkerCoroutine(name, seconds));
		}

		IEnumerator WaitForMarkerCallback(String name, Action callback)
		{
			yield return this.WaitForMarker(name);
			callback();
		}

		IEnumerator WaitForMarkerCoroutine(String name, float seconds)
		{
			float oldTime = Time.time;

			// For example, seconds 2 started at time 10 ends at the marker or at time 12.
			// lastMarker persists until StopEvents, so waiting for the marker just passed finishes
			// at once.
			while (name != lastMarker && Time.time < oldTime + seconds)
			{
				yield return null;
			}
		}

		RESULT BeatEventCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
		{
			switch (type)
			{
				case EVENT_CALLBACK_TYPE.TIMELINE_BEAT:
					// Beat callbacks pass a TIMELINE_BEAT_PROPERTIES pointer, copied here into a
					// managed struct.
					var parameter = (TIMELINE_BEAT_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_BEAT_PROPERTIES));
					MusicSystem.currentBeat = parameter.beat;
					MusicSystem.currentBar = parameter.bar;
					break;
				case EVENT_CALLBACK_TYPE.TIMELINE_MARKER:
					TIMELINE_MARKER_PROPERTIES properties = (TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_MARKER_PROPERTIES));
					MusicSystem.lastMarker = (string)properties.name;
					break;
			}
			// Returns OK for every type, including the ignored ones.
			return RESULT.OK;
		}
	}
}
