/*
 * Wraps one FMOD Studio event for a GameObject and can also fire throttled one-shots from the same
 * event path. Play builds a new instance with the current position and volume, starts it and
 * registers the source with FMOD3DUpdater. The updater then pushes position and velocity every
 * frame until the event stops. OnDisable records whether the event was still playing and stops it
 * at once. OnEnable starts it again if it was playing or if playOnAwake is set. When there is no
 * instance, the property and parameter setters do nothing.
 */
using UnityEngine;
using FMOD.Studio;

namespace UnityShared.Sound
{
    public class FMODAudioSource : MonoBehaviour
    {
        /// <summary>
        /// When an asset is set, its path replaces the serialized path in Awake.
        /// </summary>
        [SerializeField]
        FMODAsset asset;
        [SerializeField]
        string path;
        [SerializeField]
        bool playOnAwake;
        [SerializeField]
        float volume = 1.0f;
        /// <summary>
        /// The shortest gap, in scaled game seconds, between two one-shots from this source.
        /// </summary>
        [SerializeField]
        float oneShotMinInterval;

        float nextOneShotTime = 0;

        FMOD.ATTRIBUTES_3D attributes;
        FMOD.Studio.EventInstance eventInstance;

        /// <summary>
        /// The state saved when the source was last disabled. OnEnable reads it to decide whether
        /// to restart the event.
        /// </summary>
        FMOD.Studio.PLAYBACK_STATE lastPlaybackState;
        Vector2 oldPosition;
        /// <summary>
        /// The source's slot in FMOD3DUpdater's list, or -1 when it is not registered; only the
        /// updater changes it.
        /// </summary>
        [HideInInspector]
        public int updaterIndex = -1;

        public string AssetPath
        {
            get
            {
                return this.path;
            }
            // Changing the path stops any current instance at once and drops it, so the next Play
            // uses the new event.
            set
            {
                this.path = value;
                if (eventInstance != null)
                {
                    eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    eventInstance.release();
                    eventInstance = null;
                }
            }
        }

        /// <summary>
        /// Timeline position in seconds, converted from FMOD's milliseconds: for example, 1500 ms
        /// reads as 1.5. Without an instance it reads 0.
        /// </summary>
        public float Time
        {
            get
            {
                int time = 0;
                if (eventInstance != null)
                {
                    eventInstance.getTimelinePosition(out time);
                }
                return time / 1000.0f;
            }
            set
            {
                if (eventInstance != null)
                {
                    eventInstance.setTimelinePosition((int)(value * 1000));
                }
            }
        }

        public int TimeMS
        {
            get
            {
                int time = 0;
                if (eventInstance != null)
                {
                    eventInstance.getTimelinePosition(out time);
                }
                return time;
            }
            set
            {
                if (eventInstance != null)
                {
                    eventInstance.setTimelinePosition(value);
                }
            }
        }

        public float Volume
        {
            get
            {
                return this.volume;
            }
            set
            {
                this.volume = value;
                if (eventInstance != null)
                {
                    eventInstance.setVolume(volume);
                }
            }
        }

        /// <summary>
        /// Each call replaces the previous instance with a new one. When the path is empty or
        /// creating the event fails, nothing plays and the source is not registered.
        /// </summary>
        public void Play()
        {
            CreateEvent();

            if (eventInstance != null)
            {
                var pos = transform.position;
                attributes.position.x = pos.x;
                attributes.position.y = pos.y;
                attributes.position.z = pos.z;
                eventInstance.set3DAttributes(attributes);
                eventInstance.setVolume(volume);
                // A disabled component starts its event paused.
                eventInstance.setPaused(!isActiveAndEnabled);
                eventInstance.start();
                // Release runs right after start, so FMOD can free the instance once it stops; the
                // reference is still used until then.
                eventInstance.release();

                FMOD3DUpdater.Instance.AddSource(this);
            }
        }

        public void Stop()
        {
            if (eventInstance != null)
            {
                eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                eventInstance.release();
                eventInstance = null;
            }
        }

        public bool IsPlaying
        {
            get
            {
                FMOD.Studio.PLAYBACK_STATE state;
                if (eventInstance != null)
                {
                    eventInstance.getPlaybackState(out state);
                    return (state == FMOD.Studio.PLAYBACK_STATE.PLAYING);
                }
                return false;
            }
        }

        public FMOD.Studio.PLAYBACK_STATE PlaybackState
        {
            get
            {
                FMOD.Studio.PLAYBACK_STATE state;
                if (eventInstance != null)
                {
                    eventInstance.getPlaybackState(out state);
                    return state;
                }
                // Returns -1 when there is no instance, a value that is not one of the enum's
                // named states.
                return (FMOD.Studio.PLAYBACK_STATE)(-1);
            }
        }

        void OnEnable()
        {
            // Resets the 3D attributes to the current position with a forward z axis, an up y axis
            // and zero velocity.
            attributes =
                    new FMOD.ATTRIBUTES_3D
                        {
                            forward = new FMOD.VECTOR { x = 0f, y = 0f, z = 1f },
                            position = new FMOD.VECTOR { x = transform.position.x, y = transform.position.y, z = transform.position.z },
                            up = new FMOD.VECTOR { x = 0f, y = 1f, z = 0f },
                            velocity = new FMOD.VECTOR { x = 0f, y = 0f, z = 0f },
                        };

            // Starting velocity tracking from here stops the first Update3D frame from measuring a
            // jump.
            oldPosition = transform.position;

            // A source that was playing when it was disabled restarts from the beginning, because
            // Play creates a new instance.
            if (lastPlaybackState != PLAYBACK_STATE.STOPPED || playOnAwake)
            {
                Play();
            }
            else
            {
                FMOD3DUpdater.Instance.RemoveSource(this);
            }
        }

