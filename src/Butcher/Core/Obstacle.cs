/*
 * On Start, adds a child that copies this object's sprite, drawn with obstacleMaterial on the
 * FluidObstacle layer. The result is a second rendering of the same shape on that layer.
 */
using UnityEngine;

namespace Butcher.Core
{
public class Obstacle : MonoBehaviour
{
    public Material obstacleMaterial;

    void Start()
    {
        // We create a child with SpriteRenderer.
        GameObject childObject = new GameObject();
        childObject.transform.parent = this.transform;

        var renderer = childObject.AddComponent<SpriteRenderer>();

        // Requires a SpriteRenderer on this object. The sprite is copied only once, so later
        // sprite changes are not mirrored.
        renderer.sprite = this.GetComponent<SpriteRenderer>().sprite;
        renderer.material = obstacleMaterial;

        childObject.layer = LayerMask.NameToLayer("FluidObstacle");
    }
}
}
