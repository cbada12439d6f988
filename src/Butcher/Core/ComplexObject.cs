/*
 * Gives each enabled object a slot number and derives from it a sort order inside its sorting
 * layer, then makes itself the parent of every RelativeOrder child and has each recompute its
 * order. Slots come from a static free stack first, then from a counter; disabling pushes the slot
 * back for reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Butcher.Core
{
public class ComplexObject : MonoBehaviour {
	public string sortingLayerName = "Default";
	public int orderInLayer = 0;
	
	static ushort instances = 0;
	static Stack<ushort> freeInstances = new Stack<ushort>();
	
	static public ushort Next() {
		if(freeInstances.Count > 0)
			return freeInstances.Pop();
		// Post-increment; the ushort counter wraps after 65535.
		return instances++;
	}
	
	static public void Free(int instanceID) {
		Free((ushort)instanceID);
	}
	
	static public void Free(ushort instanceID) {
		freeInstances.Push(instanceID);
	}
	
	static short beginning = short.MinValue;
	static short orderInLayerStep = 6;
	static short partStep = 1;
	
	ushort instanceID = 0;
	short order = 0;
	
	void OnEnable() {
		instanceID = Next();
		UpdateOrder();
        UpdateStructure();
	}
	
	void OnDisable() {
		Free(instanceID);
	}
	
	public string SortingLayerName {
		get { return sortingLayerName; }
		set { sortingLayerName = value; UpdateStructure(); }
	}
	
	public float OrderInLayer {
		get { return orderInLayer; }
		// The float is truncated to int.
		set { orderInLayer = (int)value; UpdateOrder(); UpdateStructure(); }
	}
	
	public int ComplexObjectID {
		get { return instanceID; }
	}
	
	public int Order {
		get { return order; }
	}
	
	public static int PartStep {
		get { return partStep; }
	}
	
	void UpdateOrder() {
		// Each slot spans 6 orders, and the part is centered in it. Example: slot 2 with
		// orderInLayer 1 gives 1 + 12 + 3 - 32768 = -32752. The cast to short wraps for large
		// slots.
		order = (short)(orderInLayer + instanceID * orderInLayerStep + (orderInLayerStep >> 1) + beginning);
	}
	
	public void UpdateStructure() {
        RelativeOrder[] children = base.GetComponentsInChildren<RelativeOrder>();
		foreach(RelativeOrder child in children) {
            child.parent = this;
            child.UpdateOrder();
        }
	}

    public void UpdateOneChild(RelativeOrder child) {
        if (child != null)
        {
            child.parent = this;
            child.UpdateOrder();
        }
    }
}
}
