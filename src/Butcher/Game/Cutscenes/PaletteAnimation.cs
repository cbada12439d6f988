/*
 * Writes the public time value into the renderer's _CustomTime shader property through a
 * MaterialPropertyBlock every frame, in edit mode too. In the editor, missing references trigger a
 * Refresh. If they are still missing, invalid is set and the error is thrown once, and updates
 * stop until Refresh is run from the context menu; outside the editor, missing references are
 * silently skipped.
 */
using System;
using UnityEngine;

namespace Butcher.Game.Cutscenes
{
	[ExecuteInEditMode]
	public class PaletteAnimation : MonoBehaviour
	{
		Renderer paletteRenderer;

		MaterialPropertyBlock block;

		public float time;

		bool invalid;

		void Start()
		{
			Refresh();
			block.SetFloat("_CustomTime", time);
			paletteRenderer.SetPropertyBlock(block);
		}

		[ContextMenu("Refresh")]
		void Refresh()
		{
			paletteRenderer = GetComponent<Renderer>();
			block = new MaterialPropertyBlock();
			invalid = false; // retry
		}

		void Update()
		{
			if (invalid)
			{
				return;
			}

			if (paletteRenderer != null && block != null)
			{
				block.SetFloat("_CustomTime", time);
				paletteRenderer.SetPropertyBlock(block);
			}
			else
			{
				if (Application.isEditor)
				{
					Refresh();

					if (paletteRenderer == null || block == null)
					{
						invalid = true;
						throw new Exception("Attach renderer to this object and call Refresh().");
					}
				}
			}
		}
	}
}
