namespace Butcher.Game.Actors
{
	/// <summary>
	/// Which side an actor is on, as bit flags tested against a relation mask. The name, camel-cased,
	/// is the actor's tag.
	/// </summary>
	public enum HostilityClass
	{
		PLAYER = 1,
		ENEMY = 2,
	}
}
