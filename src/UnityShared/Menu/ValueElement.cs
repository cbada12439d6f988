/*
 * Shows a value string in a text field, always upper-cased.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityShared.Menu
{
	public class ValueElement : MonoBehaviour {

		[SerializeField]
		Text valueField;

		public void SetValue(string value)
		{
			valueField.text = value.ToUpper();
		}

	}
}
