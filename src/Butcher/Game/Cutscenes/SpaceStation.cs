/*
 * Sets each listed transform's z rotation to angle rounded to the nearest half degree, in edit
 * mode too. For example, angle 10.3 gives Mathf.RoundToInt(20.6) = 21, so 10.5 degrees.
 */
using UnityEngine;

namespace Butcher.Game.Cutscenes
{
	[ExecuteInEditMode]
	public class SpaceStation : MonoBehaviour
	{
		[SerializeField]
		Transform[] rotatingTransforms;

		public float angle;

		void LateUpdate()
		{
			if (rotatingTransforms != null)
			{
				for (int i = 0; i < rotatingTransforms.Length; i++)
				{
					rotatingTransforms[i].localRotation = Quaternion.Euler(0, 0, Mathf.RoundToInt(angle * 2) * 0.5f);
				}
			}
		}
	}
}
