namespace Butcher.Game.Actors
{
	/// <summary>
	/// Facing direction; the value is the sign of the x scale.
	/// </summary>
	public enum CharacterDirection
	{
		LEFT = -1,
		RIGHT = 1,
	}
}
