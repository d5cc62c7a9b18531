using UnityEngine;

/// <summary>
/// The treated picture uTextureAfter where the mask uTextureMask is set, the picture before
/// elsewhere, blended by the mask.
/// </summary>
public class SceneSkin_MaskCombineShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        float mask = m.Sample("uTextureMask", uv).a;
        return Color.Lerp(m.Sample("uTextureBefore", uv), m.Sample("uTextureAfter", uv), mask);
    }
}
