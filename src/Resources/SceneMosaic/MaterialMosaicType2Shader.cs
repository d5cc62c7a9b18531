using UnityEngine;

/// <summary>
/// Inside the circle uCenter, uRadius (in pixels) each pixel takes the colour of the middle of its
/// cell: squares of uMosaicSize pixels from the image's origin, so stamping again changes nothing.
/// </summary>
public class MaterialMosaicType2Shader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("uMainTexture_TexelSize");
        Vector4 center = m.GetVector("uCenter");
        Vector2 p = new Vector2(uv.x * size.z, uv.y * size.w);
        if (Vector2.Distance(p, new Vector2(center.x, center.y)) > m.GetFloat("uRadius"))
        {
            return m.Sample("uMainTexture", uv);
        }
        Vector2 c = CellCenter(p, m.GetFloat("uMosaicSize"));
        // The texel under the cell's middle, so that no neighbouring cell bleeds in.
        float x = Mathf.Clamp(Mathf.FloorToInt(c.x), 0, size.z - 1) + 0.5f;
        float y = Mathf.Clamp(Mathf.FloorToInt(c.y), 0, size.w - 1) + 0.5f;
        return m.Sample("uMainTexture", new Vector2(x / size.z, y / size.w));
    }

    protected virtual Vector2 CellCenter(Vector2 p, float cell)
    {
        return new Vector2((Mathf.FloorToInt(p.x / cell) + 0.5f) * cell, (Mathf.FloorToInt(p.y / cell) + 0.5f) * cell);
    }
}
