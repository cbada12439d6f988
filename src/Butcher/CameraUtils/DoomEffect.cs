/*
 * Camera transition effect. Run queues a captured frame, fills a one-row noise texture and enables
 * the component. On the next render the frame is copied into screenshot. For maxEffectFrames
 * updates, the material's _Progress then rises from 0 while each frame is blitted through it,
 * after which the component disables itself.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Butcher.CameraUtils
{
    public class DoomEffect : MonoBehaviour
    {

        [SerializeField]
        private Material material;
        [SerializeField]
        private int maxEffectFrames = 60;

        int effectFrames = 0;
        bool queueRender = false;
        public RenderTexture queuedTexture;
        public RenderTexture screenshot;
        private Texture2D random;

        void Start()
        {
            // Works on a copy, so the per-run SetFloat calls do not change the shared material
            // asset.
            material = new Material(material);
            random = new Texture2D(Pixelation.Instance.pixelWidth, 1, TextureFormat.ARGB32, false);
            random.filterMode = FilterMode.Point;

            material.SetTexture("_ScreenshotTex", screenshot);
            material.SetTexture("_Random", random);

            // Stays disabled until Run, so Unity calls neither Update nor OnRenderImage in
            // between.
            enabled = false;
        }

        void OnDestroy()
        {
            Destroy(material);
            Destroy(random);
        }

        Color32[] GenerateRandom()
        {
            int w = Pixelation.Instance.pixelWidth;
            Color32[] rand = new Color32[Pixelation.Instance.pixelWidth];
            for (int i = 0; i < rand.Length; i++)
            {
                // One value per column, growing with distance from the centre plus a wave and up
                // to 16 of randomness, scaled by 255/126 into the red channel; e.g. a sum of 20
                // gives about 40.
                float diff = 255f * (Mathf.Abs((i - w / 2f) * 0.5f + 20 + 10 * Mathf.Sin(i / 10f + Mathf.Cos(i / 2.5f))) + 16 * Random.value) / 126f;
                rand[i] = new Color32((byte)diff, 0, 0, 0);
            }
            return rand;
        }

        public void Run(RenderTexture cameraOutput)
        {
            queuedTexture = cameraOutput;
            queueRender = true;
            effectFrames = maxEffectFrames;
            enabled = true;
            random.SetPixels32(GenerateRandom());
            random.Apply();
            material.SetFloat("_Progress", 0);
        }

        void Update()
        {
            // With 60 frames, the first update sets 0, the next 1/60 and so on; the component
            // disables itself after maxEffectFrames updates.
            material.SetFloat("_Progress", 1 - ((float)effectFrames / (float)maxEffectFrames));
            if (--effectFrames == 0) enabled = false;
        }

        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            // The queued frame is copied once, on the first render after Run, and then released.
            if (queueRender)
            {
                queueRender = false;
                Graphics.Blit(queuedTexture, screenshot);
                queuedTexture = null;
            }
            Graphics.Blit(src, dst, material);
        }
    }
}
