/// <summary>The hand drawn scene's eraser: the same as SceneErase's.</summary>
public class SceneHandDrawn_EraseShader : SceneErase_EraseShader
{
}
