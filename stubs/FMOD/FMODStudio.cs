// Stand-in for the FMOD Studio C# wrapper (namespace FMOD.Studio, 1.x era, where handles are classes;
// FMOD is not available here): a sound system that records loaded banks by path and event instances
// that keep their state. Nothing is heard, bank files are not read, and no callbacks fire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace FMOD.Studio
{
	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE,
	}

	public enum PLAYBACK_STATE
	{
		PLAYING,
		SUSTAINING,
		STOPPED,
		STARTING,
		STOPPING,
	}

	[Flags]
	public enum LOAD_BANK_FLAGS : uint
	{
		NORMAL = 0,
	}

	[Flags]
	public enum EVENT_CALLBACK_TYPE : uint
	{
		TIMELINE_MARKER = 0x1,
		TIMELINE_BEAT = 0x2,
		ALL = 0xFFFFFFFF,
	}

	public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr eventInstance, IntPtr parameters);

	[StructLayout(LayoutKind.Sequential)]
	public struct TIMELINE_BEAT_PROPERTIES
	{
		public int bar;
		public int beat;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct TIMELINE_MARKER_PROPERTIES
	{
		public StringWrapper name;
	}

	/// <summary>The Studio system: banks loaded by path, buses and event descriptions by path.</summary>
	public class System
	{
		private readonly List<Bank> banks = new List<Bank>();
		private readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();
		private readonly Dictionary<string, EventDescription> descriptions = new Dictionary<string, EventDescription>();

		/// <summary>Records the bank file as loaded; a missing file gives ERR_FILE_NOTFOUND and no bank.</summary>
		public RESULT loadBankFile(string filename, LOAD_BANK_FLAGS flags, out Bank bank)
		{
			string fullPath = Path.GetFullPath(filename);
			bank = banks.Find(b => b.FullPath == fullPath);
			if (bank != null)
			{
				return RESULT.OK;
			}
			if (!File.Exists(fullPath))
			{
				return RESULT.ERR_FILE_NOTFOUND;
			}
			bank = new Bank(fullPath);
			banks.Add(bank);
			return RESULT.OK;
		}

		public RESULT getBankList(out Bank[] array)
		{
			array = banks.ToArray();
			return RESULT.OK;
		}

		public RESULT getBus(string path, out Bus bus)
		{
			if (!buses.TryGetValue(path, out bus))
			{
				bus = new Bus();
				buses[path] = bus;
			}
			return RESULT.OK;
		}

		internal EventDescription GetEvent(string path)
		{
			EventDescription description;
			if (!descriptions.TryGetValue(path, out description))
			{
				description = new EventDescription(path);
				descriptions[path] = description;
			}
			return description;
		}
	}

	public class Bank
	{
		internal readonly string FullPath;

		internal Bank(string fullPath)
		{
			FullPath = fullPath;
		}

		/// <summary>The bank file's contents are not read here, so a bank lists no events.</summary>
		public RESULT getEventList(out EventDescription[] array)
		{
			array = new EventDescription[0];
			return RESULT.OK;
		}
	}

	public class Bus
	{
		private float faderLevel = 1f;

		public RESULT setFaderLevel(float level)
		{
			faderLevel = level;
			return RESULT.OK;
		}
	}

	public class EventDescription
	{
		private readonly string path;

		internal EventDescription(string path)
		{
			this.path = path;
		}

		public RESULT getPath(out string path)
		{
			path = this.path;
			return RESULT.OK;
		}

		/// <summary>No sample data is ever loaded into memory here, so every event counts as streamed.</summary>
		public RESULT isStream(out bool isStream)
		{
			isStream = true;
			return RESULT.OK;
		}
	}

	/// <summary>
	/// One playing (or stopped) event. The timeline runs in unscaled game time while playing and not
	/// paused; events have no length here, so a started event plays until it is stopped. A released
	/// instance is freed when it is stopped, after which every call gives ERR_INVALID_HANDLE.
	/// </summary>
	public class EventInstance
	{
		private readonly EventDescription description;
		private PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
		private bool paused;
		private bool released;
		private bool freed;
		private float volume = 1f;
		private ATTRIBUTES_3D attributes;
		private int timelineBase;
		private float timelineBaseTime;
		private readonly List<string> parameterNames = new List<string>();
		private readonly List<float> parameterValues = new List<float>();
		private EVENT_CALLBACK callback;
		private EVENT_CALLBACK_TYPE callbackMask;

		internal EventInstance(EventDescription description)
		{
			this.description = description;
		}

		private static float Now
		{
			get { return UnityEngine.Time.unscaledTime; }
		}

		private bool Running
		{
			get { return state == PLAYBACK_STATE.PLAYING && !paused; }
		}

		private int TimelinePosition
		{
			get { return Running ? timelineBase + (int)((Now - timelineBaseTime) * 1000f) : timelineBase; }
		}

		private void SetTimeline(int position)
		{
			timelineBase = position;
			timelineBaseTime = Now;
		}

		public RESULT start()
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			state = PLAYBACK_STATE.PLAYING;
			SetTimeline(0);
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			SetTimeline(TimelinePosition);
			state = PLAYBACK_STATE.STOPPED;
			freed = released;
			return RESULT.OK;
		}

		public RESULT release()
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			released = true;
			freed = state == PLAYBACK_STATE.STOPPED;
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			state = freed ? PLAYBACK_STATE.STOPPED : this.state;
			return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setPaused(bool paused)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			SetTimeline(TimelinePosition);
			this.paused = paused;
			return RESULT.OK;
		}

		public RESULT setVolume(float volume)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			this.volume = volume;
			return RESULT.OK;
		}

		public RESULT getTimelinePosition(out int position)
		{
			position = freed ? 0 : TimelinePosition;
			return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setTimelinePosition(int position)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			SetTimeline(position);
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			this.attributes = attributes;
			return RESULT.OK;
		}

		/// <summary>Parameters are known by name once set; their index is the order they were first set in.</summary>
		public RESULT setParameterValue(string name, float value)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			int index = parameterNames.IndexOf(name);
			if (index < 0)
			{
				parameterNames.Add(name);
				parameterValues.Add(value);
			}
			else
			{
				parameterValues[index] = value;
			}
			return RESULT.OK;
		}

		public RESULT setParameterValueByIndex(int index, float value)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			if (index < 0 || index >= parameterValues.Count) return RESULT.ERR_INVALID_PARAM;
			parameterValues[index] = value;
			return RESULT.OK;
		}

		public RESULT getParameterCount(out int count)
		{
			count = freed ? 0 : parameterNames.Count;
			return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		/// <summary>The callback is kept; no timeline events happen here, so it is never called.</summary>
		public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask)
		{
			if (freed) return RESULT.ERR_INVALID_HANDLE;
			this.callback = callback;
			this.callbackMask = callbackmask;
			return RESULT.OK;
		}

		public RESULT getDescription(out EventDescription description)
		{
			description = freed ? null : this.description;
			return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}
	}
}
