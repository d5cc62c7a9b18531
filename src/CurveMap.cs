/*
 * Answers, for integer grid positions, which sampled point of a spline's line is nearest, the side
 * of the curve the position lies on, and its distance. Results inside the rectangle given to the
 * constructor are computed on first request and cached in mMapData; positions outside it are
 * recomputed on every call. The spline's line points must already be sampled by its Refresh.
 */
using UnityEngine;

public class CurveMapData
{
  public Vector2 mNearestPoint;
  public int mNearestIndex;
  public int mSide;
  public float mDistance;
}

public class CurveMap
{
  public int mMinX;
  public int mMinY;
  public int mMaxX = -1;
  public int mMaxY = -1;
  public CurveMapData[,] mMapData;
  public CatmullRomSpline mCurve;

  public CurveMap(CatmullRomSpline curve, int minX=0, int minY=0, int maxX=-1, int maxY=-1)
  {
    mMinX = minX;
    mMinY = minY;
    mMaxX = maxX;
    mMaxY = maxY;
    mCurve = curve;

    int sizeX = maxX - minX + 1;
    int sizeY = maxY - minY + 1;
    // An empty or inverted range, such as the default max of -1, leaves no cache, and every lookup
    // then falls outside the bounds and is computed directly.
    if(sizeX > 0 && sizeY > 0)
    {
      mMapData = new CurveMapData[sizeX, sizeY];
    }
    else
    {
      mMapData = null;
    }
  }

  private CurveMapData CalculateMapData(int x, int y)
  {
    int nearestIndex = -1;
    Vector2 position = new Vector2(x, y);
    Vector2 nearestPoint = PNMath.GetNearestPoint(mCurve.mLinePoints, position, out nearestIndex);
    if(nearestIndex >= 0)
    {
      CurveMapData data = new CurveMapData();
      // The side is taken against the line segment that ends at the nearest index and starts one
      // point before it.
      Vector2 pointBegin = mCurve.mLinePoints[nearestIndex - 1];
      Vector2 pointEnd = mCurve.mLinePoints[nearestIndex];
      data.mNearestPoint = nearestPoint;
      data.mNearestIndex = nearestIndex;
      data.mSide = PNMath.GetSide(pointBegin, pointEnd, position);
      data.mDistance = Vector2.Distance(position, nearestPoint);
      return data;
    }

    return null;
  }

  public CurveMapData GetMapData(int x, int y)
  {
    CurveMapData mapData = null;
    if(x >= mMinX && x <= mMaxX && y >= mMinY && y <= mMaxY)
    {
      mapData = mMapData[x - mMinX, y - mMinY];
      // A null result is stored as null, so such positions are recalculated on each lookup.
      if(mapData == null)
      {
        mMapData[x - mMinX, y - mMinY] = CalculateMapData(x, y);
        mapData = mMapData[x - mMinX, y - mMinY];
      }
    }
    else
    {
      mapData = CalculateMapData(x, y);
    }

    return mapData;
  }

  public static Rect CalculateCurveBoundingBox(CatmullRomSpline curve)
  {
    float minX = float.MaxValue;
    float minY = float.MaxValue;
    float maxX = float.MinValue;
    float maxY = float.MinValue;
    for(int i=0; i<curve.mLinePointsCount; i++)
    {
      if(minX > curve.mLinePoints[i].x) { minX = curve.mLinePoints[i].x; }
      if(minY > curve.mLinePoints[i].y) { minY = curve.mLinePoints[i].y; }
      if(maxX < curve.mLinePoints[i].x) { maxX = curve.mLinePoints[i].x; }
      if(maxY < curve.mLinePoints[i].y) { maxY = curve.mLinePoints[i].y; }
    }

    Rect bound = new Rect();
    bound.xMin = minX;
    bound.yMin = minY;
    bound.xMax = maxX;
    bound.yMax = maxY;
    return bound;
  }
}
