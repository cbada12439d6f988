/*
 * Matches key combinations by storing the key groups of KeyCombinationEntry objects in a tree with
 * one node per key, so groups that share leading keys share nodes. Build fills the tree from the
 * root made by CreateCombinations and gives each entry a KeyCombinationState on the node of its
 * last key; Poll on that root walks the tree and updates each state's Value. A state's level is
 * the number of keys before its last one, and through GameInput.usedCodesInFrame a state that
 * claims a code keeps states of lower level polled after it in the same call from reporting that
 * code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityShared.Input {
    public class KeyCombinationEntry {
        public KeyCombinationState state;
        public GameKeyGroup group;
        public KeyPollMode pollMode;
        public float deadZone = 0.2f;
        public KeyCombinationEntry() {}
        public KeyCombinationEntry(GameKeyGroup group) { this.group = group; }
    }
    public class KeyCombinationState {
        public GameKeyCode code;
        /// <summary>
        /// Keys before this one in its group: 0 for a single key, 1 for a two-key group.
        /// </summary>
        byte level;
        float deadZone;
        KeyPollMode pollMode;
        float value;
        bool oldState;
        public KeyCombinationState(KeyPollMode mode, float deadZone, GameKeyCode code, byte level) {
            this.pollMode = mode;
            this.deadZone = deadZone;
            this.code = code;
            this.level = level;
        }
        /// <summary>
        /// held is false once a key earlier in the group is released, which reads this code as 0,
        /// ending IS_PRESSED and firing IS_UP. Returns true when the code is past the dead zone,
        /// after writing this level to usedCodesInFrame.
        /// </summary>
        public bool Poll(bool held) {
            int codeInt = (int)code;
            value = 0;
            // A state of higher level already claimed this code in this poll, so this one reports
            // 0 and keeps oldState; equal levels do not block each other.
            if (GameInput.usedCodesInFrame[codeInt] > level)
                return false;
            float up = held ? GameInput.GetAxisValue(code) : 0;
            bool state = Mathf.Abs(up) >= deadZone;
            switch(pollMode) {
            case KeyPollMode.IS_DOWN:
                if (state && !oldState) value = 1;
                break;
            case KeyPollMode.IS_UP:
                if (!state && oldState) value = 1;
                break;
            case KeyPollMode.IS_PRESSED:
                value = up;
                break;
            }
            oldState = state;
            if (state) {
                GameInput.usedCodesInFrame[codeInt] = level;
                return true;
            }
            return false;
        }
        public void Reset() {
            value = 0;
        }
        public float Value { get { return value; } }
        /// <summary>
        /// Edge modes set Value to 1 only for the poll that sees the edge; IS_PRESSED holds the raw
        /// magnitude.
        /// </summary>
        public bool IsPressed { get { return value >= deadZone; } }
    }
    public class KeyCombination {
        List<KeyCombination> children = new List<KeyCombination>();
        Dictionary<GameKeyCode, KeyCombination> childrenMap = new Dictionary<GameKeyCode, KeyCombination>();
        List<KeyCombinationState> allStates;
        List<KeyCombinationState> states;
        GameKeyCode code;
        float deadZone = GameInput.deadZone;
        KeyCombination() {
        }
        public static KeyCombination CreateCombinations() {
            return new KeyCombination() { allStates = new List<KeyCombinationState>(), states = new List<KeyCombinationState>() };
        }
        /// <summary>
        /// Child nodes are created without allStates, so Build and Reset work only on the root.
        /// </summary>
        public void Build(params KeyCombinationEntry[] entries) {
            this.children.Clear();
            this.childrenMap.Clear();
            // Longest groups are inserted first; Array.Sort does not keep the order of groups of
            // equal length.
            Array.Sort(entries, EntryComparer);
            for(var i = 0; i < entries.Length; i++) {
                var e = entries[i];
                KeyCombination leaf = null;
                if (e.group.keyCodes.Length == 0)
                    continue;
                byte level = 0;
                Add(e, 0, ref leaf, ref level);
                if (leaf != null) {
                    var state = new KeyCombinationState(e.pollMode, e.deadZone, leaf.code, level);
                    allStates.Add(state);
                    leaf.states.Add(state);
                    e.state = state;
                } else
                    e.state = new KeyCombinationState(e.pollMode, GameInput.deadZone, GameKeyCode.None, level);
            }
        }
        static int EntryComparer(KeyCombinationEntry a, KeyCombinationEntry b) {
            return b.group.keyCodes.Length.CompareTo(a.group.keyCodes.Length);
        }
        /// <summary>
        /// Walks or creates one node per key of the group; level ends as the group length minus one
        /// and leaf as the node of the last key.
        /// </summary>
        void Add(KeyCombinationEntry entry, int pos, ref KeyCombination leaf, ref byte level) {
            var group = entry.group;
            var code = group.keyCodes[pos];
            KeyCombination child;
            if (!childrenMap.TryGetValue(code, out child)) {
                child = new KeyCombination() { code = code, states = new List<KeyCombinationState>() };
                childrenMap[code] = child;
                children.Add(child);
            }
            // A node shared by several entries keeps the largest of their dead zones, which
            // PollNode uses to decide whether the node's key is held.
            child.deadZone = Mathf.Max(child.deadZone, entry.deadZone);
            if (pos == group.keyCodes.Length - 1) {
                leaf = child;
                return;
            }
            level++;
            child.Add(entry, pos + 1, ref leaf, ref level);
        }
        public void Reset() {
            for(var j = 0; j < allStates.Count; j++) {
                KeyCombinationState st = allStates[j];
                st.Reset();
                GameInput.usedCodesInFrame[(int)st.code] = 0;
            }
        }
        public bool Poll() {
            Reset();
            return PollNode(true);
        }
        /// <summary>
        /// Children are visited in insertion order and a child's subtree before its own states, so
        /// which of two states sharing a code claims it first follows the order entries were added.
        /// </summary>
        bool PollNode(bool held) {
            bool newInput = false;
            var ci = children.Count;
            for(var i = 0; i < ci; i++) {
                var child = children[i];
                // A child's subtree is walked every frame but counts as held only while its own key
                // is held past its dead zone, so letting go of a modifier first releases its keys.
                if (!child.IsLeaf && child.PollNode(held && GameInput.IsPressed(child.code, child.deadZone)))
                {
                    newInput = true;
                }
                var cs = child.states.Count;
                 
                for(var j = 0; j < cs; j++) {
                    KeyCombinationState state = child.states[j];
                    if (state.Poll(held)) {
                        newInput = true;
                    }
                }
            }
            return newInput;
        }
        public bool IsRoot {
            get { return code == GameKeyCode.None; }
        }
        public bool IsLeaf {
            get { return children.Count == 0; }
        }
    }
}
