/*
 * Plays the animated title sequence once its Cutscene component sends OnCutsceneRun, running the
 * main sequence and a key watcher as two coroutines. The sequence fades a logo in and out, drives
 * the burning and blood-curtain shaders through one shared MaterialPropertyBlock, waits on the
 * music system for named markers, and slides the title into place. Either coroutine ends it by
 * calling Cutscene.Stop, which sends OnCutsceneStop back here to switch the game state to the main
 * menu.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Sound;
using UnityShared.Common;
using UnityShared.Input;

namespace Butcher.Game.Cutscenes
{
	public class BloodTitle : MonoBehaviour
	{
		[SerializeField]
		private GameObject melrilixLogo;

		[SerializeField]
		private GameObject burningTitlePart;

		[SerializeField]
		private GameObject bloodTitlePart;

		[SerializeField]
		private GameObject movingTitlePart;

		[SerializeField]
		private Image melrilixLogoImage;

		[SerializeField]
		private Renderer burningTitlePaletteAnimation;

		[SerializeField]
		private Renderer bloodCurtainPaletteAnimation;

		[SerializeField]
		private SpriteRenderer lightningFlash;

		[SerializeField]
		private Image movingButcherTitle;

		[SerializeField]
		private Vector2 finalTitlePosition;

		[SerializeField]
		private FMODAudioSource rain;

		[SerializeField]
		private FMODAudioSource thunder;

		[SerializeField]
		private ParticleSystem flameParticles;

		[SerializeField]
		private ParticleSystem bodyPartsParticles;

		/// <summary>
		/// Shared by both shader phases; Awake zeroes _CustomTime before either renderer receives
		/// the block.
		/// </summary>
		MaterialPropertyBlock mpb;

		private void Awake()
		{
			mpb = new MaterialPropertyBlock();
			mpb.SetFloat("_CustomTime", 0);
		}

		private void OnCutsceneRun()
		{
			StartCoroutine(WaitForKeyToInterrupt());
			StartCoroutine(Cutscene());
		}

		private void OnCutsceneStop()
		{
			GameManager.Instance.State = GameState.MAIN_MENU;
		}

		IEnumerator Cutscene()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			MusicSystem.Instance.Play("menu/main_menu");

			Color melrilixColor = Color.white;
			melrilixColor.a = 0;
			melrilixLogoImage.color = melrilixColor;

			yield return new WaitForSeconds(0.5f);

			melrilixLogo.SetActive(true);
			burningTitlePart.SetActive(false);
			bloodTitlePart.SetActive(false);
			movingTitlePart.SetActive(false);

			float time = Time.time;

			// Alpha rises 0.1 per frame, so the logo is opaque after 10 frames and is then held
			// until 1.98 seconds have passed since it appeared.
			while (Time.time < time + 1.98f) {
				melrilixColor.a = Mathf.Min(1.0f, melrilixColor.a + 0.1f);
				melrilixLogoImage.color = melrilixColor;
				yield return frame;
			}
			// The fade-out is counted in frames too: 10 frames from full alpha to zero.
			while (melrilixColor.a > 0) {
				melrilixColor.a = Mathf.Max(0, melrilixColor.a - 0.1f);
				melrilixLogoImage.color = melrilixColor;
				yield return frame;
			}


			melrilixLogo.SetActive(false);
			burningTitlePart.SetActive(true);

			int maxTitleDuration = 240;
			// burning
			for (int i = 0; i < maxTitleDuration; i++) {
				// Maps frame i of 240 to a shader time from -0.2 up to 0.995 (i = 239), one step
				// per frame, so this phase's length depends on frame rate.
				mpb.SetFloat("_CustomTime", 1.2f * (i) / maxTitleDuration - 0.2f);
				burningTitlePaletteAnimation.SetPropertyBlock(mpb);
		
				yield return frame;
			}

			yield return MusicSystem.Instance.WaitForMarkerOrSeconds("lightning_strike", 4);

			// Runs alongside the blood phase and does not delay the rest of this coroutine.
			StartCoroutine(LightningFlash());

			burningTitlePart.SetActive(false);
			bloodTitlePart.SetActive(true);

			bodyPartsParticles.SetEmissionEnabled(true);
			bodyPartsParticles.gameObject.SetActive(true);

			//blood
			time = Time.time;
			float duration = 5;
			float fadeTime = 1.5f;
			while (Time.time < time + duration) {		
				mpb.SetFloat("_CustomTime", Time.time * 0.8f);
				// For the last fadeTime seconds, particle emission stops and a falls linearly from
				// 1 to 0: at 4.25 s in, a = 1 - 0.75 / 1.5 = 0.5, applied to both the curtain
				// color and the rain volume.
				if (Time.time > time + duration - fadeTime) {
					bodyPartsParticles.SetEmissionEnabled(false);
					float a = 1 - (Time.time - time - duration + fadeTime) / fadeTime;
					mpb.SetColor("_Color", new Color(1, 1, 1, a));
					rain.Volume = a;
				}
				bloodCurtainPaletteAnimation.SetPropertyBlock(mpb);
				yield return frame;
			}

			bloodTitlePart.SetActive(false);
			movingTitlePart.SetActive(true);

			//moving title
			time = Time.time;
			Vector2 startTitlePosition = movingButcherTitle.transform.localPosition;
			while (Time.time < time + 0.8f) {		
				movingButcherTitle.transform.localPosition = Vector2.Lerp(startTitlePosition, finalTitlePosition, (Time.time - time) / 0.8f);
				yield return frame;
			}
			// Snaps to the exact end point, because the last loop step stops short of t = 1.
			movingButcherTitle.transform.localPosition = finalTitlePosition;

			yield return frame;

			yield return MusicSystem.Instance.WaitForMarkerOrSeconds("enter_menu", 4);

			GetComponent<Cutscene>().Stop();
		}

		IEnumerator LightningFlash()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			lightningFlash.gameObject.SetActive(true);
			thunder.Play();
			flameParticles.Emit(1000);
			// Keeps the flash visible for four rendered frames.
			for (int i = 0; i < 4; i++) {
				yield return frame;
			}
			lightningFlash.gameObject.SetActive(false);
		}

		IEnumerator WaitForKeyToInterrupt()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			// Polls every frame until either the submit or the cancel group registers a press.
			while (!GameInput.IsGroupPressed(GameInput.menuSubmit, 0.2f)
				&& !GameInput.IsGroupPressed(GameInput.menuCancel, 0.2f)) {
				yield return frame;
			}

			GetComponent<Cutscene>().Stop();
		}
	}
}
