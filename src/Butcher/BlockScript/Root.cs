/*
 * Holds a block-script graph. The editor works on the editorNodes list, while the nodes array is
 * what the text serializer writes; Node.ListToArray converts the list before writing and
 * Node.ArrayToList restores it after reading.
 */
using System;
using System.Collections.Generic;
using Butcher.BlockScript.Nodes;
using UnityEngine;

namespace Butcher.BlockScript
{
    [Serializable]
    public class Root
    {
        [NonSerialized]
        public List<Butcher.BlockScript.Nodes.Node> editorNodes = new List<Butcher.BlockScript.Nodes.Node>();

        public Butcher.BlockScript.Nodes.Node[] nodes;
        public Vector2 scroll = Vector2.zero;

        public Root() {}

        public void OnSimpleSerialize()
        {
            Butcher.BlockScript.Nodes.Node.ListToArray(ref nodes, ref editorNodes);
        }

        public void OnSimpleDeserialize()
        {
            Butcher.BlockScript.Nodes.Node.ArrayToList(ref nodes, ref editorNodes);
        }

        /// <summary>
        /// Merges the given nodes into this graph, moving each by the offset and pointing its
        /// subTree here; the passed node objects themselves are changed.
        /// </summary>
        public void AddAllNodes(Butcher.BlockScript.Nodes.Node[] nodes, int offsetX, int offsetY)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                Butcher.BlockScript.Nodes.Node node = nodes[i];
                node.x += offsetX;
                node.y += offsetY;
                editorNodes.Add(node);
                node.subTree = this;
            }
        }

        /// <summary>
        /// Spreads pins along one edge (x 0 for left, 1 for right) between 0.3 and 1.0 of the node
        /// height; e.g. two pins get y offsets 0.475 and 0.825.
        /// </summary>
        private void UpdatePins(List<Pin> pins, bool left)
        {
            float t = 1f / pins.Count;
            for (int i = 0; i < pins.Count; i++)
                pins[i].offset = new Vector2(left ? 0 : 1, 0.3f + (0.5f + i) * t * 0.7f);
        }
    }
}
