/*
 * Drives one level button: its thumbnail, caption, completion tint and row of skull slots, plus a
 * blinking next-level marker. It works on the level named by levelName in package, which are set
 * from outside. Awake gives the button its own copy of the background material, so grayscale and
 * tint changes stay local to it. OnDestroy frees that copy and any sprite built from a custom
 * thumbnail. OnEnable reads skull stats only once package is set, and Start looks for a custom
 * thumbnail in the package folder.
 */
using System.Collections.Generic;
using System.IO;
using Butcher.Game.Level;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityShared.IO;

namespace Butcher.Game.UI.Menu {
    public class LevelButton : MonoBehaviour {

        [SerializeField]
        private Image levelBackground;

        [SerializeField]
        private Text caption;

        [SerializeField]
        private GameObject nextLevel;

        [SerializeField]
        private Image frame;

        [SerializeField]
        private Image levelNameShadow;

        [SerializeField]
        public Color completedColor;
        [SerializeField]
        private Color notCompletedColor;

        [SerializeField]
        private GameObject skullContainer;

        [SerializeField]
        private RectTransform skullRect;

        [SerializeField]
        private Image[] skullBgs;

        [SerializeField]
        private Image[] skullIcons;

        private Coroutine nextLevelBlinkCoroutine;

        private Material ownMaterial;

        [HideInInspector]
        public string levelName;

        [HideInInspector]
        public IGamePackage package;

        private bool isCompleted;
        private Sprite customSprite;

        public bool IsCompleted {
            get { return isCompleted; }
            set {
                isCompleted = value;
                // When not completed, the thumbnail is fully greyscale and dimmed to half
                // brightness; completed restores full colour and white.
                ownMaterial.SetFloat("_Grayscale", value ? 0f : 1f);
                Color color = value ? Color.white : new Color(0.5f, 0.5f, 0.5f);
                ownMaterial.SetColor("_Color", color);
                caption.color = color;
                frame.color = value ? completedColor : notCompletedColor;
            }
        }

        void Start() {
            // Sizes the shadow to the caption's preferred width plus 4 units of padding.
            levelNameShadow.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, LayoutUtility.GetPreferredWidth(caption.rectTransform) + 4f);
            LoadCustomBackground();
        }

        void LoadCustomBackground() {
            frame.gameObject.SetActive(true);

            // Base-game levels never look for a custom thumbnail, and a thumbnail already loaded
            // is not loaded again.
            if (package != GamePackage.baseGame && customSprite == null && File.Exists(GetCustomThumbnailPath())) {
                Texture2D tex = ResourcesExt.LoadTexture(GetCustomThumbnailPath());
                if (tex != null) {
                    // A custom thumbnail replaces the frame. The sprite spans the whole texture
                    // with a centred pivot and 1 pixel per unit, and preserveAspect keeps it from
                    // stretching.
                    frame.gameObject.SetActive(false);
                    customSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f, 1f);
                    levelBackground.sprite = customSprite;
                    levelBackground.preserveAspect = true;
                }
            }
        }

        void OnDestroy() {
            // This button created the sprite and the material, so it destroys them here.
            if (customSprite != null) {
                Destroy(customSprite);
            }
            Destroy(ownMaterial);
        }

        void Awake() {
            // Copying the material keeps this button's _Grayscale and _Color changes from reaching
            // other buttons that share the original.
            ownMaterial = new Material(levelBackground.material);
            levelBackground.material = ownMaterial;
        }

        void OnDisable() {
            // Stops the endless blink and hides the marker, so a re-enabled button starts without
            // it.
            if (nextLevelBlinkCoroutine != null) {
                StopCoroutine(nextLevelBlinkCoroutine);
                this.nextLevelBlinkCoroutine = null;
            }
            nextLevel.SetActive(false);
        }

        void OnEnable() {
            if (package != null) {
                // Stats are read from save data on every enable, so the skull row tracks secrets
                // found since the button was last shown.
                LevelStats stats = SaveGame.saveData.GetLevelStats(package, levelName);
                ShowSkulls(stats.secrets, stats.maxSecrets);
            }

        }

        public void SetCaption(string caption) {
            this.caption.text = caption;
        }

        public void LoadThumbnail(string texture) {
            if (package == GamePackage.baseGame) {
                // Base-game thumbnails are Resources sprites looked up by name, with a default
                // fallback. Other packages get the default, which LoadCustomBackground replaces if
                // it runs afterwards and finds a thumbnail.
                levelBackground.sprite = Resources.Load<Sprite>("Textures/LevelButtons/" + texture);
                if (levelBackground.sprite == null) {
                    levelBackground.sprite = Resources.Load<Sprite>("Textures/LevelButtons/default");
                }
            } else {
                levelBackground.sprite = Resources.Load<Sprite>("Textures/LevelButtons/default");
            }
        }

        private string GetCustomThumbnailPath() {
            return package.GetPackagePath("Thumbnails/" + levelName + ".png");
        }

        public void ShowSkulls(int skulls, int max) {

            // For example, 2 of 3 secrets shows three background slots and two skull icons, with
            // the row three sprite widths wide. This reads skullBgs[0], so at least one background
            // is needed. A max of 0 or less hides the row.
            if (max > 0) {
                skullContainer.SetActive(true);
                for (int i = 0; i < skullBgs.Length; i++) {
                    skullBgs[i].gameObject.SetActive(i < max);
                }
                for (int i = 0; i < skullIcons.Length; i++) {
                    skullIcons[i].gameObject.SetActive(i < skulls);
                }
                skullRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, skullBgs[0].sprite.rect.width * max);
            } else {
                skullContainer.SetActive(false);
            }
        }

        public void BlinkNextLevel() {
            // Stopping any running blink first leaves only one coroutine toggling the marker.
            if (nextLevelBlinkCoroutine != null) {
                StopCoroutine(nextLevelBlinkCoroutine);
            }
            // Forces the completed look without changing isCompleted.
            ownMaterial.SetFloat("_Grayscale", 0f);
            ownMaterial.SetColor("_Color", Color.white);
            caption.color = Color.white;
            frame.color = completedColor;
            nextLevelBlinkCoroutine = StartCoroutine(NextLevelBlink());
        }

        private System.Collections.IEnumerator NextLevelBlink() {
            var wait = new WaitForSeconds(0.3f);
            bool visible = true;

            // The skull row is hidden during the blink and comes back only when OnEnable calls
            // ShowSkulls again.
            skullContainer.SetActive(false);
            // Toggles the marker every 0.3 seconds until BlinkNextLevel or OnDisable stops the
            // coroutine.
            while (true) {
                nextLevel.SetActive(visible);
                visible = !visible;
                yield return wait;
            }
        }

        public void Select() {
            // GetComponentInChildren also checks this GameObject itself before its children.
            gameObject.GetComponentInChildren<Selectable>().Select();
        }

    }
}
