/*
 * Runs the level-end intermission over a frozen copy of the last pixelated frame. Awake copies
 * that frame into a temporary render texture, gives the background its own material, builds the
 * ordered stat rows and starts the background colour fade. OnCutsceneRun fills in the texts and
 * starts either the speedrun or the stats sequence; each ends by stopping the Cutscene and
 * changing the game state. OnCutsceneStop frees the texture and the material copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityShared;
using UnityShared.Common;
using UnityShared.Sound;
using Butcher;
using Butcher.CameraUtils;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.UI;

namespace Butcher.Game.Cutscenes
{
	public class Intermission : MonoBehaviour
	{
		[HideInInspector]
		public string nextLevel;
		[HideInInspector]
		public int killsStat;
		[HideInInspector]
		public int secretsStat;
		[HideInInspector]
		public int maxSecretsStat;
		[HideInInspector]
		public long speedrunStat;
		[HideInInspector]
		public float timeStat;
		[HideInInspector]
		public float gameTimeStat;

		[SerializeField]
		FMODAudioSource statsSounds;
		[SerializeField]
		FMODAudioSource nextLevelSounds;
		[SerializeField]
		RawImage background;

		[HideInInspector]
		public bool isSpeedrun;
		[HideInInspector]
		public bool isPersonalBest;

		[HideInInspector]
		public bool isGate;

		[SerializeField]
		GameObject normalVariant;
		[SerializeField]
		GameObject speedrunVariant;
		[SerializeField]
		GameObject personalBest;

		public GameObject levelCompleted;

		public Text kills;
		public Text time;
		public Text gameTime;
		public Text secrets;
		public Text speedrunTime;

		List<Text> stats;

		public float speedrunCompletedTime = 4;
		public float levelCompletedTime = 1;
		public float statsTime = 1;
		public float nextLevelDisplayTime = 1;

		RenderTexture tempTexture;

		public GamePackage package;

		void Awake()
		{
			RenderTexture tex = Pixelation.Instance.Texture;
			// The texture matches the pixelation texture's size and depth and is owned here until
			// OnCutsceneStop releases it.
			tempTexture = RenderTexture.GetTemporary(tex.width, tex.height, tex.depth);
			tempTexture.filterMode = FilterMode.Point;
			package = GamePackage.baseGame;

			// Capture the full game screen.
			Graphics.Blit(tex, tempTexture);

			background.texture = tempTexture;
			background.material = new Material(background.material); // Isolate grayscale effect.

			// The reveal order is kills, secrets (HARD and above), time, then game time.
			// StatsSequence depends on this list, so it must only run on the non-speedrun path.
			if (!isSpeedrun)
			{
				stats = new List<Text>();
				stats.Add(kills);
				// On CASUAL the secrets row is hidden for good and never
				// enters the reveal order.
				if (SaveGame.saveData.storyDifficulty >= Difficulty.HARD)
				{
					stats.Add(secrets);
				}
				else
				{
					secrets.transform.parent.gameObject.SetActive(false);
				}
				stats.Add(time);
				stats.Add(gameTime);

				levelCompleted.SetActive(true);
				// Hide.
				for (int i = 0; i < stats.Count; i++)
				{
					stats[i].transform.parent.gameObject.SetActive(false);
				}
			}

			StartCoroutine(GrayscaleSequence());
		}

		void OnCutsceneRun()
		{
			speedrunVariant.SetActive(false);
			normalVariant.SetActive(false);

			if (isSpeedrun)
			{
				speedrunTime.text = Utils.FormatTimeScore(speedrunStat);
				personalBest.SetActive(isPersonalBest);
				StartCoroutine(SpeedrunSequence());
			}
			else
			{
				kills.text = killsStat.ToString();
				time.text = Utils.FormatTime(timeStat);
				secrets.text = Utils.FormatSecrets(secretsStat, maxSecretsStat);
				gameTime.text = Utils.FormatTime(gameTimeStat);
				StartCoroutine(StatsSequence());
			}
		}

		void OnCutsceneStop()
		{
			Debug.Log("finish");
			Destroy(background.material);
			RenderTexture.ReleaseTemporary(tempTexture);
			tempTexture = null;
		}

		IEnumerator GrayscaleSequence()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			// Progress runs 0, 1/60, … 59/60, one step per end of frame, so the last colour set
			// stays just short of finalColor.
			int max = 60;
			float speed = 1f / max;

			Color startColor = Color.white;
			Color finalColor = new Color(1, 0, 0);

			for (int i = 0; i < max; i++)
			{
				float progress = i * speed;
				background.color = Color.Lerp(startColor, finalColor, progress);
				yield return frame;
			}
		}

		IEnumerator StatsSequence()
		{
			GameManager.Instance.SetMenuGameView();
			HUD.HideAll();

			Canvas ownCanvas = GetComponent<Canvas>();
			// A gate exit skips the whole display and goes straight to stopping the cutscene and
			// changing the state.
			if (isGate)
			{
				ownCanvas.enabled = false;
			}
			else
			{
				ownCanvas.enabled = true;

				yield return new WaitForEndOfFrame();

				speedrunVariant.SetActive(false);
				normalVariant.SetActive(true);

				MusicSystem.Instance.Stop();
				MusicSystem.Instance.Play("menu/level_complete");
				nextLevelSounds.PlayOneShot(transform.position);

				// Each wait here and below ends early on a key press.
				yield return StartCoroutine(Utils.WaitForSecondsOrKey(levelCompletedTime));

				for (int i = 0; i < stats.Count; i++)
				{
					statsSounds.PlayOneShot(transform.position);
					stats[i].transform.parent.gameObject.SetActive(true);
					// The last row stays up for nextLevelDisplayTime instead of statsTime before
					// the canvas is hidden.
					yield return StartCoroutine(Utils.WaitForSecondsOrKey(i == stats.Count - 1 ? nextLevelDisplayTime : statsTime));
				}

				ownCanvas.enabled = false;
				nextLevelSounds.PlayOneShot(transform.position);
			}

			GetComponent<Cutscene>().Stop();

			// From the level browser, the player returns to the main menu; otherwise the next
			// level goes to the intermission level browser.
			if (SaveGame.GetContextMode() == SaveContextMode.LEVEL_BROWSER)
			{
				GameManager.Instance.State = GameState.MAIN_MENU;
			}
			else
			{
				GameManager.Instance.RunIntermissionLevelBrowser(package, nextLevel);
			}
		}

		IEnumerator SpeedrunSequence()
		{
			GameManager.Instance.SetMenuGameView();
			HUD.HideAll();

			Canvas ownCanvas = GetComponent<Canvas>();
			ownCanvas.enabled = true;

			yield return new WaitForEndOfFrame();

			speedrunVariant.SetActive(true);
			normalVariant.SetActive(false);

			MusicSystem.Instance.Stop();
			MusicSystem.Instance.Play("menu/level_complete");
			nextLevelSounds.PlayOneShot(transform.position);

			yield return StartCoroutine(Utils.WaitForSecondsOrKey(speedrunCompletedTime));

			ownCanvas.enabled = false;
			GetComponent<Cutscene>().Stop();
			// A speedrun always ends in the main menu, whatever the save context.
			GameManager.Instance.State = GameState.MAIN_MENU;
		}
	}
}
