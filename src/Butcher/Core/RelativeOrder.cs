/*
 * Sets a renderer's sorting order within its ComplexObject's range: the parent's Order plus (order
 * + additionalOffset) steps of ComplexObject.PartStep. It also copies the parent's sorting layer
 * name.
 */
using UnityEngine;

namespace Butcher.Core
{
	public class RelativeOrder : MonoBehaviour
	{
		public int			order;
		public int			additionalOffset;
		
		[HideInInspector]
		public ComplexObject parent;

		[HideInInspector]
		public Renderer		renderer;

		private int			relativeOrder = 0;

		void Awake()
		{
			renderer = GetComponent<Renderer> ();
		}
		

		void Start()
		{
			if (parent == null)
			{
				// The parent is looked up among ancestors only if nothing assigned it earlier.
				parent = GetComponentInParent<ComplexObject>();
			}

			UpdateOrder();
		}

		public void SetRelativeOrder(int newOrder)
		{
			// Without a parent or a renderer nothing changes, and relativeOrder keeps its old
			// value.
			if (parent != null && renderer != null)
			{
				relativeOrder = newOrder;
				// Example: with parent Order 100 and a PartStep of 10, order 2 and offset 1 give
				// 130.
				renderer.sortingOrder = parent.Order + (relativeOrder + additionalOffset) * ComplexObject.PartStep;
                renderer.sortingLayerName = parent.SortingLayerName;
			}
		}

		public int getRelativeOrder() {
			return relativeOrder;
		}

		public void UpdateOrder()
		{
			SetRelativeOrder(order);
		}
	}
}
