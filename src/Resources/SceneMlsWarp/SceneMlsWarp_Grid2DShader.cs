/// <summary>The warped grid of SceneMlsWarp: the same as SceneCircleWarp's.</summary>
public class SceneMlsWarp_Grid2DShader : SceneCircleWarpGrid2DShader
{
}
