using UnityEngine;
using UnityShared.Input;

namespace Butcher.Game.UI.Menu {
    /// <summary>
    /// Options for opening the menu; flags default to false, hideout to empty.
    /// </summary>
    public class MenuData {
        // For main menu
        public bool showLevelBrowser;
        public bool switchSaveSlot;
        // For in game menu
        public bool isInGame;
        public string browserHideoutName = string.Empty;
    }
}
