// Stand-in for the UnityEngine.Assertions namespace (Unity is not available here): src imports it (Switch.cs) and calls nothing in it.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
