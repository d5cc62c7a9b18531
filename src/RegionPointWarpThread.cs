/*
 * Warps the grid vertices that lie across a curve from a far reference point, in two steps.
 * Prepare classifies each vertex and stores a side flag and a falloff weight for it. It also
 * stores the grid range spanned by the warped vertices and the curve's bounding box. Process reads
 * all of these to move, scale or rotate the warped vertices of verticesBefore into
 * verticesCurrent, so Prepare must run first for the current grid, curve and mMouseBegin.
 */
using System;
using UnityEngine;

public class RegionPointWarpThread : PNThread
{
    public Grid2D mGrid;
	public CatmullRomSpline mCurve;
	public int mWarpType;
	public Vector2 mMouseBegin;
	public Vector2 mMouseNow;
    public Vector2 mWarpCenter;

	private Rect mBoundingBox;
    
    // Prepare结果
    private int[] mSideMapData;
    /// <summary>
    /// Both arrays are indexed like mGrid.mVertices: side 1 is left alone, side 0 is warped, and
    /// the weight stays 0 for side 1.
    /// </summary>
    private float[] mWarpMapData;
    /// <summary>
    /// The min starts at the vertex counts and the max at 0, so if no vertex is warped the min
    /// stays above the max and the loops in Process run zero times.
    /// </summary>
    private int mMinX;
    private int mMinY;
    private int mMaxX;
    private int mMaxY;

    public RegionPointWarpThread()
    {
    }

	public void Prepare()
    {
        mSideMapData = new int[mGrid.mVertexCount];
        mWarpMapData = new float[mGrid.mVertexCount];

        // init values
        mMinX = mGrid.mVertexCountX;
        mMinY = mGrid.mVertexCountY;
        mMaxX = 0;
        mMaxY = 0;

		mBoundingBox = CurveMap.CalculateCurveBoundingBox(mCurve);
		CurveMap curveDataMap = new CurveMap(mCurve, 0, 0, -1, -1);

        // A point far from the curve gives the reference side; a vertex whose side sign is
        // opposite to it gets warped.
        CurveMapData curveDataMapOrigin = curveDataMap.GetMapData(-10000000, -10000000);

        mProgress = 0;
        float scale = 1.0f / mGrid.mVertexCount;
        for (int y = 0; y < mGrid.mVertexCountY; ++y)
        {
            for (int x = 0; x < mGrid.mVertexCountX; ++x)
            {                
                int index = mGrid.VertexIndex(x, y);
                Vector2 pointBegin = mGrid.mVertices[index];
                int side = 1;
                float fWarpValue = 0.0f;

                if (mBoundingBox.Contains(pointBegin))
                {
                    // The lookup takes whole pixel coordinates, so the vertex position is
                    // truncated.
                    CurveMapData curveData = curveDataMap.GetMapData((int)pointBegin.x, (int)pointBegin.y);

                    if (curveData.mSide * curveDataMapOrigin.mSide < 0)
                    {
                        side = 0;
                        float distOriginToMouseBegin = Vector2.Distance(pointBegin, mMouseBegin);
                        float distOriginToKeyPoint = Vector2.Distance(pointBegin, curveData.mNearestPoint);
                        // The weight falls from 1 at the grab point to 0 on the curve: a distance
                        // of 30 to mMouseBegin and 10 to the nearest curve point gives 1 -
                        // 900/1600 = 0.4375, or about 0.19 after squaring.
                        fWarpValue = 1 - (distOriginToMouseBegin * distOriginToMouseBegin) / ((distOriginToMouseBegin + distOriginToKeyPoint) * (distOriginToMouseBegin + distOriginToKeyPoint));
                        fWarpValue *= fWarpValue;                    
                    }
                }

                // The min and max limits record the inside vertices, so Process scans the range
                // they span.
                if (side == 0)
                {
                    // update min max
                    if (mMinX > x)
                    {
                        mMinX = x;
                    }
                    if (mMaxX < x)
                    {
                        mMaxX = x;
                    }
                    if (mMinY > y)
                    {
                        mMinY = y;
                    }
                    if (mMaxY < y)
                    {
                        mMaxY = y;
                    }
                }

                mSideMapData[index] = side;
                mWarpMapData[index] = fWarpValue;
                mProgress += scale;
            }
        }
    }

	public void Process(Vector3[] verticesBefore, Vector3[] verticesCurrent)
	{
        Vector2 nMouseMove = mMouseNow - mMouseBegin;
        Vector2 center = mBoundingBox.center;
        // This is the ratio of the pointer's distances from the box center now and at drag start:
        // 150 over 100 gives 1.5, held to 0.2..2.
        float rateScale = Vector2.Distance(center, mMouseNow) / Vector2.Distance(center, mMouseBegin);
        rateScale = Mathf.Clamp(rateScale, 0.2f, 2.0f);
		// Degrees are converted to radians here, and the turn is held within plus or minus 30
		// degrees.
		float angle = PNMath.GetSide(center, mMouseBegin, mMouseNow) * Vector2.Angle(mMouseNow - center, mMouseBegin - center) * Mathf.PI / 180;
		angle = Mathf.Clamp(angle, -30 * Mathf.PI / 180, 30 * Mathf.PI / 180);

		mProgress = 0;
        float scale = 1.0f / mGrid.mVertexCount;
        // Upper bounds are inclusive, so the last row and column of the range are visited too.
        for (int i = mMinY; i <= mMaxY; ++i)
        {
            for (int j = mMinX; j <= mMaxX; ++j)
            {		
                int index = mGrid.VertexIndex(j, i);
				Vector2 pointBegin = verticesBefore[index];
                int side = mSideMapData[index];
                if (side == 1)
                {
                    continue;
                }
                float fWarpValue = mWarpMapData[index];

				// Each call starts again from verticesBefore, so effects do not accumulate.
				// Scaling blends the factor from 1 toward rateScale; for example, rateScale 1.5
				// with weight 0.5 gives 1.25.
				if (mWarpType == 0)
            	{
                    pointBegin += fWarpValue * nMouseMove;
            	}

            	if (mWarpType == 1)
            	{
                    pointBegin = center + (pointBegin - center) * ((rateScale - 1) * fWarpValue + 1);
            	}

            	if (mWarpType == 2)
            	{
                    pointBegin = PNMath.Rotate(center, pointBegin, -angle * fWarpValue);
            	}

				verticesCurrent[index] = pointBegin;
                mProgress += scale;
            }
        }
	}
}
