/*
 * Indexes the FMODAudioSource components on direct children by child object name, so sounds can be
 * looked up by string.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityShared.Sound;

namespace Butcher.Core
{
	public class MultipleAudioClipSet : MonoBehaviour
	{
		Dictionary<string, FMODAudioSource> clips = new Dictionary<string, FMODAudioSource>();
		
		private void Awake()
		{
			int length = transform.childCount;
			// Only direct children are scanned, and a later child with the same name replaces an
			// earlier one.
			for(int i = 0; i < length; i++)
			{
				FMODAudioSource audio = transform.GetChild(i).GetComponent<FMODAudioSource>();
				if(audio )
				{
					clips[audio.gameObject.name] = audio;
				}
			}
		}
		
		public FMODAudioSource this[string s]
		{
			get {
				// An unknown name returns null instead of throwing.
				if(clips.ContainsKey(s)) return clips[s]; 
				return null; 
			}
		}
		
		
	}
}
