namespace Butcher.Game
{
	/// <summary>
	/// The top-level game state. NONE is the value before Start sets INIT, so that setting INIT runs.
	/// </summary>
	public enum GameState
	{
		NONE,
		INIT,
		GAME_INTRO,
		MAIN_MENU,
		GAME,
		OUTRO,
	}
}
