/*
 * Creates a sprite from the whole Texture when the object starts, then replaces the sprite's
 * default rectangle with a four-point, two-triangle shape given in texture pixels.
 */
using UnityEngine;
using UnityEngine.U2D;

public class SpriteShapeTest : MonoBehaviour
{
    public Texture2D Texture;

    private SpriteRenderer sr;

    private Vector2[] vertices;
    private ushort[] triangles;

    private void OnEnable()
    {
        // OnEnable runs before Start, so the renderer is stored before CreateSprite assigns to it.
        if (sr == null) sr = GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        CreateMeshData();
        CreateSprite();
    }

    private void CreateMeshData()
    {
        vertices = new Vector2[4]
        {
            new Vector2(0, 0),
            new Vector2(0, 13),
            new Vector2(16, 0),
            new Vector2(11, 16)
        };

        triangles = new ushort[6]
        {
            0, 1, 2,
            1, 2, 3
        };
    }

    private void CreateSprite()
    {
        sr.sprite = Sprite.Create(Texture, new Rect(0, 0, Texture.width, Texture.height), Vector2.zero, 16);
        // With the pivot at the bottom-left and 16 pixels per unit, the vertex (16, 0) ends up one
        // unit to the right of the object's origin.
        sr.sprite.OverrideGeometry(vertices, triangles);
    }

    private void CreateMesh()
    {
    }
}
