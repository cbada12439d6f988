// Stand-in for the 2D lighting package's Light2D component (global namespace; the package is not
// available here): a light that keeps its settings. Nothing is lit or drawn.
using UnityEngine;

public class Light2D : MonoBehaviour
{
	[SerializeField]
	private float intensity = 1f;
	[SerializeField]
	private bool castShadows;
	[SerializeField]
	private float width;
	[SerializeField]
	private float height;
	[SerializeField]
	private Color color = Color.white;

	public float Intensity
	{
		get { return intensity; }
		set { intensity = value; }
	}

	public bool CastShadows
	{
		get { return castShadows; }
		set { castShadows = value; }
	}

	public float Width
	{
		get { return width; }
		set { width = value; }
	}

	public float Height
	{
		get { return height; }
		set { height = value; }
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}
}
