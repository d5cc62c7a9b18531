/*
 * Carries a pixel block, its mask and its placement into the inpainting filter, which repairs
 * mColorsSrc in place and moves mProgress from 0 to 1.
 */
using UnityEngine;

public class RemoveAcneThread : PNThread
{
	public Color[] mColorsSrc;
	public int[] mMaskMap;
	public int mWidth;
	public int mHeight;
	public int mEpsilon;
	public int mMinX;
	public int mMinY;
	
	protected override void Run()
	{

		mProgress = 0;
		PNImageFilterFMMInpaint imgFilter = new PNImageFilterFMMInpaint();
		imgFilter.Setup(mColorsSrc, mMaskMap, mWidth, mHeight, mEpsilon);
		imgFilter.Run(1, ref mProgress);
	}
}
