using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityShared.Menu
{
	/// <summary>
	/// Data for one menu item: it pairs a UI element with its action handler and parent, and both
	/// layout flags default to on.
	/// </summary>
	public class MenuItemInfo
	{
		public string caption = string.Empty;

        public UIBehaviour element;
		
		public IMenuActionHandler actionHandler;

		public UIBehaviour parent;

		public bool autoPosition = true;

		public bool autoChangeText = true;

	}
}
