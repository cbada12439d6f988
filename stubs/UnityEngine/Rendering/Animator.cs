// Stand-in for UnityEngine's Animator (Unity is not available here): no controller or clips, so parameters drive nothing.
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		[SerializeField] private float playSpeed = 1f;

		public float speed
		{
			get { return playSpeed; }
			set { playSpeed = value; }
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

		// There is no controller here for parameters to drive, so setting one keeps nothing.
		public void SetFloat(int id, float value) { }

		public void SetBool(string name, bool value) { }
		public void SetBool(int id, bool value) { }

		public void SetTrigger(int id) { }
	}
}
