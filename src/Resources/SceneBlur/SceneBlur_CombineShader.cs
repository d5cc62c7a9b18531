using UnityEngine;

/// <summary>
/// uTextureDst with the blurred patch uTextureBlur, placed at uRectDst, inside the circle uCenter,
/// uRadius (in pixels); the rest unchanged.
/// </summary>
public class SceneBlur_CombineShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("uTextureDst_TexelSize");
        Vector4 center = m.GetVector("uCenter");
        Vector4 rect = m.GetVector("uRectDst");
        Vector2 q = new Vector2((uv.x - rect.x) / rect.z, (uv.y - rect.y) / rect.w);
        bool inRect = q.x >= 0 && q.x <= 1 && q.y >= 0 && q.y <= 1;
        if (inRect && Vector2.Distance(new Vector2(uv.x * size.z, uv.y * size.w), new Vector2(center.x, center.y)) < m.GetFloat("uRadius"))
        {
            return m.Sample("uTextureBlur", q);
        }
        return m.Sample("uTextureDst", uv);
    }
}
