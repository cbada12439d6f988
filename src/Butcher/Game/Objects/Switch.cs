/*
 * A lever that actors toggle through Interact between ON and OFF, broadcasting the new circuit
 * state and raising "change_state" on an EventObject if there is one. SpriteVariant picks both its
 * sprite set and, when RequireItem is set, the inventory item needed to use it. Trigger enter/exit
 * keeps a count of actors nearby, which stops the hint from blinking. Incoming signals go through
 * SetState to the same SwitchToState, so a change from either side broadcasts once.
 * DeactivateAfterUse turns it into a one-shot switch.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Butcher.Game.Level;
using UnityShared.Sound;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;

namespace Butcher.Game.Objects
{
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(SpriteAnimation))]
    public class Switch : CircuitElement, IInteractable
    {
		private enum SwitchState
		{
			ON,
			OFF,
			UNCHECKED
		}

		[SerializeField]
		private LayerMask actorLayer = 0;

		[SerializeField]
		private Sprite[] activeOnSprites;
		[SerializeField]
		private Sprite[] activeOffSprites;
		[SerializeField]
		private Sprite[] inactiveSprites;

		[SerializeField]
		private Color[] highlightColors;
		
		[SerializeField]
		private FMODAudioSource hoverSounds;
		[SerializeField]
		private FMODAudioSource actionSounds;
		[SerializeField]
		private FMODAudioSource failSounds;
		
		private SpriteAnimation spriteAnimation;
	    
	    [SerializeField]
	    public bool RequireItem;

	    [SerializeField]
	    public InventoryItem[] spriteVariantsToItems = new InventoryItem[0];	
	    
	    [Spawner(0)]
	    public int SpriteVariant;
	    
		[Spawner(true)]
		public bool DeactivateAfterUse = true;

	    [SerializeField]
	    private SpriteRenderer hint;

		private int possibleInteractions = 0;
		private InventoryItem requiredItem;
		private bool isActive;

		/// <summary>
		/// The spawner may set this before Start. UpdateSprites then returns early, and Start
		/// redraws. Deactivating also clears the nearby-actor count.
		/// </summary>
		[Spawner(true)]
		public bool IsActive
		{
			get { return isActive; }
			set {
				isActive = value;
				hint.enabled = value;
				if (!isActive)
				{
					possibleInteractions = 0;
				}
				UpdateSprites();
			}
		}

		/// <summary>
		/// The item is only checked for, not taken. A missing inventory or a zero count shows the
		/// failure message and leaves the state unchanged.
		/// </summary>
		public virtual void Interact(PlatformerActor user)
		{
			if (!IsActive) return;
			if (RequireItem)
			{
				if (user.inventory == null)
				{
					FailSwitching(user);
					return;
				}

				// requiredItem is set in Start from spriteVariantsToItems[SpriteVariant], so that
				// array needs an entry for the variant whenever RequireItem is set.
				var itemCount = user.inventory[requiredItem];
				if (itemCount == 0)
				{
					FailSwitching(user);
					return;
				}
			}

			SwitchToState(CircuitSignal.IsON(state) ? CircuitSignal.OFF : CircuitSignal.ON);
			if (DeactivateAfterUse)
			{
				this.IsActive = false;
			}

			actionSounds.PlayOneShot(transform.position);
		}

		private void FailSwitching(PlatformerActor actor)
		{
			if (actor.connectedHud != null)
				actor.connectedHud.SetMessage(Inventory.ItemToDisplayString(requiredItem) + " is required");

			if (failSounds != null)
				failSounds.PlayOneShot(transform.position);
		}

		private void OnTriggerEnter(Collider c)
		{
			// Unlike the count below, the enter message is sent even while inactive. SendMessage
			// without DontRequireReceiver expects the rigidbody's object to handle it.
			if ((1 << c.attachedRigidbody.gameObject.layer & actorLayer) > 0)
			{
				c.attachedRigidbody.SendMessage("EnterInteractiveObject", this);

				if (this.IsActive)
				{
					possibleInteractions++;
					hoverSounds.PlayOneShot(transform.position);
				}
			}
		}

		private void OnTriggerExit(Collider c)
		{
			if ((1 << c.attachedRigidbody.gameObject.layer & actorLayer) > 0)
			{
				c.attachedRigidbody.SendMessage("ExitInteractiveObject", this);

				// Decrements only while above zero; together with the reset on deactivation, the
				// count never goes negative.
				if (this.IsActive && possibleInteractions > 0)
				{
					possibleInteractions--;
				}
			}
		}
	    
	    private void Start()
	    {
		    spriteAnimation = GetComponent<SpriteAnimation>();
		    
		    UpdateSprites();

		    if (RequireItem)
		    {
			    requiredItem = spriteVariantsToItems[this.SpriteVariant];
		    }
	    }

		private void SwitchToState(double state)
		{
			if (this.state != state)
			{
				this.state = state;
				UpdateSprites();
				this.BroadcastSignal(state);

				var eventObject = GetComponent<EventObject>();
				if (eventObject != null)
					eventObject.Trigger("change_state", state);
			}
		}

		private void Update()
		{
			if ( this.IsActive )
			{
				hint.enabled = true;

				// The frame with its lowest bit cleared, plus 1 when OFF. Frame 3 gives index 2
				// for ON or 3 for OFF, so highlightColors must reach the highest even frame plus
				// one.
				var color = highlightColors[((spriteAnimation.animationFrame & (~(long)1)) + (CircuitSignal.IsON(state) ? 0 : 1))];
				if (possibleInteractions == 0)
				{
					// With nobody nearby, the colour pulses: PingPong over 0.2 times 5 runs 0 to 1
					// and back every 0.4 s.
					float pingpong = Mathf.PingPong(Time.time, 0.2f) * 5;
					color.r *= pingpong;
					color.g *= pingpong;
					color.b *= pingpong;
				}

				hint.color	 = color;
			}
			else
			{
				hint.enabled = false;
			}
		}

		private void UpdateSprites()
	    {
		    if (spriteAnimation == null) return;
		    
		    if (this.IsActive)
		    {
				// Active arrays are indexed at SpriteVariant * 2 with a count of 2, the inactive
				// array at SpriteVariant with a count of 1; variant 1 starts at active index 2.
				spriteAnimation.SetFrames(CircuitSignal.IsON(state) ? activeOnSprites : activeOffSprites, SpriteVariant * 2, 2);
			}
		    else
		    {
				spriteAnimation.SetFrames(inactiveSprites, SpriteVariant, 1);
			}
	    }

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			// SwitchToState broadcasts on a change itself, so the base broadcast is turned off to
			// avoid sending twice.
			autoBroadcast = false;

			SwitchToState(signal);
		}
		
	    public bool CanInteract()
	    {
		    return isActive;
	    }
    }
}
