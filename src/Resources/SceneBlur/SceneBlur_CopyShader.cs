using UnityEngine;

/// <summary>
/// The square around the brush: the part of uTextureSrc at offset uRectSrc.xy and size uRectSrc.zw,
/// as fractions of the source.
/// </summary>
public class SceneBlur_CopyShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 rect = m.GetVector("uRectSrc");
        return m.Sample("uTextureSrc", new Vector2(rect.x + uv.x * rect.z, rect.y + uv.y * rect.w));
    }
}
