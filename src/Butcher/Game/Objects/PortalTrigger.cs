/*
 * Hands every collider entering this trigger to the parent portal's ProcessTeleport.
 */
using UnityEngine;

namespace Butcher.Game.Objects
{
	public class PortalTrigger : MonoBehaviour
	{
		[SerializeField]
		private Portal parentPortal = null;


		private void OnTriggerEnter(Collider c)
		{
			parentPortal.ProcessTeleport(c);
		}


		private void OnTriggerStay(Collider c)
		{
		}
	}
}
