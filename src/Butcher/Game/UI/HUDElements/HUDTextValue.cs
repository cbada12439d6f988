/*
 * Writes a number into a UI Text: scaled by multiplier, capped at max, rounded up, raised to at
 * least 0 and left-padded with zeros to a fixed width. String values are shown unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDTextValue : HUDValue
	{
		Text text;
		string zeroesText = string.Empty;
		string maxText = string.Empty;

		[SerializeField]
		int compensateZeroes = 3;
		[SerializeField]
		float multiplier = 1;
		[SerializeField]
		float max = float.PositiveInfinity;


		void Awake()
		{
			// Builds the zero padding and the all-nines overflow text once, for example "000" and
			// "999" for width 3.
			if (compensateZeroes > 0)
			{
				StringBuilder builder = new StringBuilder();
				StringBuilder builder2 = new StringBuilder();
				for (int i = 0; i < compensateZeroes; i++)
				{
					builder.Append("0");
					builder2.Append("9");
				}
				zeroesText = builder.ToString();
				maxText = builder2.ToString();
			}
		}


		void UpdateVal(int value)
		{
			if (text == null)
			{
				text = GetComponent<Text>();
			}
			int newValue = Mathf.Max(0, value);
			if (compensateZeroes > 0)
			{
				int count = 0;
				string realValue = Mathf.Abs(newValue).ToString();
				// With width 3, the value 7 shows as "007", while 1234 is wider than 3 digits and
				// shows "999" instead.
				count = compensateZeroes - realValue.Length;
				if (count < 0)
				{
					realValue = maxText;
					count = 0;
				}
				string str = zeroesText.Substring(0, count) + realValue;
				text.text = (newValue < 0 ? "-" + str : str);
			}
			else
			{
				text.text = newValue.ToString();
			}
		}


		public override void SetValue(int index, float value)
		{
			UpdateVal(Mathf.CeilToInt(Mathf.Min(max, value * multiplier)));
		}


		public override void SetValue(int index, string value)
		{
			if (text == null)
			{
				text = GetComponent<Text>();
			}
			text.text = value;
		}
	}
}
