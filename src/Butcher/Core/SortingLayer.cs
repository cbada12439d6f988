/*
 * Applies the inspector's sorting layer name and order to this object's Renderer once, at Start.
 * Later edits to the fields are not applied.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Butcher.Core
{
	public class SortingLayer : MonoBehaviour 
	{
		public int orderInLayer;
		public string sortingLayer = "Default";

		private void Start()
		{
			GetComponent<Renderer>().sortingLayerName = sortingLayer;
			GetComponent<Renderer>().sortingOrder = orderInLayer;
		}
	}
}
