/*
 * Wraps a titled ContextMenu for the block-script editor, built from a static item list that is
 * empty here, and forwards drawing with the scroll position to it.
 */
using Butcher.BlockScript.Nodes;
using UnityEngine;

namespace Butcher.BlockScript
{
    public class QuickAccessMenu
    {
        private static ContextMenuItem[] menuItems = new ContextMenuItem[] { };

        private ContextMenu quickAccessMenu;

        public QuickAccessMenu(BlockScriptEditor parent)
        {
            quickAccessMenu = new ContextMenu("Quick access:", menuItems, parent);
        }

        public void DrawMenu(Vector2 scrollView)
        {
            quickAccessMenu.DrawMenu(scrollView);
        }
    }
}
