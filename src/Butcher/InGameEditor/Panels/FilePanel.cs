/*
 * Editor panel that chooses a package category and a package, creates packages, and saves, loads,
 * replays, deletes and filters the .blv level files in the package's "Levels" directory. Awake
 * picks the allowed categories (three inside Unity, only user content otherwise) and restores the
 * package saved in Config.editorPackage when it belongs to one of them. State forms a chain:
 * selectedCategory gives packages (RefreshPackages), then selectedPackage gives levels
 * (RefreshFileList); changing a link must refresh the links after it, in that order. DrawFileList
 * draws every widget first and applies category, package and creation changes at the end of the
 * pass. Load, replay and delete go through ShowModalQuestion, whose callbacks index levels with
 * selectedFile when confirmed.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Butcher.Game;
using UnityEngine;
using UnityShared.Common;
using Butcher.Game.Level;

namespace Butcher.InGameEditor.Panels
{
    public class FilePanel : EditorPanel
    {
        /// <summary>
        ///     File name
        /// </summary>
        private string currentName = String.Empty;

        /// <summary>
        ///     File filter
        /// </summary>
        private string filter = String.Empty;

        /// <summary>
        ///     Level list
        /// </summary>
        private string[] levels;

        /// <summary>
        ///     Currently selected file from the level list
        /// </summary>
        private int selectedFile = -1;

        /// <summary>
        /// Steam workshop upload wrapper
        /// </summary>
        private SteamWorkshopUpload steamWorkshopUpload;

        /// <summary>
        /// Each instance takes its own ID from CommonGUI's counter once, so the dropdown keeps its
        /// identity across GUI passes.
        /// </summary>
        private readonly int categoriesDropDownID = CommonGUI.GetNextContentID();

        private readonly int packagesDropDownID = CommonGUI.GetNextContentID();

        /// <summary>
        ///     File list scroll position
        /// </summary>
        private Vector2 fileListScroll = Vector2.zero;

        /// <summary>
        /// The allowed categories, fixed in Awake; the category dropdown offers only these.
        /// </summary>
        private GamePackageCategory[] categories;
        
        private GamePackageCategory selectedCategory;

        private GamePackage[] packages;

        private GamePackage selectedPackage;

        /// <summary>
        /// Text of the "New package name" field; cleared whenever the category changes.
        /// </summary>
        private string createdPackageName = string.Empty;

        public string UtilsExt { get; private set; }

        public override string ToString() {
            return "File";
        }

        protected override void DoEditorWindow() {
            DrawFileList();
        }

        private void Awake() 
        {
            // Inside Unity the base and DLC categories are offered too; otherwise only user
            // content can be edited.
            if (GameManager.IsInsideUnity())
            {
            	categories = new[]
            	{
            		GamePackageCategory.baseCategory,
            		GamePackageCategory.dlcs,
            		GamePackageCategory.userContent
            	};
            }
            else
            {
                categories = new[]
                {
                    GamePackageCategory.userContent
                };
            }

			steamWorkshopUpload = new SteamWorkshopUpload(this);

            GamePackageCategory foundCategory;
            GamePackage foundPackage;
            // Looks up the package name saved by the last save or load, returning both the package
            // and its category.
            GamePackageCategory.FindPackageAndCategory(Config.editorPackage.Value, out foundCategory, out foundPackage);

			// A match is used only if its category is allowed; for example, a saved DLC package
			// outside Unity falls back to the first category. Packages must be refreshed before
			// the package is assigned, and the file list after it.
			if (foundPackage != null && foundCategory != null && Array.IndexOf(categories, foundCategory) != -1)
			{
                selectedCategory = foundCategory;
				RefreshPackages();

                selectedPackage = foundPackage;
				RefreshFileList();
			}
			else
			{
				selectedCategory = categories[0];
				RefreshPackages();

				// An empty category yields a null package, which RefreshFileList turns into an
				// empty level list.
				selectedPackage = packages.Length > 0 ? packages[0] : null;
				RefreshFileList();
			}
        }

        private void OnEnable() {
            // Syncs the name field with the currently loaded level each time the panel is enabled.
            currentName = LevelIO.LevelName;
        }

        private void RefreshPackages()
        {
            packages = selectedCategory.GetPackages();
        }

        /// <summary>
        /// Reads the full .blv paths, reduces them to bare names, applies the filter, sorts, and
        /// clears the selection; for example, ".../Levels/cave.blv" becomes "cave".
        /// </summary>
        private void RefreshFileList() {
            // let user know that he needs to create a package first by emptying the level list...
            if (selectedPackage == null)
            {
                levels = new string[0];
                return;
            }

            try
            {
                // Throws when the package has no Levels directory; the catch below then leaves an
                // empty list and returns before the selection is reset.
                levels = GetCurrentPackageLevelList();
            }
            catch(DirectoryNotFoundException e)
            {
                Debug.LogWarning(e.Message);
                Debug.LogWarning("Package corrupted, level directory not found.");

                // eww, clear storage..
                levels = new string[0];

                return;
            }

            // filter file list...
            bool filterList = filter.Length > 0;
            if (filterList) {
                // filter the list...
                var match = new List<string>();
                // The filter is used as a regular expression against the level name, so "a.c"
                // also matches "abc". A malformed pattern is matched as plain text.
                Regex regex;
                try {
                    regex = new Regex(filter);
                } catch (ArgumentException) {
                    regex = new Regex(Regex.Escape(filter));
                }
                // Matching runs on names without the extension, so a filter such as "blv$" matches
                // only names that themselves end in "blv".
                for (int i = 0; i < levels.Length; i++) {
                    if (regex.IsMatch(Path.GetFileNameWithoutExtension(levels[i]))) {
                        match.Add(Path.GetFileNameWithoutExtension(levels[i]));
                    }
                }
                levels = match.ToArray();
            }
            else
            {
                // Without a filter, the paths are stripped to names in place.
                for (int i = 0; i < levels.Length; i++)
                {
                    levels[i] = Path.GetFileNameWithoutExtension(levels[i]);
                }
            }

            // sort levels...
            Array.Sort(levels);

            // reset selection...
            selectedFile = -1;
        }

        /// <summary>
        /// Returns full file paths; throws DirectoryNotFoundException for a missing directory
        /// rather than letting GetFiles fail.
        /// </summary>
        private string[] GetCurrentPackageLevelList()
        {
            var path = selectedPackage.GetPackagePath("Levels");
            if(!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Directory doesn't exist: " + path);
            }
            return Directory.GetFiles(path, "*.blv");
        }

        private void CreatePackage(string newPackageName)
        {
            // The package folder goes directly under the category path, with the Levels and
            // Thumbnails subfolders created after it.
            var newPackagePath = Path.Combine(selectedCategory.GetCategoryPath(), newPackageName); 

            var newLevelPath = Path.Combine(newPackagePath, "Levels");
            var newThumbnailsPath = Path.Combine(newPackagePath, "Thumbnails");

            TryCreateDirectiory(newPackagePath);
            TryCreateDirectiory(newLevelPath);
            TryCreateDirectiory(newThumbnailsPath);

            // The category's own cache is refreshed first, so the panel's list and GetPackage can
            // see the new folder.
            selectedCategory.RefreshPackages();
            RefreshPackages();

            // Selects the new package, then refreshes its (empty) level list.
            selectedPackage = selectedCategory.GetPackage(newPackageName);

            RefreshFileList();
        }

        /// <summary>
        /// Directories that already exist are left untouched; a failed creation is only logged.
        /// </summary>
        private static void TryCreateDirectiory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                if (!Directory.CreateDirectory(dir).Exists)
                {
                    Debug.LogError("Can't create " + dir);
                    return;
                }
            }
        }

        private void DrawFileList()
        {
            GUILayout.Label("Category:");

            var newCategory = CommonGUI.DropDown(categoriesDropDownID, categories, selectedCategory);

            GUILayout.Label("Package:");
            // Package controls are disabled for the base category. This scope and the one opened
            // for the Create button are both closed by the two PopEnabled calls below, so the
            // Steam menu and the create controls are covered too.
            CommonGUI.PushEnabled(selectedCategory != GamePackageCategory.baseCategory);

            var newPackage = CommonGUI.DropDown(packagesDropDownID, packages, selectedPackage);

			// The Workshop menu shows only when Steam is initialized and user content is selected,
			// and it receives the current package before drawing.
			if (SteamworksWrapper.Steam.IsInitialized && selectedCategory == GamePackageCategory.userContent)
			{
                steamWorkshopUpload.selectedPackage = selectedPackage;
                steamWorkshopUpload.DrawWorkshopMenu();
			}

            GUILayout.Space(10);
            GUILayout.Label("New package name:");
            createdPackageName = CommonGUI.AutoField(createdPackageName);
            CommonGUI.PushEnabled(createdPackageName.Length > 0);
            // Creation is only recorded here and runs at the end of DrawFileList, after every
            // widget of this pass has been drawn.
            var createPackage = false;
            if (GUILayout.Button("Create"))
            {
                createPackage = true;
            }
            CommonGUI.PopEnabled();
            CommonGUI.PopEnabled();

            GUILayout.Space(10);
            // Level controls are drawn only while a package is selected.
            if (selectedPackage != null)
            {

                if (GUILayout.Button("New level"))
                {
                    ShowModalQuestion("Any unsaved changed will be lost. Are you sure you want to create a new level?", "Yes", "No", LoadYesNewLevelCallback);
                }
                GUILayout.Space(10);
                GUILayout.Label("Current file:");
                currentName = GUILayout.TextField(currentName);

                GUILayout.BeginHorizontal();

                CommonGUI.PushEnabled(currentName.Length > 0);
                if (GUILayout.Button("Save"))
                {
                    // The name may use only letters, digits, underscores and hyphens; for example,
                    // "my level" fails on the space and shows an error. After a save, the level
                    // and package are stored in Config so that Awake can restore them.
                    if (currentName.Length > 0 && Regex.IsMatch(currentName, "^[a-zA-Z0-9_-]*$", RegexOptions.IgnoreCase)) {
                        LevelIO.SaveLevel(selectedPackage, currentName);
                        Config.editorLevel.Value = LevelIO.LevelName;
                        Config.editorPackage.Value = LevelIO.Package.Name;
                        RefreshFileList();
                    } else {
                        ShowModalError("Invalid level name");
                    }
                }
                CommonGUI.PopEnabled();

                if (GUILayout.Button("PNG"))
                {
                    LevelManager.Instance.SaveLevelToPNG();
                }

                GUILayout.EndHorizontal();

                GUILayout.Label("Filter files:");
                // get entered filter, searching the file system is slow, so only do it 1 second after entering the filter...
                string newFilter = GUILayout.TextField(filter);
                // Each change cancels the pending refresh and schedules a new one one second
                // later, so typing "cave" quickly refreshes once.
                if (newFilter != filter) {
                    filter = newFilter;
                    CancelInvoke("RefreshFileList");
                    Invoke("RefreshFileList", 1.0f);
                }

                GUILayout.Label("Levels:");
                fileListScroll = GUILayout.BeginScrollView(fileListScroll, GUILayout.Height(200.0f));

                // The toggles act as radio buttons: only selectedFile is drawn on, and clicking it
                // again leaves it selected.
                for (int i = 0; i < levels.Length; i++) {
                    bool isSelected = selectedFile == i;
                    if (GUILayout.Toggle(isSelected, levels[i])) {
                        selectedFile = i;
                    }
                }

                GUILayout.EndScrollView();

                // show buttons if a file is selected...
                if (selectedFile >= 0) {
                    GUILayout.BeginHorizontal();

                    if (GUILayout.Button("Replay"))
                    {
                        // If the selected file is the level already loaded from this package, it
                        // is saved and played directly; otherwise playing needs a confirmed load.
                        if (currentName == levels[selectedFile] && LevelIO.Package == selectedPackage)
                        {
                            LevelIO.SaveLevel(LevelIO.Package, currentName);
                            Play(currentName);
                        }
                        else {
                            ShowModalQuestion("Any unsaved changed will be lost. Are you sure you want to load " + levels[selectedFile] + "?", "Yes", "No", PlayLoadYesCallback);
                        }
                    }
                    // load...
                    if (GUILayout.Button("Load")) {
                        ShowModalQuestion("Any unsaved changed will be lost. Are you sure you want to load " + levels[selectedFile] + "?", "Yes", "No", LoadYesCallback);
                    }

                    // delete...
                    if (GUILayout.Button("Delete")) {
                        ShowModalQuestion("Are you sure you want to delete " + levels[selectedFile] + "?", "Yes", "No", DeleteYesCallback);
                    }

                    GUILayout.EndHorizontal();

                    // deselect...
                    if (GUILayout.Button("Deselect")) {
                        selectedFile = -1;
                    }
                }
            }

            // Selection changes are applied after drawing, so this pass drew with one consistent
            // selection.
            if (newPackage != selectedPackage)
            {
                selectedPackage = newPackage;
                RefreshFileList();
            }

            // A category change overrides any package change from the same pass: it selects the
            // first package of the new category, or null.
            if (newCategory != selectedCategory)
            {
                selectedCategory = newCategory;
                RefreshPackages();

                createdPackageName = String.Empty;

                selectedPackage = packages.Length > 0 ? packages[0] : null;
                RefreshFileList();
            }

			// Called on every pass, whatever the category.
			steamWorkshopUpload.ShowUploadWindow();

            if(createPackage)
            {
                CreatePackage(createdPackageName);
            }
        }

        /// <summary>
        /// Loads the selected level, stores it in Config, and starts play at the end of the frame,
        /// after this GUI pass has finished.
        /// </summary>
        private void PlayLoadYesCallback()
        {
            LevelIO.LoadLevel(selectedPackage, levels[selectedFile]);
            currentName = LevelIO.LevelName;
            selectedFile = -1;
            Config.editorLevel.Value = LevelIO.LevelName;
            Config.editorPackage.Value = LevelIO.Package.Name;
            StartCoroutine(DelayPlay(currentName));
        }

        private System.Collections.IEnumerator DelayPlay(string name) {
            yield return new WaitForEndOfFrame();
            Play(name);
        }


        // new level was confirmed...
        private void LoadYesNewLevelCallback() {
            // The undo snapshot is delayed to the end of the frame, after the load; the same
            // applies in LoadYesCallback.
            LevelIO.LoadDefaultLevel();
            StartCoroutine(DelaySaveUndo("Created level."));
            AfterLoadLevel();
        }

        // load was confirmed...
        private void LoadYesCallback() {
            LevelIO.LoadLevel(selectedPackage, levels[selectedFile]);
            StartCoroutine(DelaySaveUndo("Loaded level."));
            AfterLoadLevel();
        }

        private System.Collections.IEnumerator DelaySaveUndo(string name) {
            yield return new WaitForEndOfFrame();
            UndoManager.SaveLevelUndo(name);
        }

        /// <summary>
        /// Shared by both load paths: syncs the name field, clears the selection, stores the level
        /// and package in Config, and moves the view to a random spawner.
        /// </summary>
        private void AfterLoadLevel() {
            currentName = LevelIO.LevelName;
            selectedFile = -1;

            Config.editorLevel.Value = LevelIO.LevelName;
            Config.editorPackage.Value = LevelIO.Package.Name;
            EditorManager.Instance.JumpToRandomSpawner();
        }

        /// <summary>
        /// Saves a "Play mode" undo entry, cleans up the script environment, then leaves edit mode.
        /// </summary>
        private void Play(string name) {
            UndoManager.SaveLevelUndo("Play mode");

            ScriptEnvironment.Instance.FirstLevelCleanUp();

            EditorManager.Instance.ToggleEditMode();
        }

        // delete was confirmed...
        private void DeleteYesCallback() {
            // Builds the file path from the name, for example "cave" gives "Levels/cave.blv"; the
            // refresh then resets the selection.
            File.Delete(selectedPackage.GetPackagePath("Levels/" + levels[selectedFile] + ".blv"));
            RefreshFileList();
        }

        /// <summary>
        /// The file panel has no mouse handling.
        /// </summary>
        protected override void HandleMouseEvents(Rect area) {
        }
    }
}
