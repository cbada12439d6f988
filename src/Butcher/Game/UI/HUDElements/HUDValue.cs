/*
 * Base for HUD elements that receive indexed float or string values. TestSetting reports whether
 * an optional bool config setting enables the element, and treats a missing setting as enabled.
 */
using UnityEngine;
using Butcher.Game.Level;

namespace Butcher.Game.UI.HUDElements
{
	public abstract class HUDValue : MonoBehaviour
	{
		[HideInInspector]
		public Config.Setting<bool> toggleSetting;


		public virtual void Reset()
		{

		}


		public abstract void SetValue(int index, float value);
		public abstract void SetValue(int index, string value);


		public bool TestSetting()
		{
			if (toggleSetting != null)
			{
				return toggleSetting.Value;
			}
			else
			{
				return true;
			}
		}
	}
}
