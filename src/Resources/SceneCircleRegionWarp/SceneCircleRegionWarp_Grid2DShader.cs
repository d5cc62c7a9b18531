/// <summary>The warped grid of SceneCircleRegionWarp: the same as SceneCircleWarp's.</summary>
public class SceneCircleRegionWarp_Grid2DShader : SceneCircleWarpGrid2DShader
{
}
