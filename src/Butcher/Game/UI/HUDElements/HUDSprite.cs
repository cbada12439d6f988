/*
 * Shows one sprite from a list in a UI Image, chosen by the float value or, with valueFromIndex,
 * by slot index when the value is nonzero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDSprite : HUDValue
	{
		public Sprite[] sprites;
		public bool valueFromIndex;
		Image guiImage;


		void Awake()
		{
			guiImage = GetComponent<Image>();
			guiImage.enabled = false;
		}


		void UpdateVal(int value)
		{
			// C# remainder keeps the sign, so -1 still hides the image, while 5 with three sprites
			// wraps to 2.
			value %= sprites.Length;
			if (value < 0)
			{
				guiImage.enabled = false;
				return;
			}
			if (sprites[value] != null)
			{
				guiImage.enabled = true;
				guiImage.sprite = sprites[value];
			}
			else
			{
				guiImage.enabled = false;
			}
		}


		public override void SetValue(int index, float value)
		{
			if (valueFromIndex)
			{
				UpdateVal(value != 0 ? index : -1);
			}
			else
			{
				UpdateVal((int)value);
			}
		}


		public override void SetValue(int index, string value)
		{
			int val;
			if (int.TryParse(value, out val))
			{
				UpdateVal(val);
			}
		}
	}
}
