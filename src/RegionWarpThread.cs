using UnityEngine;

/// <summary>
/// Computes per-vertex region masks from two curves, then displaces vertices for move, scale or
/// rotate.
/// </summary>
public class RegionWarpThread : PNThread
{
	public Grid2D mGrid;

	public CatmullRomSpline mCurveOuter;

	public CatmullRomSpline mCurveInner;

	public int mWarpType;

	public Vector2 mMouseBegin;

	public Vector2 mMouseNow;

	public Vector2 mWarpCenter;

	private Rect mBoundingBoxOuter;

	private Rect mBoundingBoxInner;

	private int[] mSideMapData;

	private float[] mWarpMapData;

	private int mMinX;

	private int mMinY;

	private int mMaxX;

	private int mMaxY;

	public void Prepare()
	{
		mSideMapData = new int[mGrid.mVertexCount];
		mWarpMapData = new float[mGrid.mVertexCount];
		mMinX = mGrid.mVertexCountX;
		mMinY = mGrid.mVertexCountY;
		mMaxX = 0;
		mMaxY = 0;
		mBoundingBoxOuter = CurveMap.CalculateCurveBoundingBox(mCurveOuter);
		mBoundingBoxInner = CurveMap.CalculateCurveBoundingBox(mCurveInner);
		CurveMap curveMap = new CurveMap(mCurveOuter, 0, 0, -1, -1);
		CurveMap curveMap2 = new CurveMap(mCurveInner, 0, 0, -1, -1);
		// A point far outside any image; its side value gives the sign for "outside", so a vertex
		// is inside a curve when its side has the opposite sign.
		int num = -10000000;
		int num2 = -10000000;
		CurveMapData curveMapData = curveMap.GetMapData(num, num2);
		CurveMapData curveMapData2 = curveMap2.GetMapData(num, num2);
		mProgress = 0f;
		float num3 = 1f / (float)mGrid.mVertexCount;
		for (int i = 0; i < mGrid.mVertexCountY; i++)
		{
			for (int j = 0; j < mGrid.mVertexCountX; j++)
			{
				int num4 = mGrid.VertexIndex(j, i);
				Vector2 vector = mGrid.mVertices[num4];
				// 2 = outside outer (fixed), 0 = inside inner (full warp weight 1), 1 = band
				// between (blended weight).
				int num5 = 2;
				float num6 = 0f;
				if (mBoundingBoxOuter.Contains(vector))
				{
					CurveMapData mapData = curveMap.GetMapData((int)vector.x, (int)vector.y);
					if (mapData.mSide * curveMapData.mSide < 0)
					{
						CurveMapData mapData2 = curveMap2.GetMapData((int)vector.x, (int)vector.y);
						if (mapData2.mSide * curveMapData2.mSide < 0)
						{
							num5 = 0;
							num6 = 1f;
						}
						else
						{
							num5 = 1;
							float num7 = Vector2.Distance(vector, mapData2.mNearestPoint);
							float num8 = Vector2.Distance(vector, mapData.mNearestPoint);
							// Weight falls from 1 at the inner curve to 0 at the outer. Example:
							// distances 1 to inner and 3 to outer give 1 - 1/16 = 0.9375, squared
							// to about 0.879.
							num6 = 1f - num7 * num7 / ((num7 + num8) * (num7 + num8));
							num6 *= num6;
						}
					}
				}
				// Collects the bounds of the vertices that move; Process loops only within these, and
				// the upper bounds are inclusive there.
				if (num5 != 2)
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
				mSideMapData[num4] = num5;
				mWarpMapData[num4] = num6;
				mProgress += num3;
			}
		}
	}

	public void Process(Vector3[] verticesBefore, Vector3[] verticesCurrent)
	{
		Vector2 vector = mMouseNow - mMouseBegin;
		Vector2 center = mBoundingBoxInner.center;
		// Scale is the ratio of cursor distances from the inner box centre, limited to 0.5 to 1.5;
		// a drag started on the centre divides by zero.
		float num = Vector2.Distance(center, mMouseNow) / Vector2.Distance(center, mMouseBegin);
		num = Mathf.Clamp(num, 0.5f, 1.5f);
		// Angle in radians, signed by which side of the centre-to-start line the cursor is.
		float num2 = PNMath.GetSide(mBoundingBoxInner.center, mMouseBegin, mMouseNow) * Vector2.Angle(mMouseNow - mBoundingBoxInner.center, mMouseBegin - mBoundingBoxInner.center) * Mathf.PI / 180f;
		num2 = Mathf.Clamp(num2, -30f * Mathf.PI / 180f, 30f * Mathf.PI / 180f);
		mProgress = 0f;
		float num3 = 1f / (float)mGrid.mVertexCount;
		for (int i = mMinY; i <= mMaxY; i++)
		{
			for (int j = mMinX; j <= mMaxX; j++)
			{
				int num4 = mGrid.VertexIndex(j, i);
				Vector2 vector2 = verticesBefore[num4];
				int num5 = mSideMapData[num4];
				if (num5 == 2)
				{
					continue;
				}
				float num6 = mWarpMapData[num4];
				if (mWarpType == 0)
				{
					vector2 += num6 * vector;
				}
				if (mWarpType == 1)
				{
					// Blends scale by weight: weight 0 leaves the vertex, weight 1 applies the
					// full factor.
					vector2 = center + (vector2 - center) * ((num - 1f) * num6 + 1f);
				}
				if (mWarpType == 2)
				{
					vector2 = PNMath.Rotate(center, vector2, 0f - num2 * num6);
				}
				verticesCurrent[num4] = vector2;
				mProgress += num3;
			}
		}
	}
}
