using UnityEngine;

/// <summary>
/// Turns _MainTex clockwise by uRotation degrees about its centre, mirrored first when uIsFlip > 0;
/// with uIsWrapSize > 0 the output has the swapped size. Outside the source is transparent.
/// </summary>
public class SceneRotateShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("_MainTex_TexelSize");
        Vector2 output = m.GetFloat("uIsWrapSize") > 0 ? new Vector2(size.w, size.z) : new Vector2(size.z, size.w);
        Vector2 p = new Vector2((uv.x - 0.5f) * output.x, (uv.y - 0.5f) * output.y);
        float angle = m.GetFloat("uRotation") * Mathf.PI / 180.0f;
        Vector2 q = new Vector2(p.x * Mathf.Cos(angle) - p.y * Mathf.Sin(angle), p.x * Mathf.Sin(angle) + p.y * Mathf.Cos(angle));
        if (m.GetFloat("uIsFlip") > 0)
        {
            q.x = -q.x;
        }
        Vector2 source = new Vector2(q.x / size.z + 0.5f, q.y / size.w + 0.5f);
        if (source.x < 0 || source.x > 1 || source.y < 0 || source.y > 1)
        {
            return Color.clear;
        }
        return m.Sample("_MainTex", source);
    }
}
