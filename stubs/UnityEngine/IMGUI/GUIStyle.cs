// Stand-in for UnityEngine's GUIStyle, GUISkin, GUILayoutOption and TextAnchor (Unity is not available here):
// styles keep their settings; nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			if (other != null)
			{
				alignment = other.alignment;
			}
		}

		public TextAnchor alignment { get; set; }
	}

	public class GUISkin : ScriptableObject
	{
		[SerializeField]
		private GUIStyle labelStyle = new GUIStyle();

		public GUIStyle label
		{
			get { return labelStyle; }
			set { labelStyle = value; }
		}
	}

	public sealed class GUILayoutOption
	{
		internal enum Kind
		{
			Width,
			Height
		}

		internal readonly Kind kind;
		internal readonly float value;

		internal GUILayoutOption(Kind kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}
}