        void OnDisable()
        {
            if (eventInstance != null)
            {
                // The state is read before the instance is stopped, so OnEnable sees whether it
                // was still playing.
                eventInstance.getPlaybackState(out lastPlaybackState);
                eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                eventInstance.release();
                eventInstance = null;
            }
            else
            {
                lastPlaybackState = PLAYBACK_STATE.STOPPED;
            }
            // Checked so that disabling during teardown does not create a new updater.
            if (!FMOD3DUpdater.IsDestroyed)
            {
                FMOD3DUpdater.Instance.RemoveSource(this);
            }
        }

        public void SetParameter(string param, float value)
        {
            if (eventInstance != null)
            {
                eventInstance.setParameterValue(param, value);
            }
        }
        
        public void SetParameter(int index, float value)
        {
            if (eventInstance != null)
            {
                eventInstance.setParameterValueByIndex(index, value);
            }
        }

        /// <summary>
        /// Returns a new, unstarted instance at the given position; the caller must start and
        /// release it.
        /// </summary>
        public FMOD.Studio.EventInstance CreateOneShot(Vector3 position)
        {
            var one = FMODUnity.RuntimeManager.CreateInstance(path);
            one.set3DAttributes(
                new FMOD.ATTRIBUTES_3D
                {
                    forward = new FMOD.VECTOR { x = 0f, y = 0f, z = 1f },
                    position = new FMOD.VECTOR { x = position.x, y = position.y, z = position.z },
                    up = new FMOD.VECTOR { x = 0f, y = 1f, z = 0f },
                    velocity = new FMOD.VECTOR { x = 0f, y = 0f, z = 0f },
                });

            return one;
        }

        /// <summary>
        /// Plays the path at this object's position through the runtime manager. It does nothing
        /// when the path is empty or less than oneShotMinInterval has passed since the last
        /// one-shot. For example, with an interval of 0.2, a one-shot at 10.0 s blocks the next
        /// until 10.2 s.
        /// </summary>
        public void PlayOneShot()
        {
            if(path.Length > 0 && UnityEngine.Time.time >= nextOneShotTime)
            {
                FMODUnity.RuntimeManager.PlayOneShot(path, transform.position);
                nextOneShotTime = UnityEngine.Time.time + oneShotMinInterval;
            }
        }

		public void PlayOneShot(Vector3 position)
		{
			if (path.Length > 0 && UnityEngine.Time.time >= nextOneShotTime)
			{
				FMODUnity.RuntimeManager.PlayOneShot(path, position);
				nextOneShotTime = UnityEngine.Time.time + oneShotMinInterval;
			}
		}

		public void PlayOneShot(float volume)
        {
            PlayOneShot(transform.position, volume);
        }

		/// <summary>
		/// Uses its own instance so the volume can be set before starting; it is released at once
		/// and freed by FMOD when it finishes.
		/// </summary>
		public void PlayOneShot(Vector3 position, float volume)
		{
			if (path.Length > 0 && UnityEngine.Time.time >= nextOneShotTime)
			{
				var one = CreateOneShot(position);
				one.setVolume(volume);
				one.start();
				one.release();
				nextOneShotTime = UnityEngine.Time.time + oneShotMinInterval;
			}
		}

		void Awake()
        {
            if (asset != null)
            {
                path = asset.path;
            }
            // Starts as stopped so the first OnEnable plays only when playOnAwake is set.
            lastPlaybackState = PLAYBACK_STATE.STOPPED;
            Volume = volume;
        }

        void SetupEvent()
        {
            eventInstance.set3DAttributes(attributes);
            eventInstance.setVolume(volume);
        }

        /// <summary>
        /// Called by FMOD3DUpdater each frame. It deregisters the source once the event is neither
        /// playing nor starting, or when it no longer has an instance.
        /// </summary>
        public void Update3D()
        {
            FMOD.Studio.PLAYBACK_STATE state;
            if (eventInstance != null)
            {
                var pos = transform.position;
                // Velocity is per second, from the frame's movement; only x and y are updated, and
                // z keeps its earlier value. A paused frame (no time passed) keeps the old velocity.
                if (UnityEngine.Time.deltaTime > 0f)
                {
                    attributes.velocity.x = (pos.x - oldPosition.x) / UnityEngine.Time.deltaTime;
                    attributes.velocity.y = (pos.y - oldPosition.y) / UnityEngine.Time.deltaTime;
                }
                oldPosition = pos;
                attributes.position.x = pos.x;
                attributes.position.y = pos.y;
                attributes.position.z = pos.z;
                eventInstance.set3DAttributes(attributes);
                eventInstance.getPlaybackState(out state);
                if (state != PLAYBACK_STATE.PLAYING && state != PLAYBACK_STATE.STARTING)
                {
                    FMOD3DUpdater.Instance.RemoveSource(this);
                }
            }
            else
            {
                FMOD3DUpdater.Instance.RemoveSource(this);
            }
        }
        
        /// <summary>
        /// Stops and releases any previous instance first. If creating the new one throws, the
        /// source is left with no instance instead of passing the exception to Play.
        /// </summary>
        void CreateEvent()
        {
            if (eventInstance != null)
            {
                eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                eventInstance.release();
            }
            if (path.Length > 0)
            {
                try
                {
                    eventInstance = FMODUnity.RuntimeManager.CreateInstance(path);
                    SetupEvent();
                }
                catch (System.Exception)
                {
                    eventInstance = null;
                }
            }
            else
            {
                eventInstance = null;
            }
        }
    }
}
