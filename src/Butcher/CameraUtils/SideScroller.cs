/*
 * Moves the camera it sits on to follow a target transform, rounding the result to whole units,
 * and adds two decaying shakes: a random jitter and a directional kick. Both shake amounts are
 * LazyFloat or LazyVector2 values that Update drains linearly toward zero. The public offset is a
 * horizontal scroll offset that UpdateOffset mirrors onto the gameView child and that other code
 * adds to positions. Every position it writes keeps the z captured in Awake.
 */
using UnityEngine;
using Butcher.Core.GameMath;

namespace Butcher.CameraUtils
{
    public class SideScroller : MonoBehaviour
    {
        /// <summary>
        /// Added to the followed position before rounding.
        /// </summary>
        public Vector2 targetOffset = Vector2.zero;

        [SerializeField]
        public Vector2 offset = Vector2.zero;

        public Camera attachedCamera;
        
        public const int leftHUD = -24;
        public const int rightHUD = 24;

		private static SideScroller current;
        public static SideScroller Instance { get { return current; } }

		private Transform following;
        public Transform Following { get { return following; } set { following = value; } }

        [SerializeField]
        private Transform gameView;

        private Vector3 oldPosition;
        private Vector3 position;

        /// <summary>
        /// The setter moves the transform at once; while a target is followed, Update overwrites
        /// it.
        /// </summary>
        public Vector2 Position { get { return position; } set { position = new Vector3(value.x, value.y, originalZ); transform.position = position; } }

        /// <summary>
        /// Linear drain rates of 40 and 35 units per second.
        /// </summary>
        LazyVector2 directionalShake = new LazyVector2(Vector2.zero, 40);
        LazyFloat shake = new LazyFloat(0, 35);
        Vector2 shakeOffset = Vector2.zero;
        float shakeAngle, shakeRnd, originalZ;

        public void UpdateOffset(int newXOffset)
        {
            offset.x = newXOffset;
            Vector3 newPosition = gameView.transform.localPosition;
            // gameView moves opposite to the scroll, so content shifts left as offset.x grows.
            newPosition.x = -offset.x;
            newPosition.y = offset.y;
            gameView.transform.localPosition = newPosition;
        }

        void Awake()
        {
            current = this;
            attachedCamera = GetComponent<Camera>();

            originalZ = transform.position.z;
        }

        void Start()
        {
            oldPosition = transform.position;
            position = oldPosition;
        }

        public void DirectionalShake(Vector2 amount)
        {
            // The sum is clamped to the new kick's length, e.g. existing (3,0) plus new (0,4)
            // gives (3,4) with length 5, which is clamped to 4, giving (2.4,3.2).
            directionalShake.Value = Vector2.ClampMagnitude(amount + directionalShake.Value, amount.magnitude);
            directionalShake.target = Vector2.zero;
        }

        public void Shake(float amount)
        {
            // Takes the larger amount, so a weak shake does not cut short a strong one.
            shake.Value = Mathf.Max(shake.Value, amount);
            shake.target = 0;
        }

        void Update()
        {
            directionalShake.ProcessLinearFixed();
            shake.ProcessLinearFixed();

            if (shake.Value > 0)
            {
                // Picks a new random direction every second frame, with a radius capped at 10.
                if (Time.frameCount % 2 == 0)
                {
                    shakeAngle = Random.Range(0, Mathf.PI * 2);
                    shakeRnd = Random.Range(0, Mathf.Min(10, shake.Value));
                }

                // Moves halfway to the random point each frame, softening the jitter.
                shakeOffset += ((new Vector2(Mathf.Cos(shakeAngle), Mathf.Sin(shakeAngle)) * shakeRnd) - shakeOffset) * 0.5f;
            }
            else
            {
                shakeOffset = Vector2.zero;
            }

            if (directionalShake.Value.sqrMagnitude > 0)
            {
                shakeOffset += directionalShake.Value;
            }

            transform.position = position;

            if (following)
            {
                // Rounding keeps the camera on whole pixels.
                transform.position = position = new Vector3(Mathf.Round(following.position.x + shakeOffset.x + targetOffset.x),
                                                             Mathf.Round(following.position.y + shakeOffset.y + targetOffset.y),
                                                             originalZ);
            }
        }
    }
}
