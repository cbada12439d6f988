namespace Butcher.Game.Objects
{
	/// <summary>
	/// Spin direction of a saw; the value is the sign of its z rotation.
	/// </summary>
	public enum SawDirection
	{
		CW = -1,
		CCW = 1,
	}
}
