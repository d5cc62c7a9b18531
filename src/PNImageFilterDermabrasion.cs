/*
 * Smooths an image's colour channels in place with an edge-aware recursive filter. Setup stores
 * the pixel array, its size and the parameters. Run turns each channel into a 0..255 plane,
 * filters one copy rows then columns and another copy columns then rows, and writes the average of
 * the two back into the same array. Each one-dimensional pass adds a left-to-right recursion to a
 * right-to-left one and subtracts the input scaled by RunGain; both recursions read the mC that
 * CalculateC derives first.
 */
using System;
using UnityEngine;

/// <summary>
/// 磨皮滤镜
/// </summary>
public class PNImageFilterDermabrasion
{
    public const double mZeta3 = 1.20205690315959428540;

    /// <summary>
    /// Kernel choice: 0 exp, 1 sech, 2 tanh, 3 (1 + tanh) / 2. Any other value matches no case, so
    /// mC stays unchanged and each pass only scales the end sample of its segment.
    /// </summary>
    private int mRangeFilter;
    /// <summary>
    /// Read and overwritten by Run. Setup keeps the caller's array by reference, so the caller's
    /// own array receives the result.
    /// </summary>
    private Color[] mColorsSrc;
    private int mWidth;
    private int mHeight;
    /// <summary>
    /// Kernel scale set by CalculateC and read by each forward and backward pass.
    /// </summary>
    private double mC;
    /// <summary>
    /// Each pass uses a = 1 - mSpatialDecay, which is 0.98 by default; the closer mSpatialDecay is
    /// to 0, the further smoothing carries along a line.
    /// </summary>
    private double mSpatialDecay = 0.02;                     // 空间衰减系数
    /// <summary>
    /// Compared with differences measured in 0..255 units. For the exp and sech kernels a larger
    /// value keeps the weight high for bigger differences, so fewer edges are preserved.
    /// </summary>
    private double mPhotoMetricsStandardDeviation = 20.0;    // 灰度变换标准差
    /// <summary>
    /// Channels 0..mChannel-1 map to r, g, b, a; with 3 the alpha component is left as read.
    /// </summary>
    private int mChannel = 3;                                // 通道数

    /// <summary>
    /// 设置
    /// </summary>
    public void Setup(Color[] colorsSrc, int width, int height, int rangeFilter,
        double spatialDecay, double photoMetricsStandardDeviation)
    {
        mColorsSrc = colorsSrc;
        mWidth = width;
        mHeight = height;
        mRangeFilter = rangeFilter;
        mSpatialDecay = spatialDecay;
        mPhotoMetricsStandardDeviation = photoMetricsStandardDeviation;
    }

    /// <summary>
    /// 滤镜
    /// </summary>
    public void Run(float progressTotal, ref float progress)
    {
        // Each channel adds 2 + 3 + 3 + 2 = 10 of these 40 parts to progress.
        float part = progressTotal / 40;

        // Two copies of the current channel, one for each pass order; both are refilled for every
        // channel.
        float[] dataHorizontalVertical = new float[mWidth * mHeight];
        float[] dataVerticalHorizontal = new float[mWidth * mHeight];

        for (int channelIndex = 0; channelIndex < mChannel; channelIndex++)
        {
            // 分通道像素值
            for (int y = 0; y < mHeight; y++)
            {
                for (int x = 0; x < mWidth; x++)
                {
                    Color color = mColorsSrc[x + y * mWidth];

                    float value = 0;
                    if (channelIndex == 0) value = color.r;
                    if (channelIndex == 1) value = color.g;
                    if (channelIndex == 2) value = color.b;
                    if (channelIndex == 3) value = color.a;

                    dataHorizontalVertical[x + y * mWidth] = value * 255;
                    dataVerticalHorizontal[x + y * mWidth] = value * 255;
                }
            }

            // 计算滤镜参数
            CalculateC();

            // 更新进度
            progress += part * 2;

            // （横->竖）
            RunHorizontalVertical(dataHorizontalVertical);

            // 更新进度
            progress += part * 3;

            // （竖->横）
            RunVerticalHorizontal(dataVerticalHorizontal);

            // 更新进度
            progress += part * 3;

            for (int y = 0; y < mHeight; y++)
            {
                for (int x = 0; x < mWidth; x++)
                {
                    Color color = mColorsSrc[x + y * mWidth];

                    // Averages the two orders so neither row-first nor column-first filtering
                    // decides alone; e.g. 100 and 110 give 105, which is stored as about 0.412.
                    float value = (dataHorizontalVertical[x + y * mWidth] + dataVerticalHorizontal[x + y * mWidth]) * 0.5f;

                    if (channelIndex == 0) color.r = value / 255.0f;
                    if (channelIndex == 1) color.g = value / 255.0f;
                    if (channelIndex == 2) color.b = value / 255.0f;
                    if (channelIndex == 3) color.a = value / 255.0f;

                    mColorsSrc[x + y * mWidth] = color;
                }
            }

            // 更新进度
            progress += part * 2;
        }
    }

