/// <summary>The warped grid of SceneRegionPointWarp: the same as SceneCircleWarp's.</summary>
public class SceneRegionPointWarp_Grid2DShader : SceneCircleWarpGrid2DShader
{
}
