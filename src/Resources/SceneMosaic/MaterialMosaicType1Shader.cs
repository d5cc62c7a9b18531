using UnityEngine;

/// <summary>
/// The other mosaic (loaded by the scene, not used): hexagonal cells whose centres are uMosaicSize
/// pixels apart, the nearest centre of two rectangular lattices offset by half a cell.
/// </summary>
public class MaterialMosaicType1Shader : MaterialMosaicType2Shader
{
    protected override Vector2 CellCenter(Vector2 p, float cell)
    {
        float w = cell, h = cell * 1.7320508f;
        Vector2 a = new Vector2((Mathf.FloorToInt(p.x / w) + 0.5f) * w, (Mathf.FloorToInt(p.y / h) + 0.5f) * h);
        Vector2 b = new Vector2(Mathf.RoundToInt(p.x / w) * w, Mathf.RoundToInt(p.y / h) * h);
        return Vector2.Distance(p, a) < Vector2.Distance(p, b) ? a : b;
    }
}
