// Stand-in for the FMOD low-level C# wrapper types (namespace FMOD, 1.x era; FMOD is not available here):
// the result codes and the 3D attribute structs that the game fills in. Nothing is heard.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
	public enum RESULT
	{
		OK = 0,
		ERR_FILE_NOTFOUND,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct ATTRIBUTES_3D
	{
		public VECTOR position;
		public VECTOR velocity;
		public VECTOR forward;
		public VECTOR up;
	}

	/// <summary>A pointer to a UTF-8 string handed over by the sound system, as in timeline marker data.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct StringWrapper
	{
		private IntPtr nativeUtf8Ptr;

		public static explicit operator string(StringWrapper fstring)
		{
			return fstring.nativeUtf8Ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUTF8(fstring.nativeUtf8Ptr);
		}
	}
}
