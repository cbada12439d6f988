// Stand-in for UnityEngine's RigidbodyConstraints (Unity is not available here): frozen axes of a Rigidbody.
namespace UnityEngine
{
	[System.Flags]
	public enum RigidbodyConstraints
	{
		// Bit 2 << axis freezes that position axis, bit 16 << axis that rotation axis.
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32
	}
}
