using UnityEngine;

/// <summary>
/// uTextureMain with the disc uTextureCopy (2 uRadius pixels across) laid over it by its alpha,
/// centred on uCenter (in pixels).
/// </summary>
public class SceneCircleCopy_CopyToShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 size = m.GetVector("uTextureMain_TexelSize");
        Vector4 center = m.GetVector("uCenter");
        float across = m.GetFloat("uRadius") * 2;
        Vector2 q = new Vector2((uv.x * size.z - center.x) / across + 0.5f, (uv.y * size.w - center.y) / across + 0.5f);
        Color c = m.Sample("uTextureMain", uv);
        if (q.x < 0 || q.x > 1 || q.y < 0 || q.y > 1)
        {
            return c;
        }
        Color copy = m.Sample("uTextureCopy", q);
        Color result = Color.Lerp(c, copy, copy.a);
        result.a = c.a;
        return result;
    }
}
