/*
 * Runs the intro: on OnCutsceneRun it sets the intro game state, starts its music and pixelation
 * effect, then waits 35 seconds or for a submit press before stopping, and stopping starts the
 * base game at "gate1".
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Sound;
using UnityShared.Input;
using UnityShared.Common;
using Butcher.CameraUtils;
using Butcher.Game.Level;

namespace Butcher.Game.Cutscenes
{
	public class GameIntro : MonoBehaviour
	{
		private void OnCutsceneRun()
		{
			GameManager.Instance.State = GameState.GAME_INTRO;

			MusicSystem.Instance.Play("menu/game_intro");
			StartCoroutine(Cutscene());
		}

		private void OnCutsceneStop()
		{
			GameManager.Instance.StartGame(GamePackage.baseGame, "gate1", GameManager.Instance.ElapsedGameTime());
		}

		IEnumerator Cutscene()
		{
			Pixelation.Instance.RunDoomEffect();

			yield return StartCoroutine(Utils.WaitForSecondsOrKey(35));

			GetComponent<Cutscene>().Stop();
		}
	}
}
