/*
 * Brightens the red, green and blue of each pixel in place with v' = ln(v·(β−1)+1)/ln β, which
 * keeps 0 at 0 and 1 at 1 and, for β > 1, lifts the values in between; alpha is untouched. Setup
 * stores the array and β, and Run applies the curve unless β is 1.
 */
using System;
using UnityEngine;

/// <summary>
/// 美白滤镜
/// </summary>
public class PNImageFilterWhitening
{
    private Color[] mColorsSrc;
    private int mWidth;
    private int mHeight;
    private double mBeta;

    /// <summary>
    /// 设置
    /// </summary>
    public void Setup(Color[] colorsSrc, int width, int height,
        double beta)
    {
        mColorsSrc = colorsSrc;
        mWidth = width;
        mHeight = height;
        mBeta = beta;
    }

    /// <summary>
    /// 滤镜
    /// </summary>
    public void Run(float progressTotal, ref float progress)
    {
        // One part per pixel; the else branch adds the whole progressTotal at once.
        float part = progressTotal / (mWidth * mHeight);

        // At β = 1 the divisor ln β is zero, so the pixels are left as they are.
        if (mBeta != 1)
        {
            double beta = Math.Log(mBeta);

            for (int i = 0; i < mHeight; i++)
            {
                for (int j = 0; j < mWidth; j++)
                {
                    Color color = mColorsSrc[j + i * mWidth];
                    double r = color.r;
                    double g = color.g;
                    double b = color.b;

                    // E.g. β = 10 and v = 0.5 give ln 5.5 / ln 10 ≈ 0.74.
                    r = Math.Log(r * (mBeta - 1) + 1) / beta;
                    g = Math.Log(g * (mBeta - 1) + 1) / beta;
                    b = Math.Log(b * (mBeta - 1) + 1) / beta;

                    r = r > 1 ? 1 : r;
                    g = g > 1 ? 1 : g;
                    b = b > 1 ? 1 : b;

                    r = r < 0 ? 0 : r;
                    g = g < 0 ? 0 : g;
                    b = b < 0 ? 0 : b;

                    color.r = (float)r;
                    color.g = (float)g;
                    color.b = (float)b;
                    mColorsSrc[j + i * mWidth] = color;

                    // 更新进度
                    progress += part;
                }
            }
        }
        else
        {
            // 更新进度
            progress += progressTotal;
        }
    }
}
