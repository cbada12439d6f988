/*
 * Base behaviour whose enabled property stores the wanted state, while a game pause keeps Unity's
 * real enabled flag off. OnPauseGame and OnUnpauseGame switch between the two states, and OnReset
 * applies the wanted state again.
 */
using UnityEngine;
using Butcher.Game;

namespace Butcher.Core{
	public class PausableMonoBehaviour : MonoBehaviour
	{
		private bool isEnabled = true;

		void Start()
		{
			// Captures the inspector state before a pause at startup disables the component.
			isEnabled = base.enabled;

			if (GameManager.IsPaused)
				OnPauseGame();
		}

		new public bool enabled
		{
			set
			{
				isEnabled = value;
				
				if (!GameManager.IsPaused)
					base.enabled = isEnabled;
				else
					base.enabled = false;
			}
			get
			{
				return isEnabled;
			}
		}

		protected virtual void OnPauseGame()
		{
			// This reads the overriding property, which is the stored wanted state, not
			// base.enabled.
			isEnabled = enabled;
			base.enabled = false;
		}

		protected virtual void OnUnpauseGame()
		{
			base.enabled = isEnabled;
		}

		/// <summary>
		/// Receives the OnReset message that ObjectPool.Done sends.
		/// </summary>
		void OnReset()
		{
			if (!GameManager.IsPaused)
				base.enabled = isEnabled;
			else
				base.enabled = false;
		}
	}
}
