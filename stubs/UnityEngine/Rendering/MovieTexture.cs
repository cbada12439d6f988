// Stand-in for UnityEngine's MovieTexture (Unity is not available here): play state only; no frames are decoded.
namespace UnityEngine
{
	public sealed class MovieTexture : Texture
	{
		/// <summary>True from Play until Stop; with no decoded frames a movie never reaches its end here.</summary>
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
