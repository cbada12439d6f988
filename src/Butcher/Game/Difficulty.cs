namespace Butcher.Game
{
	/// <summary>
	/// Story difficulty, in ascending order.
	/// </summary>
	public enum Difficulty
	{
		CASUAL,
		HARD,
		HARDER,
		THE_HARDEST,
		IMPOSSIBLE,
	}
}
