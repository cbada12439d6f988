using Butcher.Game.Actors;

namespace Butcher.Game
{
	/// <summary>
	/// An object that an actor's interact key uses. Implementers are MonoBehaviours that announce
	/// themselves with the "EnterInteractiveObject" and "ExitInteractiveObject" messages.
	/// </summary>
	public interface IInteractable
	{
		bool CanInteract();
		void Interact(PlatformerActor user);
	}
}
