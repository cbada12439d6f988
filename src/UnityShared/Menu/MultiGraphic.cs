/*
 * A Graphic that copies its color, cross-fades and rebuild calls onto a list of other Graphics, so
 * one Selectable transition can tint several graphics at once. Each override calls the base
 * version first, then walks the graphics array in order. An entry's doAlpha flag decides whether
 * alpha is passed on; when it is false, the child keeps its own alpha. The array and each entry's
 * graphic must be set, since none of the loops check for null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityShared.Menu
{
    public class MultiGraphic : Graphic
    {
        /// <summary>
        /// One linked child graphic and whether it follows this graphic's alpha as well as its
        /// color.
        /// </summary>
        [System.Serializable]
        public class Setting
        {
            public Graphic graphic;
            public bool doAlpha;
        }

        [SerializeField]
        private Setting[] graphics;

        public override Color color
        {
            get
            {
                return base.color;
            }
            set
            {
                // Unity's base setter marks vertices dirty when the color changes, which runs this
                // class's SetVerticesDirty override and so marks every child as well.
                base.color = value;
                for (int i = 0; i < graphics.Length; i++)
                {
                    Setting setting = graphics[i];
                    if (setting.doAlpha)
                    {
                        setting.graphic.color = value;
                    }
                    else
                    {
                        // The child keeps its own alpha; for example setting (1,0,0,0.5) on a
                        // child whose alpha is 0.8 gives (1,0,0,0.8).
                        setting.graphic.color = new Color(value.r, value.g, value.b, setting.graphic.color.a);
                    }
                }
            }
        }

        /// <summary>
        /// Alpha fades go only to entries with doAlpha set; the others keep their alpha.
        /// </summary>
        public override void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            base.CrossFadeAlpha(alpha, duration, ignoreTimeScale);
            for (int i = 0; i < graphics.Length; i++)
            {
                Setting setting = graphics[i];
                if (setting.doAlpha)
                {
                    setting.graphic.CrossFadeAlpha(alpha, duration, ignoreTimeScale);
                }
            }
        }

        public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            base.CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha);
            for (int i = 0; i < graphics.Length; i++)
            {
                Setting setting = graphics[i];
                // Alpha is faded on a child only when both the caller and the entry's doAlpha
                // allow it; for example useAlpha true with doAlpha false fades only that child's
                // RGB.
                setting.graphic.CrossFadeColor(targetColor, duration, ignoreTimeScale, setting.doAlpha && useAlpha);
            }
        }

        public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            base.CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, useRGB);
            for (int i = 0; i < graphics.Length; i++)
            {
                Setting setting = graphics[i];
                // useRGB is passed through unchanged, while alpha is gated by doAlpha as in the
                // overload above.
                setting.graphic.CrossFadeColor(targetColor, duration, ignoreTimeScale, setting.doAlpha && useAlpha, useRGB);
            }
        }

        /// <summary>
        /// Dirty marks are passed on so each child is rebuilt in the same canvas update as this
        /// graphic.
        /// </summary>
        public override void SetAllDirty()
        {
            base.SetAllDirty();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.SetAllDirty();
            }
        }

        public override void GraphicUpdateComplete()
        {
            base.GraphicUpdateComplete();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.GraphicUpdateComplete();
            }
        }

        public override void LayoutComplete()
        {
            base.LayoutComplete();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.LayoutComplete();
            }
        }

        /// <summary>
        /// Each child is rebuilt in the same canvas update phase as this graphic.
        /// </summary>
        public override void Rebuild(CanvasUpdate update)
        {
            base.Rebuild(update);
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.Rebuild(update);
            }
        }

        public override void SetLayoutDirty()
        {
            base.SetLayoutDirty();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.SetLayoutDirty();
            }
        }

        public override void SetMaterialDirty()
        {
            base.SetMaterialDirty();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.SetMaterialDirty();
            }
        }

        public override void SetNativeSize()
        {
            base.SetNativeSize();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.SetNativeSize();
            }
        }

        public override void SetVerticesDirty()
        {
            base.SetVerticesDirty();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].graphic.SetVerticesDirty();
            }
        }
    }
}
