/*
 * Goes ON when a collider on the actor mask enters its box and OFF when one leaves. On each change
 * it broadcasts and raises "change_state" on the EventObject. No count of occupants is kept, so
 * any exit sends OFF. With DeactivateAfterUse, the first change disables the GameObject until
 * Activate. Width and Height read and write the box size directly.
 */
using UnityEngine;
using Butcher.Game.Level;
using Butcher.Core;
using UnityShared.Common;

namespace Butcher.Game.Objects
{
    /// <summary>
    /// A trigger that, when reached by a character (the player or a non-player character) 
    /// enables another circuit element.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class Trigger : CircuitElement
    {
		private EventObject eventObject;
	
		[SerializeField]
		private LayerMask actorMask = 0;

		[Spawner(128)]
	    public float Width
	    {
		    get
		    {
			    // Fetched on every access; the setters keep the other two box dimensions.
			    return GetComponent<BoxCollider>().size.x;
		    }
			set
		    {
			    var box = GetComponent<BoxCollider>();
			    box.size = new Vector3(value, box.size.y, box.size.z);
		    }
	    }

	    [Spawner(128)]
	    public float Height
	    {
		    get
		    {
			    return GetComponent<BoxCollider>().size.y;
		    }
		    set
		    {
			    var box = GetComponent<BoxCollider>();
			    box.size = new Vector3(box.size.x, value, box.size.z);
		    }
	    }

	    [Spawner(true)]
	    public bool DeactivateAfterUse
	    {
		    get;
		    set;
	    }

		void Awake()
		{
			// Must exist, as SwitchToState calls it without a null check.
			eventObject = GetComponent<EventObject>();
		}

		private void SwitchToState(double state)
		{
			if (this.state != state)
			{
				this.state = state;
				this.BroadcastSignal(state);
				eventObject.Trigger("change_state", state);

				// Deactivation follows any change, ON or OFF, including one from an incoming
				// signal.
				if (DeactivateAfterUse)
		        {
			        gameObject.SetActive(false);
		        }
			}
		}
	    
	    public void Activate()
	    {
		    gameObject.SetActive(true);
	    }
	    
		void OnTriggerEnter(Collider c)
		{
			// Tests the collider's own layer, not its rigidbody's.
			if ((1 << c.gameObject.layer & actorMask) != 0)
			{
				SwitchToState(CircuitSignal.ON);
			}
		}

		void OnTriggerExit(Collider c)
		{
			if ((1 << c.gameObject.layer & actorMask) != 0)
			{
				SwitchToState(CircuitSignal.OFF);
			}
		}

		public void DrawGizmo()
	    {
		    // Draws a semi-transparent green rectangle of the box size at the transform position.
		    Utils.DrawAreaGizmo(transform.position, new Vector2(this.Width, this.Height), new Color(0, 1, 0, 0.7f));
	    }

	    protected override void SetState(double signal, ref bool autoBroadcast)
		{
			// Broadcasting happens in SwitchToState on a change, so the base broadcast is
			// suppressed.
			autoBroadcast = false;

			SwitchToState(signal);
		}		
	}
}
