using UnityEngine;

/// <summary>
/// Pass 0 downsamples uTexture into the (smaller) target, four taps half a texel apart; pass 1
/// blurs along y, pass 2 along x, with seven Gaussian taps uSamplerOffset texels apart.
/// </summary>
public class SceneBlur_RapidBlurShader : Shader
{
    private static readonly float[] sWeights = { 0.0205f, 0.0855f, 0.232f, 0.324f, 0.232f, 0.0855f, 0.0205f };

    public override int passCount { get { return 3; } }

    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Vector4 texel = m.GetVector("uTexture_TexelSize");
        if (pass == 0)
        {
            float dx = texel.x * 0.5f, dy = texel.y * 0.5f;
            return (m.Sample("uTexture", new Vector2(uv.x - dx, uv.y - dy)) + m.Sample("uTexture", new Vector2(uv.x + dx, uv.y - dy))
                + m.Sample("uTexture", new Vector2(uv.x - dx, uv.y + dy)) + m.Sample("uTexture", new Vector2(uv.x + dx, uv.y + dy))) * 0.25f;
        }
        float offset = m.GetFloat("uSamplerOffset");
        Vector2 step = pass == 1 ? new Vector2(0, texel.y * offset) : new Vector2(texel.x * offset, 0);
        Color sum = Color.clear;
        for (int k = -3; k <= 3; k++)
        {
            sum += m.Sample("uTexture", uv + step * k) * sWeights[k + 3];
        }
        return sum;
    }
}
