namespace Butcher.Game
{
	/// <summary>
	/// Where progress goes: only LIVE is written to disk; the others are sandboxes.
	/// </summary>
	public enum SaveContextMode
	{
		LIVE,
		EDITOR,
		LEVEL_BROWSER,
		GENERATED,
	}
}
