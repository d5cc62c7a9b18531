using UnityEngine;

/// <summary>
/// The square around the circle uCenter, uRadius (in pixels) of uTexture, its alpha falling to 0
/// over the last uFeather pixels to the circle's edge.
/// </summary>
public class SceneCircleCopy_CopyFromShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("uTexture_TexelSize");
        Vector4 center = m.GetVector("uCenter");
        float radius = m.GetFloat("uRadius");
        Vector2 offset = new Vector2(uv.x - 0.5f, uv.y - 0.5f) * 2 * radius;
        Color c = m.Sample("uTexture", new Vector2((center.x + offset.x) / size.z, (center.y + offset.y) / size.w));
        c.a *= Mathf.Clamp((radius - offset.magnitude) / m.GetFloat("uFeather"), 0, 1);
        return c;
    }
}
