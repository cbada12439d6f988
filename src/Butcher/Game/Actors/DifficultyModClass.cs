namespace Butcher.Game.Actors
{
	/// <summary>
	/// Whether the story difficulty scales the damage an actor takes.
	/// </summary>
	public enum DifficultyModClass
	{
		NONE,
		ENEMY,
	}
}
