/*
 * Hosts a cutscene: Run parks the level and tells sibling components to start via OnCutsceneRun,
 * Stop restores the level, sends OnCutsceneStop and destroys the object, and LateUpdate keeps the
 * object on the player's x and y.
 */
using UnityEngine;

using Butcher.CameraUtils;
using Butcher.Game.Level;


namespace Butcher.Game.Cutscenes
{
	public class Cutscene : MonoBehaviour
	{
		public static bool isCutsceneActive = false;

		public void Run()
		{
			LevelManager.Instance.CleanUp();
			LevelManager.Instance.gameObject.SetActive(false);

			isCutsceneActive = true;
			SendMessage("OnCutsceneRun", SendMessageOptions.DontRequireReceiver);
		}

		public void Stop()
		{
			StopAllCoroutines();

			LevelManager.Instance.gameObject.SetActive(true);

			isCutsceneActive = false;
			SendMessage("OnCutsceneStop", SendMessageOptions.DontRequireReceiver);

			Destroy(gameObject);
		}

		public void Interrupt()
		{
			// Unlike Stop, this leaves the level inactive and isCutsceneActive set, and sends no
			// message.
			Destroy(gameObject);
		}

		void LateUpdate()
		{
			Vector3 playerPos = SideScroller.Instance.transform.position;
			transform.position = new Vector3(playerPos.x, playerPos.y, transform.position.z);
		}
	}
}
