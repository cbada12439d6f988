/*
 * Shows one save slot on the menu and switches to it when it is submitted or clicked. OnEnable
 * reads the slot's save, if one exists, to show skulls, difficulty and percent completed, and
 * marks the slot currently in use. Submitting saves the current slot, loads the chosen one, saves
 * it and reloads the menu.
 */
using Butcher.Game.Level;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UnityShared.IO;
using UnityShared.Menu;

namespace Butcher.Game.UI.Menu {
    public class SaveButton : MonoBehaviour {

        [SerializeField]
        private GameObject empty;

        [SerializeField]
        private GameObject loaded;

        [SerializeField]
        private GameObject selected;

        [SerializeField]
        private Text completed;

        [SerializeField]
        private Text difficulty;

        [SerializeField]
        private Text skulls;

        [SerializeField]
        private Text saveName;

        /// <summary>
        /// While this is -1, OnEnable leaves the button untouched.
        /// </summary>
        public int slot = -1;

        public int maxLevels = 22;

        void Awake() {
            MenuEventTriggers et = GetComponent<MenuEventTriggers>();
            et.onSubmit += OnSubmit;
            et.onPointerClick += OnSubmit;
        }

        private void OnSubmit(BaseEventData obj) {
            // The slot in use is saved before the switch; the newly loaded slot is then saved
            // again under the new slot setting.
            SaveGame.Save();
            Config.currentSaveSlot.Value = slot;
            SaveGame.SetSlot(slot);
            SaveGame.Load();
            SaveGame.Save();
            GameManager.Instance.ReloadMenu();
        }

        void OnEnable() {
            if (slot < 0) {
                return;
            }
            // Slots are indexed from 0 but shown from 1.
            saveName.text = "SAVE " + (slot + 1);
            selected.SetActive(slot == Config.currentSaveSlot.Value);
            if (SaveGame.Exists(slot)) {
                empty.SetActive(false);
                loaded.SetActive(true);
                PrepareSaveView(SaveGame.Load(slot));
            } else {
                empty.SetActive(true);
                loaded.SetActive(false);
            }
        }

        private void PrepareSaveView(XMLSaveData data) {
            skulls.text = data.GetSkullsAmount() + "/" + SkullTrophies.maxSkulls;
            difficulty.text = SaveGame.DifficultyToString(data.storyDifficulty);
            completed.text = CountCompleted(data);
        }

        private string CountCompleted(XMLSaveData data) {
            if (data.isGameCompleted) {
                return "100%";
            } else {
                // Integer division truncates: 7 of 22 levels gives 700 / 22 = 31%. A completed
                // game shows 100% whatever the count.
                return (data.CountCompletedLevels() * 100 / maxLevels).ToString() + "%";
            }
        }

    }
}