    /// <summary>
    /// （竖->横）
    /// </summary>
    private void RunVerticalHorizontal(float[] data)
    {
        // Transposes to column-major, filters each column, transposes back, filters each row, and
        // writes the result into data.
        int length = mWidth * mHeight;

        double[] dataDouble = new double[length];

        // 数据先按纵向转置
        int counter = 0;
        // Pixel (x, y) at x + y*mWidth moves to y + x*mHeight, so each column becomes a contiguous
        // run; e.g. with width 3 and height 2, (1, 0) moves from index 1 to 2.
        for (int i = 0; i < mHeight; i++)
        {
            int j = i;
            for (int k = 0; k < mWidth; k++)
            {
                dataDouble[j] = data[counter++];
                j += mHeight;
            }
        }

        // The forward and backward passes each need the unfiltered line, so each gets its own copy
        // while dataDouble itself is scaled by RunGain.
        double[] dataT1 = (double[])dataDouble.Clone();
        double[] dataT2 = (double[])dataDouble.Clone();

        for (int i = 0; i < mWidth; i++)
        {
            RunProgressive(dataT1, i * mHeight, mHeight, 1 - mSpatialDecay);
            RunGain(dataDouble, i * mHeight, mHeight, 1 - mSpatialDecay);
            RunRegressive(dataT2, i * mHeight, mHeight, 1 - mSpatialDecay);
        }

        // The result is forward + backward - gain·input. For a flat line c with a = 0.98, each
        // one-way pass gives c/1.98 and the gain term is 0.02c/1.98, which sum to exactly c.
        for (int i = 0, count = data.Length; i < count; i++)
        {
            dataT2[i] += dataT1[i] - dataDouble[i];
        }

        // 数据再按横向顺序转置回来
        counter = 0;
        for (int i = 0; i < mWidth; i++)
        {
            int j = i;

            for (int k = 0; k < mHeight; k++)
            {
                dataDouble[j] = dataT2[counter++];
                j += mWidth;
            }
        }

        dataT1 = (double[])dataDouble.Clone();
        dataT2 = (double[])dataDouble.Clone();

        for (int i = 0; i < mHeight; i++)
        {
            RunProgressive(dataT1, i * mWidth, mWidth, 1 - mSpatialDecay);
            RunGain(dataDouble, i * mWidth, mWidth, 1 - mSpatialDecay);
            RunRegressive(dataT2, i * mWidth, mWidth, 1 - mSpatialDecay);
        }

        for (int i = 0, count = data.Length; i < count; i++)
        {
            // The combined row result goes straight into the caller's float array, which Run
            // averages with the other order.
            data[i] = (float)(dataT1[i] - dataDouble[i] + dataT2[i]);
        }
    }

