/*
 * Draws a camera-following background whose shader material is one of four per-instance copies,
 * chosen by whether vertical repeat and rotation are on. Property setters write their values
 * straight into the material in use. When AssignMaterial switches to a different copy, it re-sends
 * the stored offset, multiplier, texture, scale and rotation. Textures load by name from Resources
 * under Textures/Parallax. ApplyTextureChanges shows the first texture and, when more than one is
 * loaded, cycles through them at AnimationDelay intervals.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Butcher.Game.Environment
{
    public class Parallax : MonoBehaviour
    {

        [SerializeField]
        private Material repeatXMaterial;

        [SerializeField]
        private Material repeatXYMaterial;

        [SerializeField]
        private Material rotateXMaterial;

        [SerializeField]
        private Material rotateXYMaterial;

        public const string DefaultTexture = "Default";

        private List<Texture> textures = new List<Texture>();

        private bool repeatY = true;
        public bool RepeatY
        {
            get
            {
                return repeatY;
            }

            set
            {
                repeatY = value;
                AssignMaterial();
                ResetScale();
            }
        }

        private Vector2 offset = Vector2.zero;
        public Vector2 Offset
        {
            get
            {
                return offset;
            }

            set
            {
                offset.x = value.x;
                offset.y = value.y;
                // Only the material in use gets the new value; another copy receives it when
                // AssignMaterial switches to it.
                used.SetVector("_Offset", value);
            }
        }

        private float rotation;
        public float Rotation
        {
            get
            {
                return rotation;
            }

            set
            {
                rotation = value;
                // The first rotation switches to a rotating copy. AssignMaterial's rotation reset
                // runs before the sine and cosine below are written, so the new angle is what the
                // shader ends up with.
                if (!enabledRotation)
                {
                    enabledRotation = true;
                    AssignMaterial();
                }

                // Degrees to radians (π/180): 90 gives sin 1 and cos 0.
                float rot = value * 0.017453292f;
                float rotSin = Mathf.Sin(rot);
                float rotCos = Mathf.Cos(rot);
                used.SetFloat("_Sin", rotSin);
                used.SetFloat("_Cos", rotCos);
            }
        }

        public void DisableRotation()
        {
            rotation = 0;
            enabledRotation = false;
            AssignMaterial();
        }

        private Material rotX;
        private Material rotXY;
        private Material repX;
        private Material repXY;

        private Material used;

        private bool enabledRotation;
        private Renderer renderer;

        private void AssignMaterial()
        {
            // With repeatY, rotation picks rotXY and no rotation picks repXY. Without repeatY, it
            // is rotX or repX.
            if (repeatY)
                used = enabledRotation ? rotXY : repXY;
            else
                used = enabledRotation ? rotX : repX;

            // State is re-sent only on an actual switch. Each copy keeps what was last set on it,
            // so a copy switched to could otherwise show an old offset or texture.
            if (renderer.sharedMaterial != used)
            {
                renderer.sharedMaterial = used;

                used.SetVector("_Offset", offset);
                used.SetFloat("_MovementMul", movementMul);
                used.SetTexture("_MainTex", currentTex);
                ResetScale();
                ResetRotation();
            }
        }

        private float movementMul = .5f;

        public float MovementMultiplier
        {
            get
            {
                return movementMul;
            }
            set
            {
                movementMul = value;
                used.SetFloat("_MovementMul", value);
            }
        }

        private Texture currentTex;
        public int TexturesCount
        {
            get
            {
                return textures.Count;
            }
        }

        public string GetTextureName(int i)
        {
            if (i >= 0 && i < textures.Count)
                return textures[i] != null ? textures[i].name : string.Empty;
            return string.Empty;
        }

        public void ClearTextures()
        {
            textures.Clear();
            Resources.UnloadUnusedAssets();
        }

        public void AddTexture(string name)
        {
            // Adds whatever Resources.Load returns, including null for a missing name. Nothing
            // shows on screen until ApplyTextureChanges runs.
            textures.Add(Resources.Load<Texture>("Textures/Parallax/" + name));
        }

        public void SetTexture(int i, string name)
        {
            if (i >= 0 && i < textures.Count)
            {
                // Unused assets are released only when an existing texture was replaced. The new
                // texture shows at once only if it is at index 0.
                bool unload = textures[i] != null;
                textures[i] = Resources.Load<Texture>("Textures/Parallax/" + name);
                UpdateTextures();
                if (unload)
                {
                    Resources.UnloadUnusedAssets();
                }
            }
        }

        public void RemoveTexture(int i)
        {
            if (i >= 0 && i < textures.Count)
            {
                textures.RemoveAt(i);
                UpdateTextures();
            }
            Resources.UnloadUnusedAssets();
        }

        public void ApplyTextureChanges()
        {
            UpdateTextures();
            if (textures.Count > 0)
            {
                ResetScale();
                InitAnimation();
            }
        }

        private void UpdateTextures()
        {
            if (textures.Count > 0)
            {
                currentTex = textures[0];
                used.SetTexture("_MainTex", currentTex);
            }
        }

        private float animationDelay = .1f;

        public float AnimationDelay
        {
            get
            {
                return animationDelay;
            }
            set
            {
                animationDelay = value;
                InitAnimation();
            }
        }

        private void InitAnimation()
        {
            CancelInvoke("AnimationStep");
            // Any running cycle is cancelled first, so two never overlap. With one texture or
            // none, the first frame stays static.
            if (textures.Count > 1)
            {
                animationFrame = 0;
                InvokeRepeating("AnimationStep", animationDelay, animationDelay);
            }
        }

        private void ResetScale()
        {
            // Tiling is the object's scale divided by the texture size: a scale of 320 with a
            // 64-pixel-wide texture repeats it 5 times. _PixelScale gets one texel's size in UV
            // units, here 1/64.
            used.SetTextureScale("_MainTex", new Vector2(transform.localScale.x / currentTex.width, transform.localScale.y / currentTex.height));
            used.SetVector("_PixelScale", new Vector2(1f / currentTex.width, 1f / currentTex.height));
        }

        private void ResetRotation()
        {
            used.SetFloat("_Sin", 0);
            used.SetFloat("_Cos", 1);
            rotation = 0;
        }

        private void OnDestroy()
        {
            Destroy(rotX);
            Destroy(rotXY);
            Destroy(repX);
            Destroy(repXY);
        }

        private void OnEnable()
        {
            ResetRotation();
            // Each enable turns rotation off and re-picks the material before reshowing frame 0.
            enabledRotation = false;
            AssignMaterial();

            UpdateTextures();
        }

        private int animationFrame;

        private void Awake()
        {
            renderer = GetComponent<Renderer>();
            rotX = new Material(rotateXMaterial);
            rotXY = new Material(rotateXYMaterial);
            repX = new Material(repeatXMaterial);
            repXY = new Material(repeatXYMaterial);
            // Starts on rotX and loads the default texture first, so currentTex exists before
            // RepeatY's ResetScale divides by its size. Setting RepeatY then switches to repXY and
            // pushes the full state.
            renderer.sharedMaterial = used = rotX;
            AddTexture(DefaultTexture);
            ApplyTextureChanges();
            RepeatY = true;
            gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            // Keeps the background 2.5 units along world forward from the main camera every frame
            // and gives the shader that position.
            transform.position = Camera.main.transform.position + Vector3.forward * 2.5f;
            used.SetVector("_CameraPosition", transform.position);
        }

        private void AnimationStep()
        {
            if (textures.Count == 0)
                return;
            // Wraps by the list size: with three textures, the frames run 0, 1, 2, 0.
            animationFrame = (animationFrame + 1) % textures.Count;
            currentTex = textures[animationFrame];
            used.SetTexture("_MainTex", currentTex);
        }
    }
}
