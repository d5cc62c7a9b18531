/*
 * Splits one source pixel array into two alpha-masked copies. Pixels on the same side of the curve
 * as a point far outside the image go to the outer copy, and the rest go to the inner copy. Run
 * builds these hard masks from the curve and raises mProgress to about 0.9.
 * FeatherInnerOuterTextures depends on the map and masks that Run leaves behind, so it must come
 * after Run. It rewrites one feather copy with alpha that ramps up with distance from the curve
 * over mFeather pixels.
 */
using UnityEngine;

public class RegionCircleWarpThread : PNThread
{
	public CatmullRomSpline mCurve;

	public int mWidth;
	public int mHeight;
	public int mFeather;

	public Color[] mColorsSrc;
	public Color[] mColorsOuterOriginal;
	public Color[] mColorsInnerOriginal;
	public Color[] mColorsOuterFeather;
	public Color[] mColorsInnerFeather;
	
	public Rect mBoundBox;
	public bool mIsFeatherRegionInner = true;
	
	CurveMap mCurveMap;

	protected override void Run ()
	{
		CalculateInnerOuterTextures();
	}
	
	void CalculateInnerOuterTextures()
	{
		// Both copies start as the full source. The loop below only scales their alpha, so colour
		// channels stay untouched.
		mColorsOuterOriginal = (Color[])mColorsSrc.Clone();
		mColorsInnerOriginal = (Color[])mColorsSrc.Clone();

		mCurveMap = new CurveMap(mCurve, 0, 0, mWidth, mHeight);
		mBoundBox = CurveMap.CalculateCurveBoundingBox(mCurve);

		mProgress = 0.0f;
		// Each pixel adds 0.9/(w*h), so the pass totals 0.9. For a 100x100 image each pixel adds
		// 0.00009.
		float incProgress = (0.9f / (mWidth * mHeight));

		// This far-off point is the reference for the outer side. A pixel whose side sign times
		// the reference sign is >= 0 counts as outer, including side 0 on the curve itself.
		CurveMapData mapOrigin = mCurveMap.GetMapData(-10000000, -10000000);
		for (int y = 0; y < mHeight; ++y)
		{
			for (int x = 0; x < mWidth; ++x)
			{
				float alphaOuter = 0.0f;
				float alphaInner = 0.0f;
				
				Vector2 point = new Vector2(x, y);
				// Pixels outside the curve's bounding box are treated as outer without querying
				// the map.
				if (!mBoundBox.Contains(point))
				{
					alphaOuter = 1.0f;
					alphaInner = 0.0f;
				}
				else
				{
					CurveMapData mapPixel = mCurveMap.GetMapData(x, y);
					if (mapOrigin.mSide * mapPixel.mSide >= 0)
					{
						alphaOuter = 1.0f;
						alphaInner = 0.0f;
					}
					else
					{
						alphaOuter = 0.0f;
						alphaInner = 1.0f;
					}
				}
				
				// The alpha is multiplied rather than assigned, so transparency already in the
				// source survives in both masks.
				mColorsOuterOriginal[y * mWidth + x].a *= alphaOuter;
				mColorsInnerOriginal[y * mWidth + x].a *= alphaInner;

				mProgress += incProgress;
			}
		}
		
		mColorsOuterFeather = (Color[])mColorsOuterOriginal.Clone();
		mColorsInnerFeather = (Color[])mColorsInnerOriginal.Clone();
	}
	
	public void FeatherInnerOuterTextures(float progress, bool isRegionInner)
	{
		float incProgress = (progress / (mWidth * mHeight));

		CurveMapData mapOrigin = mCurveMap.GetMapData(-10000000, -10000000);
		for (int y = 0; y < mHeight; ++y)
		{
			for (int x = 0; x < mWidth; ++x)
			{
				CurveMapData mapPixel = mCurveMap.GetMapData(x, y);

				float distance = mapPixel.mDistance;

				float alphaOuter = 0.0f;
				float alphaInner = 0.0f;

				if (mapOrigin.mSide * mapPixel.mSide >= 0)
				{
					// The ramp is distance/mFeather clamped to 1. For example, with mFeather 10,
					// distance 4 gives 0.4 and distance 15 gives 1.
					alphaOuter = (distance / mFeather) > 1.0f ? 1.0f : (distance / mFeather);
					alphaInner = 0.0f;
				}
				else
				{
					alphaOuter = 0.0f;
					alphaInner = (distance / mFeather) > 1.0f ? 1.0f : (distance / mFeather);
				}

				// Only one feather array changes per call. It is always rebuilt from the original
				// mask, so repeated calls do not compound.
				if (isRegionInner)
				{
					mColorsInnerFeather[y * mWidth + x].a = mColorsInnerOriginal[y * mWidth + x].a * alphaInner;
				}
				else
				{
					mColorsOuterFeather[y * mWidth + x].a = mColorsOuterOriginal[y * mWidth + x].a * alphaOuter;
				}

				mProgress += incProgress;
			}
		}
	}
}
