/*
 * Plays the credits as a cutscene. On run it sets the OUTRO state and the credits music, then
 * shows part1 for 12 seconds and part2 for 80 seconds, each skippable by a key. It then stops the
 * cutscene, and the stop handler returns to the main menu.
 */
using System.Collections;
using UnityEngine;
using UnityShared.Common;
using Butcher;
using Butcher.Game.Components;

namespace Butcher.Game.Cutscenes
{
	public class OutroCredits : MonoBehaviour
	{
		[SerializeField]
		GameObject part1;
		[SerializeField]
		GameObject part2;

		void OnCutsceneRun()
		{
			GameManager.Instance.State = GameState.OUTRO;
			MusicSystem.Instance.Play("menu/credits");
			StartCoroutine(Cutscene());
		}

		void OnCutsceneStop()
		{
			GameManager.Instance.State = GameState.MAIN_MENU;
		}

		IEnumerator Cutscene()
		{
			part1.SetActive(true);
			part2.SetActive(false);

			yield return StartCoroutine(Utils.WaitForSecondsOrKey(12));

			part1.SetActive(false);
			part2.SetActive(true);

			yield return StartCoroutine(Utils.WaitForSecondsOrKey(80));

			GetComponent<Cutscene>().Stop();
		}
	}
}
