/*
 * Plays a one-shot FMOD sound picked by an integer. That integer is the float value, or, with
 * valueFromIndex, the slot index when the value is nonzero. Out-of-range or empty entries play
 * nothing.
 */
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDSound : HUDValue
	{
		public FMODAsset[] sounds;
		public bool valueFromIndex;
		FMODAudioSource source;


		void Awake()
		{
			source = GetComponent<FMODAudioSource>();
		}


		void UpdateVal(int value)
		{
			if (value < 0 || value >= sounds.Length)
			{
				return;
			}
			if (sounds[value] != null)
			{
				source.AssetPath = sounds[value].path;
				source.PlayOneShot();
			}
		}


		public override void SetValue(int index, float value)
		{
			if (valueFromIndex)
			{
				UpdateVal(value != 0 ? index : -1);
			}
			else
			{
				UpdateVal((int)value);
			}
		}


		public override void SetValue(int index, string value)
		{
			int val;
			if (int.TryParse(value, out val))
			{
				UpdateVal(val);
			}
		}
	}
}
