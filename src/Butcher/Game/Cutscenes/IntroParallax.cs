/*
 * Follows another transform in LateUpdate, either by copying its local rotation or by moving this
 * object by amount times that object's displacement since Start. With amount -0.1, a 50-unit move
 * to the right shifts this object 5 units left.
 */
using UnityEngine;

namespace Butcher.Game.Cutscenes
{
	public class IntroParallax : MonoBehaviour
	{
		[SerializeField]
		Transform parallaxedObject;

		Vector3 originalPosition;
		Vector3 originalOwnPosition;

		[SerializeField]
		bool rotationalOnly = true;
		[SerializeField]
		float amount = -0.1f;

		void Start()
		{
			originalPosition = parallaxedObject.transform.position;
			originalOwnPosition = transform.position;
		}

		void LateUpdate()
		{
			if (rotationalOnly)
			{
				transform.localRotation = parallaxedObject.localRotation;
			}
			else
			{
				transform.position = originalOwnPosition + (parallaxedObject.position - originalPosition) * amount;
			}
		}
	}
}
