// Stand-in for the UnityEngine.Rendering namespace (Unity is not available here): src imports it (DebugInfo.cs) and calls nothing in it.
namespace UnityEngine.Rendering
{
	public static class GraphicsSettings
	{
	}
}
