/*
 * Camera post-process that blits each rendered frame to the screen through the assigned material.
 */
using UnityEngine;

namespace Butcher.CameraUtils
{
    public class CRTEffect : MonoBehaviour
    {

        [SerializeField]
        private Material material;

        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            Graphics.Blit(src, dst, material);
        }
    }
}
