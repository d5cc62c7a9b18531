using UnityEngine;

/// <summary>
/// The warped grid of the warp tools: each vertex placed by uMatrix (the default vertex function), each pixel
/// _MainTex at the interpolated uv.
/// </summary>
public class SceneCircleWarpGrid2DShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        return m.Sample("_MainTex", uv);
    }
}
