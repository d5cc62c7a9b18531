using UnityEngine;

/// <summary>
/// _MainTex resampled to the size of the target.
/// </summary>
public class SceneResizeShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        return m.Sample("_MainTex", uv);
    }
}
