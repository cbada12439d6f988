/*
 * Fades an FMOD ambient event in and out as the side-scroller moves toward or away from a box
 * around this object, with its settings exposed through spawner attributes. An obsolete enum
 * setting is converted into an event name. FMODEventEditor lists loaded FMOD events for the
 * SoundFileName drop-down. Assigning SoundFileName restarts the event silently. LateUpdate then
 * sets the volume each frame from the distance outside the box, scaled by fade.
 */
using System;
using UnityEngine;
using UnityShared.Sound;
using UnityShared.Common;
using Butcher.Game.Level;
using Butcher.CameraUtils;

#pragma warning disable 414

namespace Butcher.Game.Objects
{
    /// <summary>
    /// name labels the drop-down, prefixes filter event paths, and removedPrefix's length is cut
    /// from the front of each listed path.
    /// </summary>
    internal class FMODEventEditorConfigAttribute : Attribute
    {
        public string name;
        public string removedPrefix;
        public string[] prefixes;

        public FMODEventEditorConfigAttribute(string name, string removedPrefix, params string[] prefixes)
        {
            this.name = name;
            this.removedPrefix = removedPrefix;
            this.prefixes = prefixes;
        }
    }

    #pragma warning disable 169

    internal class FMODEventEditor : SpawnerCustomEditor
    {
		/// <summary>
		/// One drop-down id is shared by every FMODEventEditor.
		/// </summary>
		private static int dropDownID = InGameEditor.CommonGUI.GetNextContentID();
		private string selected;
        private string name;
        private System.Collections.Generic.List<String> events = new System.Collections.Generic.List<String>();

        public override void DrawEditor(ref Boolean changed)
        {
            UnityEngine.GUILayout.Space(15f);
            
            UnityEngine.GUILayout.BeginHorizontal();
            UnityEngine.GUILayout.Label("Select " + this.name + " event:");
            String selectedSource = InGameEditor.CommonGUI.DropDown<String>(FMODEventEditor.dropDownID, this.events, this.selected);
            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.Space(15f);
            
            // changed is only set to true here; otherwise it keeps the value the caller passed in.
            if (selectedSource != this.selected)
            {
                this.selected = selectedSource;
                changed = true;
            }
        }

        public override void DrawGizmos()
        {

        }

        public override object GetData()
        {
            return this.selected;
        }

        public override void SetData(object data)
        {
            // data must be a string or null. The event list is rebuilt on every call, and
            // DrawEditor has nothing to list until this has run.
            this.selected = (string)data;
            this.UpdateEvents();
        }

        private void UpdateEvents()
        {
            var configAttrib = this.property.GetAttribute<FMODEventEditorConfigAttribute>();
            string removal;
            string[] prefixes;

            if (configAttrib != null)
            {
                this.name = configAttrib.name;
                prefixes = configAttrib.prefixes;
                removal = configAttrib.removedPrefix;
            }
            else
            {
                this.name = "Unknown";
                prefixes = new string[0];
                // With no config there are no prefixes, so the list stays empty.
                removal = "event:/";
            }

            this.events.Clear();

            FMOD.Studio.Bank[] banks;

            // Only banks that are currently loaded contribute events.
            FMODUnity.RuntimeManager.StudioSystem.getBankList(out banks);

            FMOD.RESULT result;
            FMOD.Studio.EventDescription[] eventdescs;
            string path;

            for (Int32 b = 0; b < banks.Length; ++b)
            {
                FMOD.Studio.Bank bank = banks[b];

                result = bank.getEventList(out eventdescs);

                if (result != FMOD.RESULT.OK)
                {
                    continue;
                }

                for (Int32 i = 0; i < eventdescs.Length; ++i)
                {
                    FMOD.Studio.EventDescription desc = eventdescs[i];

                    result = desc.getPath(out path);

                    if (result != FMOD.RESULT.OK)
                    {
                        continue;
                    }

                    for (int j = 0; j < prefixes.Length; ++j)
                    {
                        string prefix = prefixes[j];

                        // A path matching several prefixes is added once per match. For example,
                        // "event:/sounds/ambient/rain" with the 22-character removal becomes
                        // "rain".
                        if (path.StartsWith(prefix))
                        {
                            this.events.Add(path.Substring(removal.Length));
                        }
                    }
                }
            }
        }
    }

    #pragma warning restore 169

    public class AmbientSound : MonoBehaviour
    {
        public enum AmbientSoundType
        {
            /// <summary>
            /// UNUSED is -1, so NONE is 0 and the named sounds run from 1 to 6.
            /// </summary>
            UNUSED = -1,
            NONE,
            LOW_FREQUENCY_HUMMING,
            RADIO_SIGNAL,
            METAL_BENDING,
			JUNGLE,
			RAIN,
			WIND,
        }

		[Spawner(32), SpawnerOldName("Fade")]
        public float fade;

