namespace Butcher.Game.Level
{
	/// <summary>
	/// A folder of levels and their scripts: the base game, a DLC, user content or a Workshop item.
	/// </summary>
	public interface IGamePackage
	{
		string Name { get; }
		string Id { get; }
		GamePackageCategory Parent { get; }
		string GetPackagePath(string path);
		string GetLevelPath(string name);
		bool LevelExists(string name);
		void RunScript(string name, params object[] parameters);
	}
}
