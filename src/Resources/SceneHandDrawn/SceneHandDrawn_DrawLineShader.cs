using UnityEngine;

/// <summary>
/// _MainTex with a line from uStart to uEnd (in pixels, round ends), uWidth wide, in uColor laid
/// over it by uColor's alpha.
/// </summary>
public class SceneHandDrawn_DrawLineShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("_MainTex_TexelSize");
        Vector4 start = m.GetVector("uStart"), end = m.GetVector("uEnd");
        Vector2 a = new Vector2(start.x, start.y), ab = new Vector2(end.x, end.y) - a;
        Vector2 ap = new Vector2(uv.x * size.z, uv.y * size.w) - a;
        float length2 = Vector2.Dot(ab, ab);
        float t = length2 > 0 ? Mathf.Clamp(Vector2.Dot(ap, ab) / length2, 0, 1) : 0;
        Color c = m.Sample("_MainTex", uv);
        if ((ap - ab * t).magnitude > m.GetFloat("uWidth") * 0.5f)
        {
            return c;
        }
        Color color = m.GetColor("uColor");
        return Color.Lerp(c, new Color(color.r, color.g, color.b, 1), color.a);
    }
}
