// Stand-in for the legacy FMOD Unity integration's FMODAsset (global namespace; FMOD is not available
// here): an asset that names one Studio event by path.
public class FMODAsset : UnityEngine.Object
{
	public string path;
}
