namespace Butcher.Game.Level
{
	/// <summary>
	/// Surface material of a level pixel; the value is the 24-bit RGB code of the material map.
	/// </summary>
	public enum LayerMaterialType
	{
		STONE = 0,
	}
}
