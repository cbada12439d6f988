// Stand-in for UnityEngine's Animator (Unity is not available here): parameters are kept and read back; no animation clips play.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		[NonSerialized] private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		[NonSerialized] private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

		[SerializeField] private float m_Speed = 1f;

		public float speed
		{
			get { return m_Speed; }
			set { m_Speed = value; }
		}

		/// <summary>Unity's Animator is initialized while its object is active; there is no controller to load here.</summary>
		public bool isInitialized
		{
			get { return gameObject != null && gameObject.activeInHierarchy; }
		}

		/// <summary>CRC-32 of the UTF-8 name: the same number for the same name in every run.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
				}
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; floats.TryGetValue(id, out v); return v; }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; bools.TryGetValue(id, out v); return v; }

		/// <summary>A trigger is a bool that stays set (no state machine consumes it here).</summary>
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { bools[id] = true; }
	}
}
