using UnityEngine;

/// <summary>
/// The skin mask, kept in every channel: uMode 1 adds the disc at uCenter (image pixels) whose edge
/// softens over uFeather inside uRadius, -1 takes it away, 0 clears the mask.
/// </summary>
public class SceneSkin_MaskShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        int mode = m.GetInt("uMode");
        if (mode == 0)
        {
            return Color.clear;
        }

        Vector4 size = m.GetVector("uTexture_TexelSize");
        Vector4 center = m.GetVector("uCenter");
        float radius = m.GetFloat("uRadius");
        float feather = m.GetFloat("uFeather");
        float distance = Vector2.Distance(new Vector2(uv.x * size.z, uv.y * size.w), new Vector2(center.x, center.y));
        float disc = Mathf.Clamp((radius - distance) / feather, 0, 1);

        float old = m.Sample("uTexture", uv).a;
        float mask = mode > 0 ? Mathf.Max(old, disc) : Mathf.Min(old, 1 - disc);
        return new Color(mask, mask, mask, mask);
    }
}
