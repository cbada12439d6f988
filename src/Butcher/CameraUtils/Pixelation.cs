/*
 * Renders the game camera into a low-resolution render texture, recolors it each frame through a
 * lookup material, and draws it on screen scaled by a whole-number factor and centered, optionally
 * through a CRT material, with the cursor drawn on top. Awake copies the materials and builds the
 * textures. It also sets both cameras' orthographic size so that one world unit covers one texel,
 * then computes the scale. OnPreRender recomputes the scale when the screen size or shrink setting
 * changes and blits the palette pass into the output texture, which OnPostRender then draws. The
 * cached scale factors also convert between screen, pixel and world coordinates and size the
 * culling box around the game camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Butcher.Game;
using Butcher.Game.UI;
using UnityShared.Input;

namespace Butcher.CameraUtils
{
    public class Pixelation : MonoBehaviour
    {
		/// <summary>
		/// Set in Awake, so the most recently woken instance is the one returned.
		/// </summary>
		private static Pixelation currentPixelation;
		public static Pixelation Instance { get { return currentPixelation; } }

        [SerializeField]
        private Camera gameCamera;
        [SerializeField]
        private Material lookupMaterial;
        [SerializeField]
        private Material crtMaterial;
        private DoomEffect doomEffect;

        [SerializeField]
        private GameObject neutralLight;
        /// <summary>
        /// The property is inverted: the light counts as enabled while the neutral light object is
        /// inactive.
        /// </summary>
        public bool LightEnabled { get { return !neutralLight.activeSelf; } set { neutralLight.SetActive(!value); } }

        [SerializeField]
        private GameObject shadowCamera;

        [SerializeField]
        private Camera gameViewCamera;

        [SerializeField]
        private HUD[] hudsPrefab;
        [HideInInspector]
        public HUD[] huds;

        /// <summary>
        /// Used only when useCustomCursorPosition is set, in the same top-left-origin screen pixels
        /// that OnPostRender draws in.
        /// </summary>
        public Vector2 cursorPosition;
        public bool useCustomCursorPosition;

        /// <summary>
        /// Size of both render textures and of the culling box; read in Awake, so later changes do
        /// not resize the textures.
        /// </summary>
        public int pixelWidth = 320, pixelHeight = 180;
        private float ratio;

        /// <summary>
        /// pixelation receives the camera render with depth; output holds the palette-mapped copy
        /// that is drawn to the screen.
        /// </summary>
        private RenderTexture pixelation, output;
        public RenderTexture Texture { get { return pixelation; } }
        private int scaledWidth, scaledHeight;
        private int scale;
        public int Scale { get { return scale; } }
        // Creating a lot of Vector2s at OnPostRender per frame is garbage,
        // so we can prepare 'em beforehand.
        private float mouseScaleX, mouseScaleY;
        /// <summary>
        /// Cached screen size, compared every OnPreRender to detect a resize.
        /// </summary>
        private int screenWidth, screenHeight, halfScreenWidth, halfScreenHeight, screenShrink;
        private Rect screen;
        /// <summary>
        /// Replaced in Awake by pixelHeight / 2.
        /// </summary>
        private int cameraHeightInPixels = 90;

        /// <summary>
        /// Offset of the mouse from the screen center in pixels plus the scroll offset; the camera
        /// position is not added.
        /// </summary>
        public Vector2 GameLocalMousePosition
        {
            get
            {
                return GetWorldTransformed(GameInput.mousePosition) + SideScroller.Instance.offset;
            }
        }

        /// <summary>
        /// Same computation as GameLocalMousePosition.
        /// </summary>
        public Vector2 GameLocalMousePositionLessLag
        {
            get
            {
                return GetWorldTransformed(GameInput.mousePosition) + SideScroller.Instance.offset;
            }
        }

        /// <summary>
        /// Unlike the properties above, this reads the raw Input position and adds the game camera
        /// position, so the result is in world space.
        /// </summary>
        public Vector2 EditorCursorPosition
        {
            get
            {
                return GetWorldPosition(GetWorldTransformed(Input.mousePosition)) + SideScroller.Instance.offset;
            }
        }

        public float SelfLitZ
        {
            get
            {
                return gameCamera.transform.position.z + 1.5f;
            }
        }

        private Vector2 GetWorldPosition(Vector2 input)
        {
            return (Vector2)gameCamera.transform.position + input;
        }

        /// <summary>
        /// Scales a screen delta into pixel units, e.g. at scale 4 mouseScaleX is 0.25, so a delta
        /// of 8 becomes 2.
        /// </summary>
        public Vector2 GetDeltaTransformed(Vector2 delta)
        {
            return new Vector2(delta.x * mouseScaleX, delta.y * mouseScaleY);
        }

        /// <summary>
        /// Example: 1920x1080 screen, 320x180 pixels, scale 6; mouse at (1000, 600) gives
        /// floor(40/6)=6 and floor(60/6)=10. Floor rounds toward negative infinity, so positions
        /// just left of center give -1.
        /// </summary>
        private Vector2 GetWorldTransformed(Vector2 vec)
        {
            return new Vector2(Mathf.Floor((vec.x - halfScreenWidth) * mouseScaleX),
                                    Mathf.Floor((vec.y - halfScreenHeight) * mouseScaleY));
        }

        public Material LutMaterial { get { return lookupMaterial; } }

        public Camera GameViewCamera
        {
            get
            {
                return gameViewCamera;
            }
        }

        public Camera ShadowMapCamera
        {
            get
            {
                return shadowCamera.GetComponent<Camera>();
            }
        }

        #region [Culling]
        /// <summary>
        /// Tests against half extents from integer division, with the edges counted as visible.
        /// </summary>
        public bool IsPointCulled(Vector2 point)
        {
            Vector2 cam = point - (Vector2)gameCamera.transform.position;
            return (cam.x < -pixelWidth / 2 ||
                    cam.y < -pixelHeight / 2 ||
                    cam.x > pixelWidth / 2 ||
                    cam.y > pixelHeight / 2);
        }

        /// <summary>
        /// Culled when the ray from a toward b misses the camera box, or first meets it farther
        /// away than b.
        /// </summary>
        public bool IsLineCulled(Vector2 a, Vector2 b)
        {
            Vector2 v = b - a;
            Ray ray = new Ray(a, v);
            Bounds bounds = new Bounds((Vector2)gameCamera.transform.position, new Vector3(pixelWidth, pixelHeight, 1));
            float d;
            if (bounds.IntersectRay(ray, out d))
                return d > v.magnitude;
            return true;
        }

        public bool IsBoxCulled(Vector2 a, Vector2 b)
        {
            // a is used as the box center and b as its full size.
            var box = new Bounds(new Vector3(a.x, a.y, 0), new Vector3(b.x, b.y, 1));
            var cam = new Bounds((Vector2)gameCamera.transform.position, new Vector3(pixelWidth, pixelHeight, 1));
            return !cam.Intersects(box);
        }
        #endregion

        #region [Pixel Space to Screen Space]

        /// <summary>
        /// Removes the scroll offset, projects into render-texture pixels, flips y to a top-left
        /// origin, scales up and adds the letterbox margin. Example: pixel (160, 90) at scale 6 on
        /// 1920x1080 maps to (960, 540).
        /// </summary>
        public Vector2 GameWorldToScreen(Vector2 world)
        {
            world -= SideScroller.Instance.offset;
            Vector2 res = gameCamera.WorldToScreenPoint(world);
            // WorldToScreenPoint gives us ignoring the offset from the screen,
            // so we need to do it ourselves in screen scale.
            res.x *= scaledWidth / (float)pixelWidth;
            res.y = pixelHeight - res.y;
            res.y *= scaledHeight / (float)pixelHeight;
            res.x += (screenWidth - scaledWidth) * 0.5f;
            res.y += (screenHeight - scaledHeight) * 0.5f;
            return res;
        }

        // Applies the proper backbuffer transformation
        public Vector2 MenuScreenToPixelScreen(Vector2 screen)
        {
            // Inverse of the margin and scale steps; y is not flipped.
            screen.x -= (screenWidth - scaledWidth) * 0.5f;
            screen.y -= (screenHeight - scaledHeight) * 0.5f;
            screen /= (float)scale;
            return screen;
        }
        #endregion

        #region [Initialization]

        void Awake()
        {
            currentPixelation = this;
            // Copies the shared materials so that SetFloat and SetTexture calls do not change the
            // assets; OnDestroy destroys these copies.
            lookupMaterial = new Material(lookupMaterial);
            crtMaterial = new Material(crtMaterial);

            ratio = (float)pixelWidth / pixelHeight;
            // Only the camera target needs a depth buffer; point filtering keeps texel edges hard
            // when scaled.
            pixelation = new RenderTexture(pixelWidth, pixelHeight, 24);
            pixelation.filterMode = FilterMode.Point;
            output = new RenderTexture(pixelWidth, pixelHeight, 0);
            output.filterMode = FilterMode.Point;

            // Half the pixel height, so the ortho view spans exactly pixelHeight world units.
            cameraHeightInPixels = pixelHeight / 2;

            GetComponent<Camera>().orthographicSize = cameraHeightInPixels;
            gameCamera.orthographicSize = cameraHeightInPixels;

            gameCamera.GetComponent<Camera>().enabled = true;
            gameCamera.targetTexture = pixelation;
            gameCamera.pixelRect = new Rect(0, 0, pixelWidth, pixelHeight);

			doomEffect = gameCamera.GetComponent<DoomEffect>();

            // Gives the CRT shader the low resolution it is drawn from.
            crtMaterial.SetFloat("_Width", (float)pixelWidth);
            crtMaterial.SetFloat("_Height", (float)pixelHeight);
            // Needs ratio, which is set above.
            PreparePixelOutput();

            PrepareHUD();
        }

		void OnDestroy()
		{
			Destroy(lookupMaterial);
			Destroy(crtMaterial);
			Destroy(pixelation);
			Destroy(output);
		}

        void PrepareHUD()
        {
            List<HUD> huds = new List<HUD>();

            for (int i = 0; i < hudsPrefab.Length; i++)
            {
                // Each HUD is parented to the game camera one unit in front of it, then all are
                // hidden until shown elsewhere.
                var hud = Instantiate(hudsPrefab[i]);
                hud.transform.SetParent(gameCamera.transform);
                hud.transform.position = gameCamera.transform.position + Vector3.forward;
                huds.Add(hud);
            }

            HUD.HideAll();

            this.huds = huds.ToArray();
        }

        void PreparePixelOutput()
        {
            // scale is 0 before the first call, so the change message is always sent once from
            // Awake.
            int oldScale = scale;
            scale = 1;
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            halfScreenWidth = screenWidth / 2;
            halfScreenHeight = screenHeight / 2;

            // A screen narrower than the pixel ratio is limited by width. Example: 1920x1200 (1.6
            // < 1.78) gives 1920/320=6; 1920x1080 is not narrower, so the height gives 1080/180=6.
            if (screenWidth / (float)screenHeight < ratio)
            {
                scale = GetMaxPixelWidthScale();
            }
            else
            {
                scale = GetMaxPixelHeightScale();
            }

            screenShrink = Config.screenShrink.Value;

            // The shrink setting lowers the scale but not below 1, e.g. 6 with shrink 2 gives 4,
            // and shrink 10 gives 1.
            scale = Mathf.Max(1, scale - screenShrink);

            scaledWidth = pixelWidth * scale;
            scaledHeight = pixelHeight * scale;

            // Centered rectangle; its origin goes negative when the scaled image is larger than
            // the screen.
            screen = new Rect((Screen.width - scaledWidth) / 2,
                                   (Screen.height - scaledHeight) / 2,
                                   scaledWidth, scaledHeight);

            // Equals 1 / scale, since scaledWidth is pixelWidth * scale.
            mouseScaleX = 1f / scaledWidth * pixelWidth;
            mouseScaleY = 1f / scaledHeight * pixelHeight;

            if (oldScale != scale)
                SendMessageUpwards("OnRenderScreenChange", scale, SendMessageOptions.DontRequireReceiver);
        }

        int GetMaxPixelWidthScale()
        {
            // Integer division, so any leftover screen width becomes margin.
            return Screen.width / pixelWidth;
        }

        int GetMaxPixelHeightScale()
        {
            return Screen.height / pixelHeight;
        }
        #endregion

        public void SetPalette(Texture palette)
        {
            lookupMaterial.SetTexture("_LookupTex", palette);
        }

        public void SetContrast(float f)
        {
            // The shader receives the value offset by 0.5.
            lookupMaterial.SetFloat("_Contrast", f + 0.5f);
        }


        public void RunDoomEffect()
        {
            doomEffect.Run(pixelation);
        }

        public void OnPreRender()
        {
            // The shrink setting is compared too, so changing it rescales without a resize.
            if (screenWidth != Screen.width || screenHeight != Screen.height || screenShrink != Config.screenShrink.Value)
                PreparePixelOutput();

            // Copies the current contents of pixelation through the palette material into output.
            Graphics.Blit(pixelation, output, lookupMaterial);
        }

        public void OnPostRender()
        {
            GL.PushMatrix();
            // Pixel matrix with y growing downward, matching the screen rect and cursor
            // coordinates.
            GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);

            if (Config.crtEffect.Value)
                Graphics.DrawTexture(screen, output, crtMaterial);
            else
                Graphics.DrawTexture(screen, output);

            Vector2 cursor;
            if (useCustomCursorPosition)
            {
                cursor = cursorPosition;
            }
            else
            {
                // Converts the input position to the top-down convention of the matrix above.
                GameInput.UpdateHardwareCursor();
                cursor = GameInput.mousePosition;
                cursor.y = Screen.height - cursor.y;
            }
            CursorManager.DrawCursor(cursor, scale);

            // Restores the matrix pushed at the start.
            GL.PopMatrix();
        }
    }
}
