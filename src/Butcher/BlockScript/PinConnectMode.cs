namespace Butcher.BlockScript
{
	/// <summary>
	/// The state of a wire being dragged in the block script editor.
	/// </summary>
	public enum PinConnectMode
	{
		NONE,
		CONNECT_TO_INPUT,
		CONNECT_TO_OUTPUT,
	}
}
