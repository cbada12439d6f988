/*
 * Node with one output pin, tied to a level spawner by GUID and to a component string.
 * UpdateSpawnerState looks the spawner up through LevelManager and deletes the node when it is
 * gone. The editor view draws the spawner's name and the component in green.
 */
using System;
using Butcher.Game.Level;
using Butcher.InGameEditor;
using UnityEngine;

namespace Butcher.BlockScript.Nodes
{
    [Serializable]
    public abstract class SingleConnection : Node
    {
        /// <summary>
        /// The GUID is the serialized link to the spawner. foundSpawner only caches the lookup and
        /// must be filled by UpdateSpawnerState before OnGUI reads its name.
        /// </summary>
        public Guid spawnerGuid;
        [NonSerialized]
        private Spawner foundSpawner;

        public string component = string.Empty;
        public Pin output;

        public SingleConnection() { /* no-arg constructor for serializer */ }

        public SingleConnection(Guid guid, string component)
        {
            // The output pin sits at the middle of the node's right edge.
            output = new Pin(this);
            output.offset = new Vector2(1.0f, 0.5f);

            width = 200;
            height = 100;
            this.component = component;

            this.spawnerGuid = guid;
        }

        public void UpdateSpawnerState()
        {
            foundSpawner = LevelManager.Instance.FindSpawnerByGuid(spawnerGuid);
            if (foundSpawner == null)
                DeleteMe();
        }

        /// <summary>
        /// Returns this node so the call can be chained after construction.
        /// </summary>
        public SingleConnection ConnectTo(Pin outputPin)
        {
            output.targets.Add(outputPin);
            return this;
        }

        public override Pin[] GetOutputPins()
        {
            if (output != null)
                return new [] {output};
            return base.GetOutputPins();
        }

        // editor
        public override void OnGUI(BlockScriptEditor editor)
        {
            CommonGUI.PushColor(Color.green);

            BeginGUI(editor);
            output.OnGUI(editor);

            GUILayout.Label(foundSpawner.name);
            GUILayout.Label(component);

            EndGUI(editor);
            output.OnTopGUI(editor);

            CommonGUI.PopColor();
        }

        /// <summary>
        /// Also drops the output pin's links on both ends.
        /// </summary>
        protected override void DeleteMe()
        {
            base.DeleteMe();
            output.Disconnect();
        }
    }
}
