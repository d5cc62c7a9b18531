/*
 * Warps the part of a 2D grid mesh that lies inside an outer closed curve, weighting vertices by
 * where they sit relative to an inner curve. Prepare classifies every grid vertex once against
 * both curves and stores a side code, a weight and the index bounds of the vertices that move.
 * Process reuses that data on each drag step to translate, scale or rotate those vertices about
 * the inner curve's bounding-box centre. It reads start positions from one array and writes
 * results into another. Prepare must run after mGrid and both curves are set and before Process,
 * and again whenever the curves change.
 */
using UnityEngine;

public class RegionWarpThread : PNThread
{
	public Grid2D mGrid;

	public CatmullRomSpline mCurveOuter;

	public CatmullRomSpline mCurveInner;

	/// <summary>
	/// Selects the transform in Process: 0 translates, 1 scales and 2 rotates; any other value
	/// writes vertices back at their starting positions.
	/// </summary>
	public int mWarpType;

	/// <summary>
	/// Drag start position in image space; Process derives the offset, the scale ratio and the
	/// angle from this and mMouseNow.
	/// </summary>
	public Vector2 mMouseBegin;

	public Vector2 mMouseNow;

	public Vector2 mWarpCenter;

	private Rect mBoundingBoxOuter;

	private Rect mBoundingBoxInner;

	/// <summary>
	/// Per-vertex side code from Prepare: 0 inside the inner curve, 1 inside the outer curve but
	/// not the inner one, 2 not moved.
	/// </summary>
	private int[] mSideMapData;

	/// <summary>
	/// Per-vertex weight from 0 to 1 that scales how far each vertex follows the warp.
	/// </summary>
	private float[] mWarpMapData;

	/// <summary>
	/// Inclusive index bounds of the vertices whose side code is not 2.
	/// </summary>
	private int mMinX;

	private int mMinY;

	private int mMaxX;

	private int mMaxY;

	/// <summary>
	/// Builds the side and weight maps on the calling thread, advancing mProgress by one share per
	/// vertex.
	/// </summary>
	public void Prepare()
	{
		mSideMapData = new int[mGrid.mVertexCount];
		mWarpMapData = new float[mGrid.mVertexCount];
		// Bounds start inverted so the first moving vertex sets both ends; if nothing moves, min
		// stays above max and Process loops zero times.
		mMinX = mGrid.mVertexCountX;
		mMinY = mGrid.mVertexCountY;
		mMaxX = 0;
		mMaxY = 0;
		mBoundingBoxOuter = CurveMap.CalculateCurveBoundingBox(mCurveOuter);
		mBoundingBoxInner = CurveMap.CalculateCurveBoundingBox(mCurveInner);
		CurveMap curveDataMapOuter = new CurveMap(mCurveOuter, 0, 0, -1, -1);
		CurveMap curveDataMapInner = new CurveMap(mCurveInner, 0, 0, -1, -1);
		// Samples a point far from both curves as a reference, so a vertex whose side sign is
		// opposite to this sample counts as inside that curve.
		CurveMapData curveDataOriginOuter = curveDataMapOuter.GetMapData(-10000000, -10000000);
		CurveMapData curveDataOriginInner = curveDataMapInner.GetMapData(-10000000, -10000000);
		mProgress = 0f;
		float scale = 1f / mGrid.mVertexCount;
		for (int i = 0; i < mGrid.mVertexCountY; i++)
		{
			for (int j = 0; j < mGrid.mVertexCountX; j++)
			{
				int index = mGrid.VertexIndex(j, i);
				Vector2 pointBegin = mGrid.mVertices[index];
				int side = 2;
				float fWarpValue = 0f;
				// Vertices outside the outer curve's bounding box keep side 2 and weight 0 without
				// any curve lookup.
				if (mBoundingBoxOuter.Contains(pointBegin))
				{
					CurveMapData curveDataOuter = curveDataMapOuter.GetMapData((int)pointBegin.x, (int)pointBegin.y);
					if (curveDataOuter.mSide * curveDataOriginOuter.mSide < 0)
					{
						CurveMapData curveDataInner = curveDataMapInner.GetMapData((int)pointBegin.x, (int)pointBegin.y);
						if (curveDataInner.mSide * curveDataOriginInner.mSide < 0)
						{
							side = 0;
							fWarpValue = 1f;
						}
						else
						{
							side = 1;
							// Between the curves the weight falls from 1 at the inner curve to 0
							// at the outer one and is then squared; distances 1 to inner and 3 to
							// outer give 1 - 1/16 = 0.9375, squared about 0.879.
							float distToInnerCurve = Vector2.Distance(pointBegin, curveDataInner.mNearestPoint);
							float distToOuterCurve = Vector2.Distance(pointBegin, curveDataOuter.mNearestPoint);
							fWarpValue = 1f - distToInnerCurve * distToInnerCurve / ((distToInnerCurve + distToOuterCurve) * (distToInnerCurve + distToOuterCurve));
							fWarpValue *= fWarpValue;
						}
					}
				}
				// Collects the bounds of the vertices that move; Process loops only within these, and
				// the upper bounds are inclusive there.
				if (side != 2)
				{
					if (mMinX > j)
					{
						mMinX = j;
					}
					if (mMaxX < j)
					{
						mMaxX = j;
					}
					if (mMinY > i)
					{
						mMinY = i;
					}
					if (mMaxY < i)
					{
						mMaxY = i;
					}
				}
				mSideMapData[index] = side;
				mWarpMapData[index] = fWarpValue;
				mProgress += scale;
			}
		}
	}

