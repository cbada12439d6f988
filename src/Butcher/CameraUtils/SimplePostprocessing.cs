/*
 * Passes each rendered camera image through the assigned material into the destination in one
 * blit.
 */
using UnityEngine;

namespace Butcher.CameraUtils
{
    public class SimplePostprocessing : MonoBehaviour
    {
        [SerializeField]
        Material material;

        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            Graphics.Blit(src, dst, material);
        }
    }
}
