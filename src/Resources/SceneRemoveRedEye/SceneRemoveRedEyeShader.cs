using UnityEngine;

/// <summary>
/// Inside the circle uCenter, uRadius (in pixels) a red half again as strong as the mean of green
/// and blue is brought down to that mean; other colours stay.
/// </summary>
public class SceneRemoveRedEyeShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("uTexture_TexelSize");
        Vector4 center = m.GetVector("uCenter");
        Color c = m.Sample("uTexture", uv);
        float mean = (c.g + c.b) * 0.5f;
        float d = Vector2.Distance(new Vector2(uv.x * size.z, uv.y * size.w), new Vector2(center.x, center.y));
        if (d <= m.GetFloat("uRadius") && c.r > mean * 1.5f)
        {
            c.r = mean;
        }
        return c;
    }
}
