/*
 * Worker run through PNThread that copies the pixels inside a curve's bounding box out of a flat
 * source image, then fades their alpha by distance from the curve. Run fills mColorsCloneOriginal
 * and mColorsCloneFeather, reporting 0.2 of progress for the copy and 0.8 for the feathering.
 * FeatherTexture always re-fades from the unmodified copy, so it can be called again later with
 * another feather width.
 */
using UnityEngine;

public class RegionCloneThread : PNThread 
{
	public CatmullRomSpline mCurve;
	public int mWidth;
	public int mHeight;
	public Color[] mColorsSrc;
	public Color[] mColorsCloneOriginal;
	public Color[] mColorsCloneFeather;
	public int mFeather;

	public int mX, mY, mW, mH;
	public CurveMap mCurveMap;

	protected override void Run()
	{
		mProgress = 0;

		Rect boundingBox = CurveMap.CalculateCurveBoundingBox(mCurve);
		mX = (int)boundingBox.x;
		mY = (int)boundingBox.y;
		mW = (int)boundingBox.width;
		mH = (int)boundingBox.height;

		mColorsCloneOriginal = new Color[mW * mH];
		mColorsCloneFeather = new Color[mW * mH];

		mCurveMap = new CurveMap(mCurve, mX, mY, mX + mW, mY + mH);
		float progressInc = 0.2f / (mW * mH);
		for (int y = 0; y < mH; y++)
		{
			for (int x = 0; x < mW; x++)
			{
				int xx = x + mX;
				int yy = y + mY;

				// Box pixels outside the source image become transparent black.
				if (xx < 0 || yy < 0 || xx >= mWidth || yy >= mHeight)
				{
					mColorsCloneOriginal[x + y * mW] = new Color(0, 0, 0, 0);
				}
				else
				{
					mColorsCloneOriginal[x + y * mW] = mColorsSrc[(x + mX) + (y + mY) * mWidth];
				}
				mColorsCloneFeather[x + y * mW] = mColorsCloneOriginal[x + y * mW];

				mProgress += progressInc;
			}
		}

		FeatherTexture(mFeather, 0.8f, ref mProgress);
	}

	public void FeatherTexture(float feather, float progressTotal, ref float progress)
	{
		CurveMapData dataOrigin = mCurveMap.GetMapData(-10000000, -10000000);

		float progressInc = progressTotal / (mW * mH);

		for (int y = 0; y < mH; y++)
		{
			for (int x = 0; x < mW; x++)
			{
				CurveMapData data = mCurveMap.GetMapData(mX + x, mY + y);
				float distance = data.mDistance;
				float ratio = 0f;
				// The product is positive only when the pixel lies on the same side as a point far
				// off the curve, which leaves alpha 0. Otherwise alpha scales by min(distance /
				// feather, 1); with feather 10, distance 4 gives 0.4 of the original alpha and
				// distance 25 gives full alpha.
				if (dataOrigin.mSide * data.mSide <= 0)
				{
					ratio = (distance / feather) > 1 ? 1 : (distance / feather);
				}
				mColorsCloneFeather[x + y * mW].a = mColorsCloneOriginal[x + y * mW].a * ratio;

				progress += progressInc;
			}
		}

	}
}
