using UnityEngine;

/// <summary>
/// The copy uTextureClone of the rectangle uRectClone (image pixels), moved, turned and scaled about
/// the rectangle's centre, laid over uTextureMain by its alpha; uMatrix maps the picture back into
/// the copy.
/// </summary>
public class SceneRegionClone_CloneShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Color main = m.Sample("uTextureMain", uv);
        Vector4 size = m.GetVector("uTextureMain_TexelSize");
        Vector4 rect = m.GetVector("uRectClone");
        Vector3 center = new Vector3((rect.x + rect.z) * 0.5f, (rect.y + rect.w) * 0.5f, 0);

        Vector3 q = m.GetMatrix("uMatrix").MultiplyPoint(new Vector3(uv.x * size.z, uv.y * size.w, 0) - center) + center;
        if (q.x < rect.x || q.y < rect.y || q.x >= rect.z || q.y >= rect.w)
        {
            return main;
        }

        Color clone = m.Sample("uTextureClone", new Vector2((q.x - rect.x) / (rect.z - rect.x), (q.y - rect.y) / (rect.w - rect.y)));
        Color result = Color.Lerp(main, clone, clone.a);
        result.a = main.a;
        return result;
    }
}
