using UnityEngine;

/// <summary>
/// Brightness scales the colour, saturation blends it with its luminance, contrast with mid grey;
/// 1, 1, 1 leaves it as it is.
/// </summary>
public class SceneColorAdjustShader : Shader
{
    public override Color Fragment(Material m, int pass, Vector2 uv)
    {
        Color c = m.Sample("_MainTex", uv);
        float brightness = m.GetFloat("mBrightness");
        float saturation = m.GetFloat("mSaturation");
        float contrast = m.GetFloat("mContrast");
        float r = c.r * brightness, g = c.g * brightness, b = c.b * brightness;
        float luminance = 0.2125f * r + 0.7154f * g + 0.0721f * b;
        return new Color(
            Adjust(r, luminance, saturation, contrast),
            Adjust(g, luminance, saturation, contrast),
            Adjust(b, luminance, saturation, contrast),
            c.a);
    }

    private static float Adjust(float value, float luminance, float saturation, float contrast)
    {
        value = luminance + (value - luminance) * saturation;
        return Mathf.Clamp(0.5f + (value - 0.5f) * contrast, 0, 1);
    }
}
