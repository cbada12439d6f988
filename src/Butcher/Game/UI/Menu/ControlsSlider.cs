/*
 * Shows one controls page at a time: only the page at the given index is active, starting with
 * page 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityShared;

namespace Butcher.Game.UI.Menu
{
	public class ControlsSlider : MonoBehaviour
	{
		[SerializeField]
		GameObject[] pages;


		void Awake()
		{
			ShowPage(0);
		}


		public void ShowPage(int index)
		{
			for (int i = 0; i < pages.Length; i++)
			{
				pages[i].SetActive(index == i);
			}
		}
	}
}
