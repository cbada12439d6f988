/*
 * Builds and runs a paged browser of hideout slides, each holding a group of level buttons, in two
 * modes. In MENU mode the player pages with the arrow buttons or left/right input, and the chosen
 * slide is written to save data. In INTERMISSION mode the navigation buttons are hidden, input
 * paging is off and selection leaves save data alone. Built-in hideouts are added through
 * AddHideout before Initialize records userContentStartIndex. Every slide past that index is user
 * content, which RefreshBrowser tears down and rebuilds from local packages and subscribed Steam
 * Workshop items. A dictionary of display parameters, keyed by package Id and level name, must
 * stay in step with the slides list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Butcher.Game.Level;
using SteamworksWrapper;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Menu;
using UnityShared.Input;

namespace Butcher.Game.UI.Menu {

    public class LevelBrowser : Selectable {

        /// <summary>
        /// Per-level data shown on a button. The copy cached in levelDisplayParameters has
        /// hideoutName replaced by the hideout's display name in AddHideout.
        /// </summary>
        public struct LevelDisplayParameters {
            public string hideoutName;
            public string levelCaption;
            public string levelName;
            public bool canSpeedrun;
        }

        public enum Mode {
            INTERMISSION,
            MENU,
        }

        /// <summary>
        /// Everything HideoutSlide.Setup needs to build one slide. User content slides get a grey
        /// completedColor and alwaysCompleted set, and connectedItem stays null for local packages.
        /// </summary>
        public class HideoutConfig {
            public bool alwaysCompleted;
            public Steam.WorkshopItem connectedItem;
            public string hideoutName = string.Empty;
            public string hideoutDisplayName = string.Empty;
            public IGamePackage package = GamePackage.baseGame;
            public Color completedColor = new Color32(78, 56, 36, 255);
            public LevelDisplayParameters[] levels = new LevelDisplayParameters[0];
        }

        [SerializeField]
        private Transform slideContainer;

        [SerializeField]
        private HideoutSlide slidePrefab;

        [SerializeField]
        private Selectable nextButton;

        [SerializeField]
        private Selectable prevButton;

        [SerializeField]
        private Selectable exitButton;

        [SerializeField]
        private Text skulls;

        /// <summary>
        /// Taken from the parent SubMenu in Initialize; while it is null, no menu sounds play.
        /// </summary>
        private SubMenu.Style parentMenuStyle;
        private SubMenu parentSubMenu;
        /// <summary>
        /// Indices below userContentStartIndex hold built-in hideouts; the rest are destroyed and
        /// rebuilt by RefreshBrowser.
        /// </summary>
        private List<HideoutSlide> slides = new List<HideoutSlide>();
        /// <summary>
        /// Keyed by package Id, a slash and the level name, the same key GetLevelDisplayParameters
        /// builds for its lookup.
        /// </summary>
        private Dictionary<string, LevelDisplayParameters> levelDisplayParameters = new Dictionary<string, LevelDisplayParameters>();
        /// <summary>
        /// Stays -1 until the first hideout is added; after that it is the index of the one active
        /// slide.
        /// </summary>
        private int selected = -1;
        private Mode mode;
        public Action<IGamePackage, string, string, bool> onLevelChoose;

        /// <summary>
        /// Number of slides present when Initialize ran, and the first index treated as user
        /// content.
        /// </summary>
        private int userContentStartIndex;

        /// <summary>
        /// On a miss, the names come back empty.
        /// </summary>
        public LevelDisplayParameters GetLevelDisplayParameters(IGamePackage package, string level) {
            // On a miss, levelCaption stays null and canSpeedrun stays false.
            LevelDisplayParameters result = new LevelDisplayParameters();
            result.hideoutName = string.Empty;
            result.levelName = string.Empty;
            LevelDisplayParameters cached;
            if (levelDisplayParameters.TryGetValue(package.Id + "/" + level, out cached)) {
                return cached;
            }
            return result;
        }

        public override void Select() {
            // base.Select is skipped when there is no EventSystem to take the selection.
            if (EventSystem.current != null) {
                base.Select();
            }
            // In menu mode, focus moves on to the current slide's first button, so navigation
            // starts inside the slide rather than on the browser itself.
            if (mode == Mode.MENU && selected >= 0) {
                slides[selected].SelectFirstButton();
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            // Refreshed on every enable, so the count includes skulls gained since the browser was
            // last shown.
            skulls.text = "SKULLS: " + SaveGame.saveData.GetSkullsAmount() + "/" + SkullTrophies.maxSkulls;
        }

        protected override void OnDisable() {
            base.OnDisable();
        }

        public void PrepareSlide() {
            if (mode == Mode.MENU) {
                // An empty browserHideout means no slide has been chosen in the menu yet, so the
                // hideout currently in progress is used instead.
                if (SaveGame.saveData.browserHideout == string.Empty) {
                    SaveGame.saveData.browserHideout = SaveGame.saveData.currentHideout;
                }
                RefreshBrowser();
            }
        }

        /// <summary>
        /// Order matters: cached parameters and slide objects are purged first, then local packages
        /// and then workshop items are appended. Paging order is therefore built-ins, local
        /// packages, workshop items.
        /// </summary>
        private void RefreshBrowser() {
            // remove old user content slides
            PurgeUserContentSlides();
            // Update other content slides
            UpdateUserContent();
            UpdateSteamWorkshopContent();
            // Select recent level
            int browserIndex = slides.FindIndex(slide => slide.HideoutName == SaveGame.saveData.browserHideout);
            if (browserIndex == -1) {
                browserIndex = 0;
            }

            Select(browserIndex);
        }

        public void SetMode(Mode m) {
            // The exit and arrow buttons show only in menu mode; in intermission mode they are
            // hidden.
            bool menu = m == Mode.MENU;
            exitButton.gameObject.SetActive(menu);
            nextButton.gameObject.SetActive(menu);
            prevButton.gameObject.SetActive(menu);
            mode = m;
        }

        public void StartLevel(Difficulty difficulty, IGamePackage package, string hideout, string level) {
            SaveGame.Save();
            SaveGame.SetSaveContext(SaveContextMode.LEVEL_BROWSER); // set save context after saving prev context to not skip saving stuff everywhere
            SaveGame.saveData.storyDifficulty = difficulty;
            SaveGame.saveData.currentHideout = hideout;
            // The package's Name is stored here, not its Id.
            SaveGame.saveData.currentPackage = package.Name;
            GameManager.Instance.ResetCountingTime();
            GameManager.Instance.StartGameNoLevelBrowser(package, level);
        }

        public void StartSpeedrun(string hideout, string level) {
            SaveGame.Save();
            SaveGame.SetSaveContext(SaveContextMode.LEVEL_BROWSER); // set save context after saving prev context to not skip saving stuff everywhere
            // A speedrun always runs on HARD with no package recorded, whatever difficulty was
            // chosen before.
            SaveGame.saveData.storyDifficulty = Difficulty.HARD;
            SaveGame.saveData.currentHideout = hideout;
            SaveGame.saveData.currentPackage = string.Empty;
            GameManager.Instance.ResetCountingTime();
            GameManager.Instance.StartSpeedrun(level);
        }

        public bool NextLevel(string levelName) {
            // Takes the first slide, built-in or user content, that holds the level. It selects
            // that slide and blinks the level; if no slide holds it, nothing changes and false is
            // returned.
            int completedSlide = slides.FindIndex(hs => hs.ContainsLevel(levelName));
            if (completedSlide >= 0) {
                Select(completedSlide);
                HideoutSlide slide = slides[completedSlide];
                slide.BlinkLevel(levelName);
                return true;
            }

            return false;
        }

        public void AddHideout(HideoutConfig config) {
            AddHideout(config, slides);
        }

        /// <summary>
        /// Instantiates a slide under slideContainer and caches the parameters of each of its
        /// levels. It appends the slide to the given list: the field for built-ins, or a temporary
        /// list when BuildPackage builds user content.
        /// </summary>
        private void AddHideout(HideoutConfig config, List<HideoutSlide> slides) {
            HideoutSlide hs = Instantiate(slidePrefab) as HideoutSlide;
            hs.transform.SetParent(slideContainer, false);
            hs.Setup(this, config);
            
            for (int i = 0; i < config.levels.Length; i++) {
                LevelDisplayParameters param = config.levels[i];
                param.hideoutName = config.hideoutDisplayName;
                // Dictionary.Add throws ArgumentException if the key is already present, so a
                // slide's levels must be purged from the cache by PurgeSlideCache before the slide
                // is rebuilt.
                levelDisplayParameters.Add(config.package.Id + "/" + config.levels[i].levelName, param);
            }
            // Only the very first hideout ever added is shown and selected. Its index is the count
            // of the list passed in.
            if (selected == -1) {
                selected = slides.Count;
                hs.gameObject.SetActive(true);
            } else {
                hs.gameObject.SetActive(false);
            }
            slides.Add(hs);
        }

        private void UpdateUserContent() {
            GamePackageCategory userContent = GamePackageCategory.userContent;
            // PurgeUserContentSlides destroyed these slides but left them in the list; this trims
            // the list back to the built-ins.
            int slidesToRemove = slides.Count - userContentStartIndex;
            if (slidesToRemove > 0) {
                slides.RemoveRange(userContentStartIndex, slidesToRemove);
            }
            userContent.RefreshPackages();
            GamePackage[] pkgs = userContent.GetPackages();
            List<LevelDisplayParameters> tmpFiles = new List<LevelDisplayParameters>();
            List<HideoutSlide> tmpSlides = new List<HideoutSlide>();
            for (int i = 0; i < pkgs.Length; i++) {
                GamePackage pkg = pkgs[i];
                // BuildPackage clears tmpSlides first, so each AddRange appends only the slides of
                // this package.
                BuildPackage(tmpSlides, tmpFiles, pkg, pkg.Name, null);
                slides.AddRange(tmpSlides);
            }
        }

        private void UpdateSteamWorkshopContent() {
            if (!Steam.IsInitialized) {
                return;
            }
            Steam.WorkshopItem[] items = Steam.UGC.GetSubscribedItems();
            List<LevelDisplayParameters> tmpFiles = new List<LevelDisplayParameters>();
            List<HideoutSlide> tmpSlides = new List<HideoutSlide>();
            for (int i = 0; i < items.Length; i++) {
                Steam.WorkshopItem item = items[i];
                Steam.WorkshopItemState state = item.GetState();
                // Install info is refreshed only for items flagged Installed. Every item is still
                // passed on to be built.
                if ((state & Steam.WorkshopItemState.Installed) > 0) {
                    item.RefreshInstallInfo();
                }
                
                BuildSteamWorkshopItemPackage(tmpSlides, tmpFiles, item);
                slides.AddRange(tmpSlides);

                // Restarts the frame rate measurement after each item, so the time spent reading
                // its folder does not count toward a low frame rate period.
                LowFPSWarning.Instance.ResetCounter();
            }
        }

        private void PurgeUserContentSlides() {
            // Removes each slide's cached parameters before destroying it. Unity's Destroy takes
            // effect at the end of the frame, and the list itself is trimmed later in
            // UpdateUserContent.
            for (int i = userContentStartIndex; i < slides.Count; i++) {
                HideoutSlide slide = slides[i];
                PurgeSlideCache(slide);
                Destroy(slide.gameObject);
            }
        }

        public void UpdateSteamWorkshopItem(Steam.WorkshopItem item) {
            // Defers the full rebuild to the end of the frame instead of running it inside this
            // call.
            StartCoroutine(RefreshBrowserDelayed());
        }

        private IEnumerator RefreshBrowserDelayed() {
            yield return new WaitForEndOfFrame();
            RefreshBrowser();
        }

        public void BuildSteamWorkshopItemPackage(List<HideoutSlide> tmpSlides, List<LevelDisplayParameters> tmpFiles, Steam.WorkshopItem item) {
            Steam.WorkshopItemInfo info;
            try {
                // If item.xml is missing or cannot be parsed, the title is built from the file ID,
                // so the item still gets a slide.
                info = Steam.WorkshopItemInfo.FromXML(File.ReadAllText(Path.Combine(item.GetFolder(), "item.xml")));
            } catch (Exception) {
                info = new Steam.WorkshopItemInfo();
                info.title = "Workshop Item " + item.GetFileID();
            }
            // For example, file ID 12345 gives the key steam_12345 and hideout names
            // steam_12345_0, steam_12345_1 and so on.
            string hideoutKey = "steam_" + item.GetFileID().ToString();
            ExternalGamePackage pkg = new ExternalGamePackage(info.title, hideoutKey, item.GetFolder());
            BuildPackage(tmpSlides, tmpFiles, pkg, hideoutKey, item);
        }

        /// <summary>
        /// Turns the .blv files in a package's Levels folder into slides of up to four levels each
        /// and puts them in tmpSlides. tmpFiles gathers the levels of the slide being filled and is
        /// left empty on return.
        /// </summary>
        private void BuildPackage(List<HideoutSlide> tmpSlides, List<LevelDisplayParameters> tmpFiles, IGamePackage package, string hideoutKey, Steam.WorkshopItem item) {
            string levelFolder = package.GetPackagePath("Levels");
            tmpSlides.Clear();
            string[] levelsInItem = Directory.Exists(levelFolder) ? Directory.GetFiles(levelFolder, "*.blv") : new string[0];
            // Sorting gives the same level order on every refresh.
            Array.Sort(levelsInItem);
            int id = 0;
            string hideoutName = hideoutKey + "_" + id;
            // A package with no levels, or with no Levels folder, still gets one empty slide.
            if (levelsInItem.Length == 0) {
                AddHideout(new HideoutConfig {
                    completedColor = new Color(0.5f, 0.5f, 0.5f),
                    hideoutName = hideoutName,
                    hideoutDisplayName = package.Name,
                    levels = new LevelDisplayParameters[0],
                    package = package,
                    alwaysCompleted = true,
                    connectedItem = item,
                }, tmpSlides);
            } else {
                for (int i = 0; i < levelsInItem.Length; i++) {
                    string levelPath = levelsInItem[i];
                    string levelName = Path.GetFileNameWithoutExtension(levelPath);
                    tmpFiles.Add(new LevelDisplayParameters {
                        canSpeedrun = false,
                        hideoutName = hideoutName,
                        levelCaption = levelName,
                        levelName = levelName,
                    });
                    // Closes a slide after every fourth level and after the last one. For example,
                    // 6 files give key_0 with files 0–3 and key_1 with files 4–5.
                    if ((i % 4 == 3) || (i == levelsInItem.Length - 1)) {
                        AddHideout(new HideoutConfig {
                            completedColor = new Color(0.5f, 0.5f, 0.5f),
                            hideoutName = hideoutName,
                            hideoutDisplayName = package.Name,
                            levels = tmpFiles.ToArray(),
                            package = package,
                            alwaysCompleted = true,
                            connectedItem = item,
                        }, tmpSlides);
                        id++;
                        hideoutName = hideoutKey + "_" + id;
                        tmpFiles.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the keys of this slide's levels; keys that are not present are skipped.
        /// </summary>
        private void PurgeSlideCache(HideoutSlide s) {
            for (int i = 0; i < s.Levels.Length; i++) {
                LevelDisplayParameters param = s.Levels[i];
                string key = s.Package.Id + "/" + param.levelName;
                if (levelDisplayParameters.ContainsKey(key)) {
                    levelDisplayParameters.Remove(key);
                }
            }
        }

        /// <summary>
        /// Must run after the built-in hideouts are added, because slides from
        /// userContentStartIndex on are destroyed on every refresh.
        /// </summary>
        public void Initialize() {
            AttachStandardEvents(nextButton);
            AttachStandardEvents(prevButton);
            AttachStandardEvents(exitButton);
            parentSubMenu = GetComponentInParent<SubMenu>();
            if (parentSubMenu != null) {
                parentMenuStyle = parentSubMenu.CurrentStyle;
            } else {
                parentMenuStyle = null;
            }
            userContentStartIndex = slides.Count;
        }

        void Update() {
            if (mode == Mode.MENU) {
                // Left and right input page through slides only in menu mode.
                if ((GameInput.IsConsecutivePressed(GameInput.menuLeft, 0.8f))) {
                    Prev();
                }
                if ((GameInput.IsConsecutivePressed(GameInput.menuRight, 0.8f))) {
                    Next();
                }
            }
        }

        public void Back() {
            if (parentSubMenu != null) {
                Action back = parentSubMenu.GetAction("back");
                // Looks up the parent menu's "back" action and calls it; without a parent SubMenu,
                // nothing happens.
                back();
            }
        }

        public void Next() {
            // Wraps around: with 5 slides, Next from index 4 goes to 0.
            Select((selected+1) % slides.Count);
            LowFPSWarning.Instance.ResetCounter();
        }

        public void Prev() {
            // Adding slides.Count keeps the operand non-negative: Prev from 0 with 5 slides gives
            // (0 + 5 - 1) % 5 = 4.
            Select((selected + slides.Count - 1) % slides.Count);
            LowFPSWarning.Instance.ResetCounter();
        }

        public void Select(int index) {
            // Out-of-range indices are ignored and the current slide stays shown. This includes -1
            // from a failed FindIndex in Select(string).
            if ((index < 0) || (index >= slides.Count)) {
                return;
            }
            // Exactly one slide is active at a time: the previous one is hidden before the new one
            // is shown.
            if (selected >= 0 && selected < slides.Count) {
                slides[selected].gameObject.SetActive(false);
            }
            slides[index].gameObject.SetActive(true);
            if (mode == Mode.MENU) {
                // Stored in save data, so PrepareSlide reopens the menu on this hideout.
                SaveGame.saveData.browserHideout = slides[index].HideoutName;
                slides[index].SelectFirstButton();
            }

            selected = index;
        }

        public void Select(string hideoutName) {
            Select(slides.FindIndex(hs => hs.HideoutName == hideoutName));
        }

        public void AttachStandardEvents(UIBehaviour element) {
            Selectable c = element.GetComponent<Selectable>();
            // Elements lacking either a Selectable or MenuEventTriggers get no handlers.
            if (c == null) {
                return;
            }
            MenuEventTriggers et = element.GetComponent<MenuEventTriggers>();
            if (et == null) {
                return;
            }

            // Submit and pointer click share the action sound. Each closure captures the same
            // Selectable.
            et.onSubmit += StandardOnSubmit(c);
            et.onPointerClick += StandardOnSubmit(c);
            et.onSelect += StandardOnSelect(c);
            et.onPointerEnter += StandardOnPointerEnter(c);
        }

        private Action<BaseEventData> StandardOnSubmit(Selectable s) {
            return delegate(BaseEventData obj) {
                // Sounds play only in menu mode, and only when Initialize found a parent SubMenu.
                if (parentMenuStyle != null && mode == Mode.MENU) {
                    SubMenu.PlayMenuSound(parentMenuStyle.actionSound);
                }
            };
        }

        private Action<BaseEventData> StandardOnSelect(Selectable s) {
            return delegate(BaseEventData obj) {
                if (parentMenuStyle != null && mode == Mode.MENU) {
                    SubMenu.PlayMenuSound(parentMenuStyle.hoverSound);
                }
            };
        }

        private Action<BaseEventData> StandardOnPointerEnter(Selectable s) {
            return delegate(BaseEventData obj) {
                // Pointer hover moves the UI selection to this element.
                s.Select();
            };
        }
    }

}
