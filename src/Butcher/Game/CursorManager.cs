/*
 * Keeps one cursor texture in static state and draws it centred on a given point at an integer
 * scale.
 */
using UnityEngine;
using UnityEngine.UI;

using Butcher.CameraUtils;
using UnityShared.Input;

namespace Butcher.Game
{
    public static class CursorManager
    {
        private static Texture2D currentCursor = null;

        public static void SetCursor(Texture2D cursor)
        {
            // A null argument keeps the current cursor, so ClearCursor is the only way to remove
            // it.
            if (cursor == null)
                return;

            currentCursor = cursor;
        }

        public static void ClearCursor()
        {
            currentCursor = null;
        }

        public static void DrawCursor(Vector2 pos, int scale)
        {
            if (currentCursor == null)
                return;

            int width = currentCursor.width * scale;
            int height = currentCursor.height * scale;
            // Centres the scaled texture. A 16-pixel texture at scale 2 is 32 wide, so x moves
            // back 16.5; y gets an extra 1 instead of 0.5.
            pos.x -= width * 0.5f + 0.5f;
            pos.y -= height * 0.5f + 1f;
            Graphics.DrawTexture(new Rect(pos, new Vector2(width, height)), currentCursor);
        }
    }
}
