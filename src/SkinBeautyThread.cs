/*
 * Background job that runs one of two image filters on a pixel array, with the result expected
 * back in mColorsSrc. It reports progress through mProgress.
 */
using UnityEngine;

public class SkinBeautyThread : PNThread
{
    public Color[] mColorsSrc = null;
    public int mWidth = 0;
    public int mHeight = 0;
    public float mDermabrasion = 0;
    public float mWhitening = 0;
    public int mMode = 0;

    protected override void Run()
    {
        mProgress = 0;

        float tempSpeed = 1;

        // Mode 0 runs dermabrasion with mDermabrasion, and any other value runs whitening with
        // mWhitening.
        if (mMode == 0)
        {
            PNImageFilterDermabrasion tempFilter = new PNImageFilterDermabrasion();
            tempFilter.Setup(mColorsSrc, mWidth, mHeight, 0, 0.02f, mDermabrasion);
            tempFilter.Run(tempSpeed, ref mProgress);
        }
        else
        {
            PNImageFilterWhitening tempFilter = new PNImageFilterWhitening();
            tempFilter.Setup(mColorsSrc, mWidth, mHeight, mWhitening);
            tempFilter.Run(tempSpeed, ref mProgress);
        }
    }
}