    /// <summary>
    /// （横->竖）
    /// </summary>
    private void RunHorizontalVertical(float[] data)
    {
        // Same steps in the opposite order: rows on the row-major data first, then columns after a
        // transpose, then a transpose back into data.
        double[] dataDouble = new double[mWidth * mHeight];

        for (int i = 0, count = data.Length; i < count; i++)
        {
            dataDouble[i] = data[i];
        }

        double[] dataT1 = (double[])dataDouble.Clone();
        double[] dataT2 = (double[])dataDouble.Clone();

        for (int i = 0; i < mHeight; i++)
        {
            RunProgressive(dataT1, i * mWidth, mWidth, 1 - mSpatialDecay);
            RunGain(dataDouble, i * mWidth, mWidth, 1 - mSpatialDecay);
            RunRegressive(dataT2, i * mWidth, mWidth, 1 - mSpatialDecay);
        }

        for (int i = 0, count = data.Length; i < count; i++)
        {
            dataT2[i] += dataT1[i] - dataDouble[i];
        }

        // 数据转置为纵向数据
        int counter = 0;
        for (int i = 0; i < mHeight; i++)
        {
            int j = i;

            for (int k = 0; k < mWidth; k++)
            {
                dataDouble[j] = dataT2[counter++];
                j += mHeight;
            }
        }

        dataT1 = (double[])dataDouble.Clone();
        dataT2 = (double[])dataDouble.Clone();

        for (int i = 0; i < mWidth; i++)
        {
            RunProgressive(dataT1, i * mHeight, mHeight, 1 - mSpatialDecay);
            RunGain(dataDouble, i * mHeight, mHeight, 1 - mSpatialDecay);
            RunRegressive(dataT2, i * mHeight, mHeight, 1 - mSpatialDecay);
        }

        for (int i = 0, count = data.Length; i < count; i++)
        {
            dataT2[i] += dataT1[i] - dataDouble[i];
        }

        // 数据转置为横向数据
        counter = 0;

        // Column-major back to row-major, written into data as float, so no separate final copy is
        // needed.
        for (int i = 0; i < mWidth; i++)
        {
            int j = i;

            for (int k = 0; k < mHeight; k++)
            {
                data[j] = (float)dataT2[counter++];
                j += mWidth;
            }
        }
    }

    /// <summary>
    /// 增益
    /// </summary>
    private void RunGain(double[] data, int startIndex, int length, double spatialContraDecay)
    {
        // With a = 0.98 the factor is 0.02 / 1.98 ≈ 0.0101, the amount by which two one-way passes
        // over a flat line overshoot the input.
        double gainCoefficient = (1 - spatialContraDecay) / (1 + spatialContraDecay);

        for (int i = startIndex; i < startIndex + length; i++)
        {
            data[i] *= gainCoefficient;
        }
    }

