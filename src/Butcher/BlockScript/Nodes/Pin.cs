/*
 * Models a connection point on a block-script node and the links between such points. Each pin
 * keeps a list of the pins feeding it and a list of the pins it feeds, and the connect and
 * disconnect methods here edit both ends so the two lists stay mirrored. The lists are not
 * serialized: the text serializer calls OnSimpleSerialize to copy them into arrays before writing,
 * and OnSimpleDeserialize to rebuild them after references are resolved. In the editor, OnGUI
 * handles clicks and hovering on the pin itself, and OnTopGUI draws one arrowed line per target,
 * either as a single curve or as a detour routed around the nodes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityShared.Common;

namespace Butcher.BlockScript.Nodes
{
    [Serializable]
    public class Pin
    {
        /// <summary>
        /// Shared by all pins; OnTopGUI calls SetPass on it, so it has to be assigned before any
        /// connection is drawn.
        /// </summary>
        [NonSerialized]
        public static Material lineMaterial = null;

        public string name = string.Empty;
        [NonSerialized]
        public List<Pin> targets = new List<Pin>();
        [NonSerialized]
        public List<Pin> sources = new List<Pin>();
        public Node parentNode;
        public bool isInput;
        /// <summary>
        /// Snapshots of sources and targets used only for serialization; OnSimpleDeserialize copies
        /// them back into the lists and then sets them to null.
        /// </summary>
        public Pin[] savedSources;
        public Pin[] savedTargets;
        /// <summary>
        /// Fraction of the parent node's width and height, so (1, 0.5) sits at the middle of the
        /// node's right edge.
        /// </summary>
        public Vector2 offset; // 0..1

        public Pin() { }

        public Pin(Node parentNode)
        {
            this.parentNode = parentNode;
        }

        public void OnSimpleSerialize()
        {
            savedSources = sources.ToArray();
            savedTargets = targets.ToArray();
        }

        public void OnSimpleDeserialize()
        {
            DeserializeArray(ref savedSources, sources);
            DeserializeArray(ref savedTargets, targets);
        }

        /// <summary>
        /// Replaces the list contents with the saved array, leaving the list empty when the array
        /// is null, and then drops the array, so a second call without a new load yields empty
        /// lists.
        /// </summary>
        private void DeserializeArray(ref Pin[] saved, List<Pin> target)
        {
            target.Clear();
            if (saved != null)
                target.AddRange(saved);
            saved = null;
        }

        /// <summary>
        /// Node origin plus the offset scaled by node size; e.g. a node at (100, 50) sized 200 by
        /// 100 with offset (1, 0.5) gives (300, 100). Without a parent the raw offset is returned.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                if (parentNode == null)
                    return offset;

                return new Vector2(parentNode.x, parentNode.y) + new Vector2(offset.x * parentNode.width, offset.y * parentNode.height);
            }
        }

        /// <summary>
        /// The same scaled offset, measured from the node origin; zero when there is no parent.
        /// </summary>
        public Vector2 RelativePosition
        {
            get
            {
                if (parentNode != null)
                    return new Vector2(offset.x * parentNode.width, offset.y * parentNode.height);
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Acts as a toggle: linking to an input pin that already lists this pin as a source
        /// removes that link instead. Pins that are not inputs are ignored.
        /// </summary>
        public void ConnectToInput(Pin other)
        {
            if (!other.isInput)
                return;

            if (other.sources.IndexOf(this) >= 0)
                other.DisconnectFrom(this);
            else
            {
                targets.Add(other);
                other.sources.Add(this);
            }
        }

        /// <summary>
        /// Mirror of ConnectToInput for an output pin: this pin gains it as a source, or the
        /// existing link is removed.
        /// </summary>
        public void ConnectToOutput(Pin other)
        {
            if (other.isInput)
                return;

            if (other.targets.IndexOf(this) >= 0)
                other.DisconnectFrom(this);
            else
            {
                sources.Add(other);
                other.targets.Add(this);
            }
        }

        public void DisconnectFrom(Pin other)
        {
            if (other == null)
                return;

            RemoveFromConnections(targets, other);
            RemoveFromConnections(sources, other);
        }

        /// <summary>
        /// Removes the back-link from the other pin's opposite list, then the forward link here;
        /// DisconnectFrom runs this for both lists, so a link in either direction is cleared.
        /// </summary>
        private void RemoveFromConnections(List<Pin> connections, Pin other)
        {
            if (connections == sources)
                other.targets.Remove(this);
            else
                other.sources.Remove(this);

            connections.Remove(other);
        }

        /// <summary>
        /// Detaches this pin from every neighbour in both directions, then empties its own lists.
        /// </summary>
        public void Disconnect()
        {
            for (int i = 0; i < sources.Count; i++)
                sources[i].targets.Remove(this);
            sources.Clear();

            for (int i = 0; i < targets.Count; i++)
                targets[i].sources.Remove(this);
            targets.Clear();
        }

        /// <summary>
        /// A click finishes a pending connection if the editor is in a connect mode. Otherwise a
        /// left click starts one in the direction this pin allows (an input looks for an output, an
        /// output for an input), and a right click removes all of this pin's links.
        /// </summary>
        public void OnGUI(BlockScriptEditor editor)
        {
            Rect rect = GetRect();
            if (GUI.Button(rect, string.Empty))
            {
                if (editor.pinConnectMode == PinConnectMode.CONNECT_TO_INPUT)
                    editor.FinishConnectingToInput(this);
                else if (editor.pinConnectMode == PinConnectMode.CONNECT_TO_OUTPUT)
                    editor.FinishConnectingToOutput(this);
                else if (Event.current.button == 0)
                {
                    if (isInput)
                        editor.StartConnectingToOutput(this);
                    else
                        editor.StartConnectingToInput(this);
                }
                else if (Event.current.button == 1)
                    Disconnect();
            }

            // The hover check is separate from the click, so the connect cursor and the node's
            // isPinHovered flag are set on every GUI pass while the mouse is over the pin.
            if (rect.Contains(Event.current.mousePosition))
            {
                Cursor.SetCursor(editor.cursorConnect, new Vector2(16, 16), CursorMode.Auto);
                if (parentNode != null)
                    parentNode.isPinHovered = true;
            }
        }

        /// <summary>
        /// Only outgoing links are drawn here, so each connection is drawn once, by its source pin.
        /// </summary>
        public void OnTopGUI(BlockScriptEditor editor)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                Pin target = targets[i];

                lineMaterial.SetPass(0);
                GL.PushMatrix();
                {
                    GL.Color(new Color(0.5f, 0.5f, 0.5f));

                    Vector2 p0 = Position + new Vector2(0.5f, 0.5f);
                    Vector2 p3 = target.Position + new Vector2(0.5f, 0.5f);

                    // A target to the right gets one S-curve. A target at or left of the source,
                    // with both nodes known, is routed around the nodes.
                    if (p0.x < p3.x || parentNode == null || target.parentNode == null)
                        DrawDirectConnection(ref p0, ref p3);
                    else
                        DrawIndirectConnection(target, ref p0, ref p3);


                    // Two short strokes at the end point form the arrowhead, pointing toward
                    // increasing x.
                    GL.Begin(GL.LINES);
                    GL.Vertex3(p3.x, p3.y, 0);
                    GL.Vertex3(p3.x - 5, p3.y - 5, 0);
                    GL.Vertex3(p3.x, p3.y - 1, 0);
                    GL.Vertex3(p3.x - 5, p3.y + 4, 0);
                    GL.End();
                }
                GL.PopMatrix();
            }
        }

        private void DrawDirectConnection(ref Vector2 p0, ref Vector2 p3)
        {
            // Control points sit 1.5 times a width, capped at 64, horizontally out from each end.
            // E.g. from (0,0) to (100,40), half the Manhattan distance is 70, capped to 64, giving
            // controls at (96,0) and (4,40).
            float width = Mathf.Min(64.0f, (Mathf.Abs(p3.x - p0.x) + Mathf.Abs(p3.y - p0.y)) * 0.5f);
            Vector2 p1 = p0 + new Vector2(width * 1.5f, 0);
            Vector2 p2 = p3 + new Vector2(-width * 1.5f, 0);
            BezierCurve(ref p0, ref p1, ref p2, ref p3);
        }

        /// <summary>
        /// Route for a backward link: step 32 right of the source, turn up or down past the source
        /// node, run across to the target side, and curve into a point 32 left of the end point p1.
        /// </summary>
        private void DrawIndirectConnection(Pin target, ref Vector2 p0, ref Vector2 p1)
        {
            Vector2 rp0 = RelativePosition;
            Vector2 rp1 = target.RelativePosition;
            // True when the source node's vertical centre has a smaller y than the target's.
            bool up = parentNode.y + parentNode.height * 0.5f < target.parentNode.y + target.parentNode.height * 0.5f;
            // Half the vertical gap between the nodes, negative when they overlap vertically.
            // Nodes within 32 of each other get at least 32 clearance; separate nodes get at most
            // 32.
            float width = Mathf.Max(parentNode.y - target.parentNode.y - target.parentNode.height, target.parentNode.y - parentNode.y - parentNode.height) * 0.5f;
            bool collides = parentNode.CollidesWith(target.parentNode, 32);
            width = collides ? Mathf.Max(width, 32) : Mathf.Min(width, 32);

            float d0, d1;
            // Vertical distance from each pin to a point width beyond the top (up) or the bottom
            // (down) of its own node.
            float up0 = -rp0.y - width;
            float down0 = parentNode.height - rp0.y + width;
            float up1 = -rp1.y - width;
            float down1 = target.parentNode.height - rp1.y + width;

            if (collides)
            {
                if (up)
                {
                    d0 = up0;
                    d1 = up1;
                }
                else
                {
                    d0 = down0;
                    d1 = down1;
                }
            }
            else
            {
                // Without a collision the source leaves toward the target's side, and the target's
                // entry side then depends on where that detour lands relative to the end point.
                d0 = p1.y - p0.y < 0 ? up0 : down0;
                d1 = (p1.y - (p0.y + d0)) < 0 ? down1 : up1;
            }

            Vector2 p2 = p0 + new Vector2(32, 0);
            Vector2 p2m = p2 + new Vector2(0, d0);
            Vector2 p3 = p1 + new Vector2(-32, 0);
            Vector2 p3m = p3 + new Vector2(0, d1);

            // When nodes collide, both turns share one y, the outermost in the chosen direction,
            // so the crossing segment clears both nodes.
            if (collides)
            {
                if (up)
                    p2m.y = p3m.y = Mathf.Min(p2m.y, p3m.y);
                else
                    p2m.y = p3m.y = Mathf.Max(p2m.y, p3m.y);
            }

            // The straight run is shortened by 32 at each end so the two curves can bend into it.
            Vector2 diffDir = (p3m - p2m).normalized;
            Vector2 pc0 = p2m + diffDir * 32;
            Vector2 pc1 = p3m - diffDir * 32;

            BezierCurve(ref p0, ref p2, ref p2m, ref pc0);
            BezierCurve(ref pc1, ref p3m, ref p3, ref p1);

            GL.Begin(GL.LINES);
            GL.Vertex3(pc0.x, pc0.y, 0);
            GL.Vertex3(pc1.x, pc1.y, 0);
            GL.End();
        }

        /// <summary>
        /// Samples MathExt.Bezier with the four points in steps of 1/division and joins the samples
        /// with segments. The loop stops before tn reaches 1, so a final segment ends exactly on
        /// p3.
        /// </summary>
        private void BezierCurve(ref Vector2 p0, ref Vector2 p1, ref Vector2 p2, ref Vector2 p3, int division = 10)
        {
            float t = 1.0f / division;
            GL.Begin(GL.LINES);
            Vector3 pp = p0;
            for (float tn = 0; tn < 1.0f; tn += t)
            {
                Vector2 v = MathExt.Bezier(p0, p1, p2, p3, tn);
                GL.Vertex3(pp.x, pp.y, 0);
                GL.Vertex3(v.x, v.y, 0);
                pp = v;
            }
            GL.Vertex3(pp.x, pp.y, 0);
            GL.Vertex3(p3.x, p3.y, 0);
            GL.End();
        }

        /// <summary>
        /// Button rect of 32 by 16 centred on the pin, in coordinates relative to the parent node.
        /// </summary>
        private Rect GetRect()
        {
            Vector2 rp = new Vector2(offset.x * parentNode.width, offset.y * parentNode.height);
            return new Rect(rp.x - 16, rp.y - 8, 32, 16);
        }
    }
}
