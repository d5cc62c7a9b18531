/*
 * Warps the grid vertices on the far side of a curve from a reference point, working out each
 * vertex's weight on the fly instead of storing it. Preprocess fixes the bounding box and a
 * CurveMap limited to that box, and it must run before Process, which reads both. Process scans
 * the whole grid and writes only the warped vertices into verticesCurrent, leaving the others as
 * they were.
 */
using UnityEngine;

public class RegionPointWarpThread2 : PNThread
{
    public Grid2D mGrid;
	public CatmullRomSpline mCurve;
	public int mWarpType;
	public Vector2 mMouseBegin;
	public Vector2 mMouseNow;

	private CurveMap mCurveDataMap;
	private Rect mBoundingBox;

    public RegionPointWarpThread2()
    {
    }

	public void Preprocess()
    {
        mProgress = 0;

		mBoundingBox = CurveMap.CalculateCurveBoundingBox(mCurve);
		mCurveDataMap = new CurveMap(mCurve, (int)mBoundingBox.xMin, (int)mBoundingBox.yMin, (int)mBoundingBox.xMax, (int)mBoundingBox.yMax);

		float scale = 1.0f / mGrid.mVertexCount;
		for (int i = 0; i < mGrid.mVertexCountY; ++i)
        {
			for (int j = 0; j < mGrid.mVertexCountX; ++j)
            {		
				Vector2 pointBegin = mGrid.mVertices[mGrid.VertexIndex(j, i)];

				if (mBoundingBox.Contains(pointBegin))
				{
                	// The return value is not kept; Process looks the same points up again.
                	mCurveDataMap.GetMapData(
						(int)pointBegin.x,
						(int)pointBegin.y);
				}

                mProgress += scale;
            }
        }
    }

	public void Process(Vector3[] verticesBefore, Vector3[] verticesCurrent)
	{
		mProgress = 0;

        float scale = 1.0f / mGrid.mVertexCount;

		// The scale factor comes from horizontal drag relative to the box width: a width of 200
		// and a 60 move to the right give 1.3, held to 0.4..1.6.
		float rateMove = (mMouseNow.x - mMouseBegin.x + mBoundingBox.width) / mBoundingBox.width;
		rateMove = Mathf.Clamp(rateMove, 0.4f, 1.6f);

		// This is the signed turn of the pointer about the box center in radians, held to plus or
		// minus 30 degrees.
		float angle = -PNMath.GetSide(mBoundingBox.center, mMouseBegin, mMouseNow) * Vector2.Angle(mMouseNow - mBoundingBox.center, mMouseBegin - mBoundingBox.center) * Mathf.PI / 180;
		angle = Mathf.Clamp(angle, -30 * Mathf.PI / 180, 30 * Mathf.PI / 180);

		CurveMapData curveDataMapOrigin = mCurveDataMap.GetMapData(-10000000, -10000000);

		for (int i = 0; i < mGrid.mVertexCountY; ++i)
        {
			for (int j = 0; j < mGrid.mVertexCountX; ++j)
            {		
				Vector2 pointBegin = verticesBefore[mGrid.VertexIndex(j, i)];

				if (mBoundingBox.Contains(pointBegin))
				{
					CurveMapData curveData = mCurveDataMap.GetMapData(
						(int)pointBegin.x,
						(int)pointBegin.y);

					if (curveDataMapOrigin.mSide * curveData.mSide < 0)
					{
						float distOriginToMouseBegin = Vector2.Distance(pointBegin, mMouseBegin);
						float distOriginToKeyPoint = Vector2.Distance(pointBegin, curveData.mNearestPoint);
						float weight = 1 - (distOriginToMouseBegin * distOriginToMouseBegin) / ((distOriginToMouseBegin + distOriginToKeyPoint) * (distOriginToMouseBegin + distOriginToKeyPoint));
						weight *= weight;

						if (mWarpType == 0)
                		{
							Vector2 move = mMouseNow - mMouseBegin;
							pointBegin += weight * move;
						}

                		if (mWarpType == 1)
                		{
							// Scaling is about the drag start and divides by the blended factor,
							// so with rateMove above 1 the warped points move toward mMouseBegin:
							// rateMove 1.3 with weight 0.5 divides offsets by 1.15.
							pointBegin = mMouseBegin + (pointBegin - mMouseBegin) / ((rateMove - 1) * weight + 1);
                		}

                		if (mWarpType == 2)
                		{
                            pointBegin = PNMath.Rotate(mMouseBegin, pointBegin, -angle * weight);
                		}

						verticesCurrent[mGrid.VertexIndex(j, i)] = pointBegin;
					}
				}

                mProgress += scale;
            }
        }
	}

    /// <summary>
    /// Run is empty; the work happens only when a caller invokes Preprocess and Process.
    /// </summary>
    protected override void Run()
    {
    }
}