	/// <summary>
	/// Writes only vertices inside the stored bounds with a side code other than 2, so
	/// verticesCurrent must already hold every other position.
	/// </summary>
	public void Process(Vector3[] verticesBefore, Vector3[] verticesCurrent)
	{
		Vector2 nMouseMove = mMouseNow - mMouseBegin;
		Vector2 center = mBoundingBoxInner.center;
		// Scale ratio is the pointer's distance from the centre now over its distance at drag
		// start, clamped to 0.5..1.5.
		float rateScale = Vector2.Distance(center, mMouseNow) / Vector2.Distance(center, mMouseBegin);
		rateScale = Mathf.Clamp(rateScale, 0.5f, 1.5f);
		// Signed angle in radians between the start and current pointer directions about the
		// centre, with the sign from PNMath.GetSide, clamped to plus or minus 30 degrees.
		float angle = PNMath.GetSide(center, mMouseBegin, mMouseNow) * Vector2.Angle(mMouseNow - center, mMouseBegin - center) * Mathf.PI / 180f;
		angle = Mathf.Clamp(angle, -30f * Mathf.PI / 180f, 30f * Mathf.PI / 180f);
		mProgress = 0f;
		float scale = 1f / mGrid.mVertexCount;
		for (int i = mMinY; i <= mMaxY; i++)
		{
			for (int j = mMinX; j <= mMaxX; j++)
			{
				int index = mGrid.VertexIndex(j, i);
				Vector2 pointBegin = verticesBefore[index];
				int side = mSideMapData[index];
				if (side == 2)
				{
					continue;
				}
				float fWarpValue = mWarpMapData[index];
				if (mWarpType == 0)
				{
					pointBegin += fWarpValue * nMouseMove;
				}
				if (mWarpType == 1)
				{
					// Factor blends from 1 by weight: ratio 1.5 with weight 0.5 gives a factor of
					// 1.25.
					pointBegin = center + (pointBegin - center) * ((rateScale - 1f) * fWarpValue + 1f);
				}
				if (mWarpType == 2)
				{
					pointBegin = PNMath.Rotate(center, pointBegin, -angle * fWarpValue);
				}
				verticesCurrent[index] = pointBegin;
				// Counts only moved vertices against the full vertex count.
				mProgress += scale;
			}
		}
	}
}
