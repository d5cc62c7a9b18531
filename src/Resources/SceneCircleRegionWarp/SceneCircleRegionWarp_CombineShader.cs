using UnityEngine;

/// <summary>
/// uTextureTop over uTextureBottom by the top's alpha: the two warped layers of the cut picture.
/// </summary>
public class SceneCircleRegionWarp_CombineShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Color top = m.Sample("uTextureTop", uv);
        Color bottom = m.Sample("uTextureBottom", uv);
        Color c = Color.Lerp(bottom, top, top.a);
        c.a = top.a + bottom.a * (1 - top.a);
        return c;
    }
}