		[Spawner(128), SpawnerOldName("Radius"), SpawnerOldName("radius")]
        public float width;
        
		/// <summary>
		/// The default of -1 makes Start copy width into height, giving a square box.
		/// </summary>
		[Spawner(-1)]
        public float height;

        /// <summary>
        /// Multiplies the distance-based volume in LateUpdate.
        /// </summary>
        [Spawner(1)]
        private float volume = 1f;

        private String fileName = String.Empty;

        private FMODAudioSource source;
        
        private const String soundDir = "Sounds/Ambient";
        
		public void DrawGizmo()
		{
			float scale = Pixelation.Instance.Scale;
			
			// The cull box covers the full fade area: (width + fade) × 2 by (height + fade) × 2.
			if (Pixelation.Instance.IsBoxCulled(this.transform.position, new Vector2((this.width + this.fade) * 2f, (this.height + this.fade) * 2f)))
			{
				return;
			}
			
			Vector2 position = Pixelation.Instance.GameWorldToScreen(this.transform.position);
			
			Color oldColor = GUI.color;
			GUI.color = new Color(1.0f, 0.0f, 0.0f, 0.2f);
			
			// The inner box marks full volume and the outer box marks where the sound reaches
			// silence. With width 128, fade 32 and scale 2 they are 512 and 640 pixels wide.
			this.DrawBox(scale, position, this.width, this.height);
			
			GUI.color = new Color(1.0f, 0.0f, 0.0f, 0.2f);
			
			this.DrawBox(scale, position, this.width + this.fade, this.height + this.fade);
			
			GUI.color = oldColor;
		}
		
		private void DrawBox(float scale, Vector2 pos, float w, float h)
		{
			// The rect is centred on pos, extending w × scale to each side.
			GUI.Box(new Rect(-w * scale + pos.x, -h * scale + pos.y, w * scale * 2.0f, h * scale * 2.0f), String.Empty);
		}
	
		#region Obsolete
		
        /// <summary>
        /// Reads always return UNUSED and writes are ignored. Saved "type" values reach this
        /// property and are converted by TypeToSoundFileName into SoundFileName.
        /// </summary>
        [Obsolete("Use SoundFileName instead.")]
        [Spawner(AmbientSoundType.UNUSED)]
        [SpawnerOldName("type")]
        [SpawnerConverter("TypeToSoundFileName", "SoundFileName")]
		public AmbientSoundType Type
		{
			get
			{
				return AmbientSoundType.UNUSED;
			}
			set
			{
				
			}
		}
		
		public Boolean TypeToSoundFileName(object value, out object value2)
		{
			switch ((AmbientSoundType)value)
			{
				case AmbientSoundType.JUNGLE:
					value2 = "jungle";
					return true;
				case AmbientSoundType.LOW_FREQUENCY_HUMMING:
					value2 = "humming";
					return true;
				case AmbientSoundType.METAL_BENDING:
					value2 = "metal";
					return true;
				case AmbientSoundType.RADIO_SIGNAL:
					value2 = "radio";
					return true;
				case AmbientSoundType.RAIN:
					value2 = "rain";
					return true;
				case AmbientSoundType.WIND:
					value2 = "wind";
					return true;
				// NONE and UNUSED produce no name and report failure.
				default:
					value2 = null;
					return false;
			}
		}

		#endregion

        [Spawner("")]
        [FMODEventEditorConfig("Ambient", "event:/sounds/ambient/", "event:/sounds/ambient/")]
        [SpawnerCustomEditor(typeof(FMODEventEditor))]
        public String SoundFileName
        {
            get { return this.fileName; }
            set
            {
                this.fileName = value;
                // Needs source, which is assigned in Awake. The event restarts at volume 0 and
                // LateUpdate raises it.
                this.source.AssetPath = "event:/sounds/ambient/" + this.fileName;
                this.source.Volume = 0.0f;
                this.source.Play();
            }
        }

        private void Awake()
        {
            this.source = this.GetComponent<FMODAudioSource>();
        }

        private void Start()
        {
            this.source.Volume = 0.0f;

            if (this.height < 0.0f)
            {
                this.height = this.width;
            }
        }

        private void LateUpdate()
        {
            Vector2 spawner = this.transform.position;
            Vector2 side = SideScroller.Instance.transform.position;

            // For example, with width and height 128, fade 32 and the player 144 right and level:
            // hdist is 0.5 and vdist is -4, so mul is 0.5. Inside the box mul is 1; past the fade
            // it is 0.
            float hdist = (Math.Abs(side.x - spawner.x) - this.width) / this.fade;
            float vdist = (Math.Abs(side.y - spawner.y) - this.height) / this.fade;

            float mul = 1 - Mathf.Clamp01(Mathf.Max(hdist, vdist));
            
            this.source.Volume = mul * this.volume;
        }
    }
}