    /// <summary>
    /// 滤镜正向处理
    /// </summary>
    private void RunProgressive(double[] data, int startIndex, int length, double spatialContraDecay)
    {
        // Recursion in place along one segment, left to right. Outputs stay scaled by 1/(1+a), so
        // the previous output is multiplied by the gain before its difference d from the new input
        // is taken.
        double gainCoefficient = 1 + spatialContraDecay;
        double multiC = 0;
        data[startIndex] /= gainCoefficient;

        switch (mRangeFilter)
        {
            case 0: // exp
                {
                    for (int i = startIndex + 1; i < startIndex + length; i++)
                    {
                        // Weight a·exp(mC·d²) with negative mC: at deviation 20, d = 0 gives 0.98
                        // and d = 20 gives 0.98·e^-0.5 ≈ 0.59, so the output follows large jumps
                        // more closely.
                        multiC = data[i] - gainCoefficient * data[i - 1];
                        multiC = spatialContraDecay * Math.Exp(mC * multiC * multiC);
                        // For a flat input c the output stays c/(1+a) whatever the weight m, since
                        // c/(1+a)·m + c(1-m)/(1+a) = c/(1+a).
                        data[i] = data[i - 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
            case 1: // sech
                {
                    for (int i = startIndex + 1; i < startIndex + length; i++)
                    {
                        // Weight a/cosh(mC·d): equal to a at d = 0 and falling as |d| grows.
                        multiC = spatialContraDecay / Math.Cosh(mC * (data[i] - gainCoefficient * data[i - 1]));
                        data[i] = data[i - 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
            case 2: // tanh
                {
                    for (int i = startIndex + 1; i < startIndex + length; i++)
                    {
                        multiC = data[i] - gainCoefficient * data[i - 1];
                        // Weight a·tanh(mC·d): signed, 0 at d = 0, and approaching ±a as |d|
                        // grows.
                        multiC = spatialContraDecay * Math.Tanh(mC * multiC);
                        data[i] = data[i - 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
            case 3: // (1 + tanh) / 2
                {
                    for (int i = startIndex + 1; i < startIndex + length; i++)
                    {
                        multiC = data[i] - gainCoefficient * data[i - 1];
                        // The weight lies between 0 and a and equals a/2 at d = 0.
                        multiC = spatialContraDecay * (1 + Math.Tanh(mC * multiC)) * 0.5;
                        data[i] = data[i - 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// 滤镜逆向处理
    /// </summary>
    private void RunRegressive(double[] data, int startIndex, int length, double spatialContraDecay)
    {
        // Mirror of RunProgressive: starts at the segment's last sample and walks back to
        // startIndex, comparing each sample with the output after it.
        double gainCoefficient = 1 + spatialContraDecay;
        double multiC = 0;
        data[startIndex + length - 1] /= gainCoefficient;

        switch (mRangeFilter)
        {
            case 0: // exp
                {
                    for (int i = startIndex + length - 2; i >= startIndex; i--)
                    {
                        multiC = data[i] - gainCoefficient * data[i + 1];
                        multiC = spatialContraDecay * Math.Exp(mC * multiC * multiC);
                        data[i] = data[i + 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
            case 1: // sech
                {
                    for (int i = startIndex + length - 2; i >= startIndex; i--)
                    {
                        multiC = spatialContraDecay / Math.Cosh(mC * (data[i] - gainCoefficient * data[i + 1]));
                        data[i] = data[i + 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
            case 2: // tanh
                {
                    for (int i = startIndex + length - 2; i >= startIndex; i--)
                    {
                        multiC = data[i] - gainCoefficient * data[i + 1];
                        multiC = spatialContraDecay * Math.Tanh(mC * multiC);
                        data[i] = data[i + 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
            case 3: // (1 + tanh) / 2
                {
                    for (int i = startIndex + length - 2; i >= startIndex; i--)
                    {
                        multiC = data[i] - gainCoefficient * data[i + 1];
                        multiC = spatialContraDecay * (1 + Math.Tanh(mC * multiC)) * 0.5;
                        data[i] = data[i + 1] * multiC + data[i] * (1 - multiC) / gainCoefficient;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// 计算滤镜参数
    /// </summary>
    private void CalculateC()
    {
        // Called by Run for each channel; the value depends only on the kernel and the deviation,
        // so repeated calls give the same mC.
        switch (mRangeFilter)
        {
            case 0: // exp
                {
                    // Deviation 20 gives mC = -1/800 = -0.00125.
                    mC = -1 / (2 * Math.Pow(mPhotoMetricsStandardDeviation, 2)); // -0.5/(f^2)
                }
                break;
            case 1: // sech
                {
                    // Deviation 20 gives mC = π/40 ≈ 0.0785.
                    mC = Mathf.PI / (2 * mPhotoMetricsStandardDeviation);        // π/(2*f)
                }
                break;
            case 2: // tanh
                {
                    // The cube root uses the squared deviation, so sign supplies the deviation's
                    // sign; deviation 20 gives mC = (0.75·mZeta3/400)^(1/3) ≈ 0.131.
                    int sign = mPhotoMetricsStandardDeviation < 0 ? -1 : ((mPhotoMetricsStandardDeviation == 0) ? 0 : 1);
                    mC = Math.Pow(0.75 * mZeta3 / Math.Pow(mPhotoMetricsStandardDeviation, 2), 1 / 3d);
                    mC *= sign;
                }
                break;
            case 3: // (1 + tanh) / 2
                {
                    int sign = mPhotoMetricsStandardDeviation < 0 ? -1 : ((mPhotoMetricsStandardDeviation == 0) ? 0 : 1);
                    mC = Math.Pow(0.75 * mZeta3 / Math.Pow(mPhotoMetricsStandardDeviation, 2), 1 / 3d);
                    mC *= sign;
                }
                break;
        }
    }
}
