/// <summary>The warped grid of SceneRegionWarp: the same as SceneCircleWarp's.</summary>
public class SceneRegionWarp_Grid2DShader : SceneCircleWarpGrid2DShader
{
}
