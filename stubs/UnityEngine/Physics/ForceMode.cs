// Stand-in for UnityEngine's ForceMode (Unity is not available here): how Rigidbody.AddForce applies a vector.
namespace UnityEngine
{
	public enum ForceMode
	{
		Impulse = 1,
		Acceleration = 5
	}
}
