/*
 * Renders a mesh with a material into a render texture. The source is bound as _MainTex and an
 * orthographic matrix sized to the source in pixels is passed as uMatrix; the previously active
 * target is then restored.
 */
using UnityEngine;

public class PNImageEffect
{
	// 使用给定的纹理(srcTexture)来进行图像效果，为纹理绘制一个到给定的纹理(dstTexture)。
	public static void Blit(Texture srcTexture, RenderTexture dstTexture, Mesh mesh, Material material)
	{
		RenderTexture previous = RenderTexture.active ;

		RenderTexture.active = dstTexture;

		// 将 正变换矩阵 传递给 Shader。

		Matrix4x4 lMatrix = Matrix4x4.Ortho(0, srcTexture.width, srcTexture.height, 0, -1, +1);

		// 处理Android下垂直颠倒现象。
		if(Application.platform == RuntimePlatform.Android)
		{
			// Swapping bottom and top makes y = 0 map to the bottom instead of the top.
			lMatrix = Matrix4x4.Ortho(0, srcTexture.width, 0, srcTexture.height, -1, +1);
		}

		material.SetMatrix("uMatrix", lMatrix);

		material.SetTexture("_MainTex", srcTexture);

		material.SetPass(0);		// 激活当前材质

		Graphics.DrawMeshNow(mesh, Matrix4x4.identity);		// 立即调用给定的网格

		RenderTexture.active = previous ;
	}
}
