// Stand-in for UnityEngine's Canvas and CanvasGroup and UnityEngine.UI's GraphicRaycaster (Unity is not
// available here): they keep their state; the pointer stand-in reads it to find what the mouse is over.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		[SerializeField]
		private RenderMode mode = RenderMode.ScreenSpaceOverlay;

		[SerializeField]
		private Camera cameraForEvents;

		public RenderMode renderMode
		{
			get { return mode; }
			set { mode = value; }
		}

		public Camera worldCamera
		{
			get { return cameraForEvents; }
			set { cameraForEvents = value; }
		}
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField]
		private bool allowsInteraction = true;

		public bool interactable
		{
			get { return allowsInteraction; }
			set { allowsInteraction = value; }
		}
	}
}

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Prelayout = 0,
		Layout = 1,
		PostLayout = 2,
		PreRender = 3,
		LatePreRender = 4,
		MaxUpdateValue = 5
	}

	/// <summary>While enabled, the mouse reaches the graphics of the canvas on its object.</summary>
	public class GraphicRaycaster : UIBehaviour
	{
	}
}
