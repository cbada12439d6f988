/*
 * Moves the target's y by distance over a fixed number of Update calls, linearly, truncating y to
 * a whole number each frame, so the scroll speed follows the frame rate.
 */
using UnityEngine;

namespace Butcher.Game.Cutscenes
{
	public class CreditsScroll : MonoBehaviour
	{
		public float distance;
		public int frames;

		private float from;
		public Transform target;


		void Awake()
		{
			from = position = target.position.y;
			target.position = new Vector3(target.position.x, (int) position, target.position.z);
			currentFrame = 0;
		}

		int currentFrame;

		private float position;

		void Update()
		{

			if (currentFrame < frames) {
				position = Mathf.Lerp(from, from + distance, (float)currentFrame / frames);

				target.position = new Vector3(target.position.x, (int) position, target.position.z);

				currentFrame++;
			}
		}
	}

}
