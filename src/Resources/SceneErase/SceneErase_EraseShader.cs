using UnityEngine;

/// <summary>
/// Inside the circle uCenter, uRadius (in pixels) uTextureAfter fades to uTextureBefore: fully at
/// uFeather pixels in from the edge, not at all on it.
/// </summary>
public class SceneErase_EraseShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("uTextureAfter_TexelSize");
        Vector4 center = m.GetVector("uCenter");
        float d = Vector2.Distance(new Vector2(uv.x * size.z, uv.y * size.w), new Vector2(center.x, center.y));
        float weight = (m.GetFloat("uRadius") - d) / m.GetFloat("uFeather");
        return Color.Lerp(m.Sample("uTextureAfter", uv), m.Sample("uTextureBefore", uv), weight);
    }
}
