// Stand-in for UnityEngine's PhysicMaterial (Unity is not available here): a shared material asset that colliders point at.
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
		}
	}
}
