/*
 * Turns a list of 2D input points into a uniform Catmull-Rom curve sampled at a fixed number of
 * points. Refresh must run after the inputs, mIsClosed or mLinePointsCount change: it pads the
 * inputs into control points, then samples the line points and their bounding rectangle. Fewer
 * than two inputs leave both arrays null.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatmullRomSpline
{
  public List<Vector2> mInputPoints { get; set; }
  public Vector2[] mControlPoints { get; private set; }
  public Vector2[] mLinePoints { get; private set; }
  public bool mIsClosed { get; set; }
  public Rect mBound { get; private set; }
  public int mLinePointsCount { get; set; }

  public CatmullRomSpline()
  {
    mInputPoints = new List<Vector2>();
    mLinePoints = null;
    mControlPoints = null;
    mLinePointsCount = 100;
    mIsClosed = false;
  }

  public virtual void Refresh()
  {
    CalculateControlPoints();
    CalculateLinePoints();
  }

  public virtual void Clear()
  {
    mInputPoints.Clear();
    mControlPoints = null;
    mLinePoints = null;
  }

  protected virtual void CalculateControlPoints()
  {
    int inputCount = mInputPoints.Count;
    if(inputCount < 2)
    {
      mControlPoints = null;
      return;
    }

    // Open curves get one extra point at each end, closed curves one before and two after so the
    // last segment wraps to the first input; with inputs A, B, C, closed gives [C, A, B, C, A, B]
    // and open gives five points.
    int controlCount = inputCount + ((mIsClosed) ? 3 : 2);
    mControlPoints = new Vector2[controlCount];

    for(int i=0; i<inputCount; i++)
    {
      mControlPoints[i + 1] = mInputPoints[i];
    }

    if(mIsClosed)
    {
      mControlPoints[controlCount - 2] = mControlPoints[1];
      mControlPoints[controlCount - 1] = mControlPoints[2];
      mControlPoints[0] = mControlPoints[controlCount - 3];
    }
    else
    {
      // Each end point is its neighbour mirrored through the curve's end, e.g. A + (A - B), so the
      // curve starts at A and ends at C.
      mControlPoints[0] = mControlPoints[1] + (mControlPoints[1] - mControlPoints[2]);
      mControlPoints[controlCount - 1] = mControlPoints[controlCount - 2] + (mControlPoints[controlCount - 2] - mControlPoints[controlCount - 3]);
    }
  }

  protected virtual void CalculateLinePoints()
  {
    if(mControlPoints == null || mControlPoints.Length < 4)
    {
      mLinePoints = null;
      return;
    }

    mLinePoints = new Vector2[mLinePointsCount];

    float minX = float.MaxValue;
    float maxX = float.MinValue;
    float minY = float.MaxValue;
    float maxY = float.MinValue;
    for(int i=0; i<mLinePointsCount; i++)
    {
      mLinePoints[i] = CalculateLinePoint((float)i / (float)(mLinePointsCount - 1));

      if(minX > mLinePoints[i].x) { minX = mLinePoints[i].x; }
      if(minY > mLinePoints[i].y) { minY = mLinePoints[i].y; }
      if(maxX < mLinePoints[i].x) { maxX = mLinePoints[i].x; }
      if(maxY < mLinePoints[i].y) { maxY = mLinePoints[i].y; }
    }

    mBound = new Rect(minX, minY, maxX - minX, maxY - minY);
  }

  protected virtual Vector2 CalculateLinePoint(float t)
  {
    int getCount = mControlPoints.Length - 3;
    // There is one segment per window of four control points, and the Min keeps t = 1 in the last
    // segment at local t 1; with 2 segments, t = 0.75 gives segment 1 at local t 0.5, and local t
    // 0 and 1 return p1 and p2.
    int getIndex = Mathf.Min(Mathf.FloorToInt(t * getCount), getCount - 1);
    float getT = t * getCount - getIndex;

    Vector2 p0 = mControlPoints[getIndex];
    Vector2 p1 = mControlPoints[getIndex + 1];
    Vector2 p2 = mControlPoints[getIndex + 2];
    Vector2 p3 = mControlPoints[getIndex + 3];
    Vector2 lerp = 0.5f * ((-p0 + 3.0f * p1 - 3.0f * p2 + p3) * (getT * getT * getT)
      + (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * (getT * getT)
      + (-p0 + p2) * getT
      + 2.0f * p1);

    return lerp;
  }
}
