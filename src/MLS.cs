/*
 * Warps a single 2D point by an affine moving-least-squares fit between source control points p
 * and target control points q. Each control point is weighted by inverse fourth power of its
 * distance to the query point. The fit uses weighted centroids and two 2×2 moment matrices, which
 * gives the local linear map applied to the query point. Degenerate fits fall back to a pure
 * translation by the centroid offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class MLS
{
    public List<Vector2> mControlPointsBefore = null;
    public List<Vector2> mControlPointsAfter = null;

    /// <summary>
    /// q must have at least as many entries as p, because q is indexed with p's indices.
    /// </summary>
    public static Vector2 Run2(List<Vector2> p, List<Vector2> q, Vector2 t)
    {
        List<float> weights = new List<float>();

        // With no control points there is nothing to fit, so t is returned unchanged.
        if (p.Count == 0)
        {
            return t;
        }

        Vector2 tq = new Vector2();
        float[,] A = new float[2, 2];
        float[,] B = new float[2, 2];
        float[,] M = new float[2, 2];

        weights.Clear();
        for (int i = 0; i < p.Count; ++i)
        {
            float w;
            // Weight is 1/d⁴, where d² is computed first and then squared; a control point 2 units
            // away gets 1/16, while one 1 unit away gets 1.
            if (p[i].x != t.x || p[i].y != t.y)
            {
                float dist = (p[i].x - t.x) * (p[i].x - t.x) + (p[i].y - t.y) * (p[i].y - t.y);
                dist = dist * dist;
                w = 1 / dist;
            }
            else
            {
                // A point sitting on a control point goes to that point's target.
                return q[i];
            }
            weights.Add(w);
        }

        // All weights are positive and finite here, so w_sum > 0 and the divisions below are
        // defined.
        Vector2 pc = new Vector2(), qc = new Vector2();
        float pcx = 0f, pcy = 0f, qcx = 0f, qcy = 0f, w_sum = 0f;
        for (int i = 0; i < weights.Count; ++i)
        {
            pcx += weights[i] * p[i].x;
            pcy += weights[i] * p[i].y;
            qcx += weights[i] * q[i].x;
            qcy += weights[i] * q[i].y;
            w_sum += weights[i];
        }
        pc.x = pcx / w_sum;
        pc.y = pcy / w_sum;
        qc.x = qcx / w_sum;
        qc.y = qcy / w_sum;

        for (int i1 = 0; i1 < 2; ++i1)
        {
            for (int i2 = 0; i2 < 2; ++i2)
            {
                A[i1, i2] = 0;
                B[i1, i2] = 0;
                M[i1, i2] = 0;
            }
        }
        // A accumulates w·p̂p̂ᵀ and B accumulates w·p̂q̂ᵀ, where p̂ and q̂ are points relative to
        // their centroids.
        for (int i = 0; i < p.Count; ++i)
        {
            float[] left1D = { p[i].x - pc.x, p[i].y - pc.y };
            float[,] left = new float[2, 1];
            left[0, 0] = p[i].x - pc.x;
            left[1, 0] = p[i].y - pc.y;
            float[] right = { q[i].x - qc.x, q[i].y - qc.y };
            float[,] temp = new float[2, 2];
            temp[0, 0] = left[0, 0] * left1D[0];
            temp[0, 1] = left[0, 0] * left1D[1];
            temp[1, 0] = left[1, 0] * left1D[0];
            temp[1, 1] = left[1, 0] * left1D[1];
            
            for (int i1 = 0; i1 < 2; ++i1)
            {
                for (int i2 = 0; i2 < 2; ++i2)
                {
                    A[i1, i2] += weights[i] * temp[i1, i2];
                }
            }

            temp[0, 0] = left[0, 0] * right[0];
            temp[0, 1] = left[0, 0] * right[1];
            temp[1, 0] = left[1, 0] * right[0];
            temp[1, 1] = left[1, 0] * right[1];
            for (int i1 = 0; i1 < 2; ++i1)
            {
                for (int i2 = 0; i2 < 2; ++i2)
                {
                    B[i1, i2] += weights[i] * temp[i1, i2];
                }
            }
        }
        float det = A[0, 0] * A[1, 1] - A[0, 1] * A[1, 0];
        
        // A near-singular A (e.g. p = (0,0),(2,0), t = (1,0): equal weights, pc = (1,0), A =
        // [[2,0],[0,0]], det = 0) cannot be inverted, so only the centroid shift is applied.
        if (det < 0.0000001f)
        {
            tq.x = (t.x) + qc.x - pc.x;
            tq.y = (t.y) + qc.y - pc.y;
            return tq;
        }
        // Closed-form inverse of the 2×2 matrix A, written back into A.
        float m00 = (A[1, 1] / det);
        float m01 = (-A[0, 1] / det);
        float m10 = (-A[1, 0] / det);
        float m11 = (A[0, 0] / det);
        A[0, 0] = m00;
        A[0, 1] = m01;
        A[1, 0] = m10;
        A[1, 1] = m11;

        // M = A⁻¹·B, the best-fit linear map from source to target offsets.
        M[0, 0] = A[0, 0] * B[0, 0] + A[0, 1] * B[1, 0];
        M[0, 1] = A[0, 0] * B[0, 1] + A[0, 1] * B[1, 1];
        M[1, 0] = A[1, 0] * B[0, 0] + A[1, 1] * B[1, 0];
        M[1, 1] = A[1, 0] * B[0, 1] + A[1, 1] * B[1, 1];
        
        // The offset of t from pc is treated as a row vector and multiplied by M, then re-anchored
        // at qc.
        float[] left4D = { t.x - pc.x, t.y - pc.y };
        float[,] right4D = new float[2, 1];
        right4D[0, 0] = left4D[0] * M[0, 0] + left4D[1] * M[1, 0];
        right4D[1, 0] = left4D[0] * M[0, 1] + left4D[1] * M[1, 1];
        tq.x = right4D[0, 0] + qc.x;
        tq.y = right4D[1, 0] + qc.y;
        
        return tq;
    }
}
