using UnityEngine;

/// <summary>
/// The part of _MainTex at offset uRectCrop.xy and size uRectCrop.zw, as fractions of the source.
/// </summary>
public class SceneCrop_CropImageShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 crop = m.GetVector("uRectCrop");
        return m.Sample("_MainTex", new Vector2(crop.x + uv.x * crop.z, crop.y + uv.y * crop.w));
    }
}
